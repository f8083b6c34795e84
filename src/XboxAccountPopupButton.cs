/*
 * Exposes the button, action glyph and localised label that XboxAccountPopup fills in for each
 * pooled button.
 */
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;

public class XboxAccountPopupButton : MonoBehaviour
{
    [SerializeField]
    private AutoLocalise text;

    [SerializeField]
    private Button button;

    [SerializeField]
    private AstroActionGlyph glyph;

    public Button Button
    {
        get { return button; }
    }

    public AstroActionGlyph Glyph
    {
        get { return glyph; }
    }

    public string Text
    {
        set { text.tag = value; }
    }
}
