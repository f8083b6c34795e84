/*
 * Gives one interface to either a legacy Text or a TextMeshProUGUI on the same object. It covers
 * text, colour, fades, alignment, padding and font sizes. Set-up is lazy: any property access, or
 * Awake, finds the components, hooks the LocalisationVariables change event to Refresh, records
 * the starting text and joins the optional size group. OnDestroy undoes that, restoring the
 * starting text and unhooking the event and group. Refresh is an empty virtual hook that
 * subclasses fill, and it is called from Start and on every variables change.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class TextSetter : MonoBehaviour
{
    /// <summary>
    /// Zero or less means no truncation.
    /// </summary>
    public int maxLength = 0;
    [Optional]
    public LocalisationVariables variables;
    [Optional]
    public TextSizeGroup group;

    protected Text textElement;
    protected TextMeshProUGUI textElementPro;
    protected string originalText;
    private bool initialised = false;

    private bool pro { get { return textElementPro != null; } }

    protected virtual void Awake()
    {
        // Properties may already have run Initialise before Awake, and this guard stops it running
        // twice.
        if (!initialised)
        {
            Initialise();
        }
    }

    protected void Start()
    {
        Refresh();
    }

    protected void OnDestroy()
    {
        Cleanup();
    }

    protected virtual void Initialise()
    {
        textElement = GetComponent<Text>();
        textElementPro = GetComponent<TextMeshProUGUI>();

        // On this early return initialised stays false, so every later property access tries again
        // and logs the warning again.
        if (textElement == null && textElementPro == null)
        {
            Debug.LogWarning("UI: Couldn't find a Text element to set.", gameObject);
            return;
        }

        // Passing the field's own value unsubscribes and then resubscribes it, so it ends with
        // exactly one Refresh handler.
        SetVariables(variables);

        // This must be set before reading text. Otherwise the getter would see initialised as
        // false and call Initialise again.
        initialised = true;
        originalText = text;
        if (group != null)
        {
            group.Add(this);
        }
    }

    public void SetVariables(LocalisationVariables variables)
    {
        // The old variables are unhooked before the new ones are hooked, so swapping sets never
        // leaves Refresh attached to both.
        if (this.variables != null)
        {
            this.variables.OnChanged -= Refresh;
        }

        this.variables = variables;
        if (this.variables != null)
        {
            this.variables.OnChanged += Refresh;
        }
    }

    protected virtual void Cleanup()
    {
        // The displayed text goes back to what it was when initialised, before the listeners are
        // detached.
        Revert();

        if (variables != null)
        {
            variables.OnChanged -= Refresh;
        }
        if (group != null)
        {
            group.Remove(this);
        }
    }

    protected virtual void Refresh() { }

    protected void Revert()
    {
        text = originalText;
    }

    public virtual string text
    {
        get
        {
            if (!initialised)
            {
                Initialise();
            }
            // If both components are present, the legacy Text wins for reading and writing text.
            if (textElement != null)
            {
                return textElement.text;
            }
            else if (textElementPro != null)
            {
                return textElementPro.text;
            }
            return "Missing Text / TextMeshProUGUI component!";
        }
        set
        {
            if (!initialised)
            {
                Initialise();
            }

            // The text is cut to maxLength and an ellipsis is added, so the result exceeds the
            // limit by three. With maxLength 5, "abcdefghij" becomes "abcde...".
            if (maxLength > 0 && value.Length > maxLength)
            {
                value = value.Substring(0, maxLength) + "...";
            }

            // Text that is already shown is not written again.
            if (text == value)
            {
                return;
            }

            if (textElement != null)
            {
                textElement.text = value;
            }
            else if (textElementPro != null)
            {
                textElementPro.text = value;
            }
            return;
        }
    }

    public virtual Color color
    {
        get
        {
            if (!initialised)
            {
                Initialise();
            }

            // Chooses TMP whenever it exists; otherwise it uses the legacy Text.
            return pro ? textElementPro.color : textElement.color;
        }
        set
        {
            if (!initialised)
            {
                Initialise();
            }

            if (pro)
            {
                textElementPro.color = value;
            }
            else
            {
                textElement.color = value;
            }
        }
    }

    public virtual float Fade
    {
        get
        {
            return color.a;
        }
        set
        {
            // Colour is a struct, so it is copied, its alpha is changed, and the whole colour is
            // written back.
            Color c = color;
            c.a = value;
            if (pro)
            {
                textElementPro.color = c;
            }
            else
            {
                textElement.color = c;
            }
        }
    }

    public Tween DOColor(Color endValue, float duration)
    {
        // The DOTween tween is returned so callers can chain, await or kill it. It starts on
        // whichever component is present.
        return pro
            ? textElementPro.DOColor(endValue, duration)
            : textElement.DOColor(endValue, duration);
    }

    public Tween DOFade(float endValue, float duration)
    {
        return pro
            ? textElementPro.DOFade(endValue, duration)
            : textElement.DOFade(endValue, duration);
    }

    public void SetTextAlignment(TextAlignmentOptions alignment)
    {
        if (!pro)
        {
            Debug.LogError("This method only works on TMP text");
            return;
        }

        textElementPro.alignment = alignment;
    }

    public void LeftPadding(int indent)
    {
        if (!pro)
        {
            Debug.LogError("This method only works on TMP text");
            return;
        }

        // TMP margins are left, top, right and bottom. Margin (5, 2, 5, 2) with LeftPadding(10)
        // becomes (10, 2, 5, 2).
        Vector4 margin = textElementPro.margin;
        textElementPro.margin = new Vector4(indent, margin.y, margin.z, margin.w);

    }

    public void RightPadding(int indent)
    {
        if (!pro)
        {
            Debug.LogError("This method only works on TMP text");
            return;
        }

        Vector4 margin = textElementPro.margin;
        // Only the right margin (z) changes.
        textElementPro.margin = new Vector4(margin.x, margin.y, indent, margin.w);
    }

    public virtual float minSize
    {
        get
        {
            if (!initialised)
            {
                Initialise();
            }
            // TMP sizes are floats, while legacy Text sizes are ints.
            return pro ? textElementPro.fontSizeMin : textElement.resizeTextMinSize;
        }
        set
        {
            if (!initialised)
            {
                Initialise();
            }
            if (pro)
            {
                textElementPro.fontSizeMin = value;
            }
            else
            {
                textElement.resizeTextMinSize = (int)value;
            }
        }
    }

    public virtual float maxSize
    {
        get
        {
            if (!initialised)
            {
                Initialise();
            }
            // The TMP value is cast to int, so a max size of 12.7 reads as 12.
            return pro ? (int)textElementPro.fontSizeMax : textElement.resizeTextMaxSize;
        }
        set
        {
            if (!initialised)
            {
                Initialise();
            }
            if (pro)
            {
                textElementPro.fontSizeMax = value;
            }
            else
            {
                // Legacy Text needs an int, so 12.7 is stored as 12.
                textElement.resizeTextMaxSize = (int)value;
            }
        }
    }

    public virtual float size
    {
        get
        {
            if (!initialised)
            {
                Initialise();
            }
            // TMP font size is truncated here as well: 14.6 reads as 14.
            return pro ? (int)textElementPro.fontSize : textElement.fontSize;
        }
        set
        {
            if (!initialised)
            {
                Initialise();
            }

            if (pro)
            {
                textElementPro.fontSize = value;
            }
            else
            {
                textElement.fontSize = (int)value;
            }
        }
    }
}
