/*
 * Toggle counterpart of the multi-image button: Awake initialises and collects each UIImageStates
 * under it, including inactive ones, and every selection state change is forwarded to them after
 * the base transition.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


/// <summary>
/// Extends the standard UI toggle to allow multiple image state graphics
/// </summary>
public class UIMultiToggle : Toggle
{
    /// <summary>
    /// Only these four states are forwarded; any other SelectionState leaves the images as they
    /// were.
    /// </summary>
    protected static Dictionary<SelectionState, UIImageStates.State> stateMapping = new Dictionary<SelectionState, UIImageStates.State>()
    {
        { SelectionState.Normal, UIImageStates.State.Normal },
        { SelectionState.Highlighted, UIImageStates.State.Highlighted },
        { SelectionState.Pressed, UIImageStates.State.Pressed },
        { SelectionState.Disabled, UIImageStates.State.Disabled }
    };

    protected List<UIImageStates> images = new List<UIImageStates>();

    protected override void Awake()
    {
        foreach (UIImageStates image in GetComponentsInChildren<UIImageStates>(true))
        {
            image.Initialise();
            images.Add(image);
        }
        
        base.Awake();
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        // The base call runs first, so the toggle's own target graphic transitions as usual before
        // the extra images.
        base.DoStateTransition(state, instant);

        //Expensive so only run at runtime
        if (Application.isPlaying)
        {
            foreach (UIImageStates image in images)
            {
                if (stateMapping.TryGetValue(state, out UIImageStates.State mappedState))
                {
                    // SetState scales the colour by colors.colorMultiplier and fades images over
                    // colors.fadeDuration.
                    image.SetState(mappedState, colors);
                }
            }
        }
    }
}
