/*
 * Gives the popup access to a pooled button's Button and glyph for wiring, and sets its
 * localisation tag through Text.
 */
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;

public class MissionGameplayPopupButton : MonoBehaviour
{
	[SerializeField]
	private AutoLocalise text;

	[SerializeField]
	private Button button;

	[SerializeField]
	private AstroActionGlyph glyph;

	public Button Button
	{
		get
		{
			return this.button;
		}
	}

	public AstroActionGlyph Glyph
	{
		get
		{
			return this.glyph;
		}
	}

	public string Text
	{
		set
		{
			this.text.tag = value;
		}
	}
}
