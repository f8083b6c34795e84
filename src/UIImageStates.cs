using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Sets a series of sprites and colours on an Image UI Element depending on it's button state.
/// </summary>
[ExecuteInEditMode]
public class UIImageStates : MonoBehaviour
{
    public enum State
    {
        Normal, Highlighted, Pressed, Disabled
    }

    [System.Serializable]
    public class StateInfo
    {
        public Sprite sprite;
        public Color colour = Color.white;
    }

    public StateInfo normal;
    public StateInfo highlighted;
    public StateInfo pressed;
    public StateInfo disabled;

    //Sets the base values of the Image component that can be overwritten
    protected Image image;
    protected Sprite imageBaseSprite;
    protected Color imageBaseColor;

    //Sets the base values of the text compnent that can be overwritten
    protected TMPro.TextMeshProUGUI text;
    protected Color textBaseColor;


    /// <summary>
    /// Runs only in the editor, so the normal sprite follows whatever sprite is set on the Image
    /// while editing and is never overwritten during play.
    /// </summary>
    public void Update()
    {
        if (Application.isPlaying)
        {
            return;
        }

        //In edit mode, keep the normal sprite in sync with the image
        image = GetComponent<Image>();

        if (image != null)
        {
            normal.sprite = image.sprite;
        }
    }

    /// <summary>
    /// Must run before any SetState call, since the base sprite and colours captured here are what
    /// each state's colour multiplies.
    /// </summary>
    public void Initialise()
    {
        //Find the Image or Text UI component
        image = GetComponent<Image>();
        text = GetComponent<TMPro.TextMeshProUGUI>();

        if (image == null && text == null)
        {
            Debug.LogWarning("UI: Can't find text or image for UIImageState!", gameObject);
            return;
        }

        if (image != null)
        {
            imageBaseSprite = image.sprite;
            imageBaseColor = image.color;
        }

        if (text != null)
        {
            textBaseColor = text.color;
        }
    }

    /// <summary>
    /// An unmatched state changes nothing; at most one of these branches runs.
    /// </summary>
    public void SetState(State state, ColorBlock settings)
    {
        if (state == State.Normal)
        {
            SetState(normal, settings);
        }

        if (state == State.Highlighted)
        {
            SetState(highlighted, settings);
        }

        if (state == State.Pressed)
        {
            SetState(pressed, settings);
        }

        if (state == State.Disabled)
        {
            SetState(disabled, settings);
        }
    }

    /// <summary>
    /// The state colour is scaled by the ColorBlock multiplier and then by the base colour. For
    /// example, a base alpha of 0.5 and a state alpha of 0.8 at multiplier 1 give a final alpha of
    /// 0.4.
    /// </summary>
    public void SetState(StateInfo info, ColorBlock settings)
    {
        //Find the colour state variable
        Color colourState = info.colour * settings.colorMultiplier;

        //Set the image state
        if (image != null)
        {
            //Set the image or the colour but not both (they conflict with eachother)
            bool setColourState = info.sprite == null || info.sprite.name == "None";
            // With no sprite, or a sprite named "None", the image falls back to the normal sprite,
            // so only the colour marks the state.
            image.sprite = (setColourState) ? normal.sprite : info.sprite;

            // Fades from the current colour over the button's fade duration, ignoring timescale
            // and including alpha.
            image.CrossFadeColor(colourState, settings.fadeDuration, true, true);
        }

        //Set the text state
        if (text != null)
        {
            // Text is set at once and is not faded with the image.
            text.color = textBaseColor * colourState;
        }
    }
}
