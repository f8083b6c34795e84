/*
 * A Toggle that, after its own state transition, applies the same selection state to each extra
 * graphic listed in m_additionalTransitions. For each entry, DoStateTransition picks the colour
 * and sprite for the state from that entry's ColorBlock and SpriteState. It then either
 * cross-fades the target's colour or sets the target Image's override sprite, depending on the
 * entry's transition type.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class ToggleMultistate : Toggle {

	/// <summary>
	/// One extra target with its own transition settings, serializable so the array shows in the
	/// inspector.
	/// </summary>
	[Serializable]
	public class AdditionalTransition {
		public ColorBlock colorBlock;

		public SpriteState spriteState;

		public Selectable.Transition transitionType;
		public Graphic target;
	}

	/// <summary>
	/// Additional Transitions (done to avoid changing serialised files and causing errors)
	/// </summary>
	public AdditionalTransition[] m_additionalTransitions;

	protected override void DoStateTransition(SelectionState state, bool instant)
	{
	    // While the object is inactive, neither the base transition nor any extra one runs.
	    if (!gameObject.activeInHierarchy)
	        return;

		base.DoStateTransition(state, instant);

		if (m_additionalTransitions == null || m_additionalTransitions.Length == 0)
			return;

        for (int i=0; i < m_additionalTransitions.Length; i++) {


    		AdditionalTransition transitions = m_additionalTransitions[i];

    		ColorBlock colors = transitions.colorBlock;
    		SpriteState spriteState = transitions.spriteState;

    		Color targetColor;
    		Sprite targetSprite;
    		
    		switch (state) {
    			case Selectable.SelectionState.Normal:
    			targetColor = colors.normalColor;
    			// Normal uses no sprite, so a sprite-swap entry clears the override and the Image
    			// shows its own sprite again.
    			targetSprite = null;
    			break;
    			
    			case Selectable.SelectionState.Highlighted:
    			targetColor = colors.highlightedColor;
    			targetSprite = spriteState.highlightedSprite;
    			break;
    			
    			case Selectable.SelectionState.Pressed:
    			targetColor = colors.pressedColor;
    			targetSprite = spriteState.pressedSprite;
    			break;
    			
    			case Selectable.SelectionState.Selected:
    			targetColor = colors.selectedColor;
    			targetSprite = spriteState.selectedSprite;
    			break;
    			
    			case Selectable.SelectionState.Disabled:
    			targetColor = colors.disabledColor;
    			targetSprite = spriteState.disabledSprite;
    			break;
    			
    			default:
    			// Any other state gives black and no sprite.
    			targetColor = Color.black;
    			targetSprite = null;
    			break;
    		}


            switch (transitions.transitionType) {
        				case Selectable.Transition.None:
        				break;
        				
        				case Selectable.Transition.ColorTint:
        				// Example: a normal colour of (1,1,1,1) with colorMultiplier 2 fades
        				// toward (2,2,2,2), alpha included.
        				StartColorTween(transitions.target, targetColor * colors.colorMultiplier, colors.fadeDuration, instant);
        				break;
        				
                        case Selectable.Transition.SpriteSwap:
        				// Sprite swap needs an Image; other graphics are skipped.
        				if (transitions.target is Image)
                    		DoSpriteSwap(transitions.target as Image, targetSprite);
        				break;
        				
        				// Animation entries, like None, change nothing here.
        				case Selectable.Transition.Animation:
        				break;
    			}
        }
	}

	private void StartColorTween(Graphic _graphic, Color targetColor, float fadeDuration, bool instant)
	{
		if (_graphic == null)
			return;

		// Instant gives a zero-length fade; the two flags make the fade ignore time scale and
		// include alpha.
		_graphic.CrossFadeColor(targetColor, instant ? 0f : fadeDuration, true, true);
	}

	private void DoSpriteSwap(Image _image, Sprite newSprite)
	{
		if (_image == null)
			return;

        _image.overrideSprite = newSprite;
	}

}
