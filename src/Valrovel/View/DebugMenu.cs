/*
 * Builds a debug button panel from named actions. SetAction and RemoveAction edit a name-keyed
 * table of actions, each with an optional visibility condition. UpdateButtons asks the pooler to
 * show one button per name whose condition passes, refreshing on enable and after every click.
 * Initialise must run first, since it creates the pooler that UpdateButtons uses; Controller.Awake
 * calls it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Valrovel.View
{
	public class DebugMenu : MonoBehaviour
	{
		[SerializeField]
		private RectTransform buttonParent;
		[SerializeField]
		private Button buttonPrefab;

		private MonoBehaviourPooler<string, Button> buttons;
		private Dictionary<string, ButtonData> buttonDataLookup = new Dictionary<string, ButtonData>();

		private Dictionary<Button, ImageData> imageDataLookup = new Dictionary<Button, ImageData>();

		public void Initialise()
		{
			buttons = new MonoBehaviourPooler<string, Button>(buttonPrefab, buttonParent, InitialiseButton);
			buttons.onSorted += UpdateButtonColours;
		}

		private void OnEnable()
		{
			UpdateButtons();
		}

		/// <summary>
		/// Records the image's starting colour for recolouring, labels the button with its name and
		/// replaces any old click listener. A click looks the action up by name when pressed, so a
		/// later SetAction for the same name is used.
		/// </summary>
		private void InitialiseButton(string name, Button button)
		{
			Image image = button.GetComponentInChildren<Image>();
			if (image) imageDataLookup[button] = new ImageData(image, image.color);

			button.GetComponentInChildren<TextSetter>().text = name;

			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() =>
			{
				buttonDataLookup[name].action();
				UpdateButtons();
			});
		}

		/// <summary>
		/// Called after the pooler sorts. Buttons alternate hue by position while keeping the
		/// image's original saturation and value.
		/// </summary>
		private void UpdateButtonColours(Button button, int index)
		{
			ImageData data;
			if (imageDataLookup.TryGetValue(button, out data))
			{
				data.image.color = Color.HSVToRGB(GetButtonHue(index), data.s, data.v);
			}
		}

		private float GetButtonHue(int index)
		{
			// Even positions get 188/256, about 0.73, and odd ones get 89/256, about 0.35.
			return ((index % 2 == 0) ? 188 : 89) / 256f;
		}

		public bool RemoveAction(string name)
		{
			return buttonDataLookup.Remove(name);
		}

		/// <summary>
		/// Setting an existing name replaces its action and condition. The shown buttons change
		/// only at the next UpdateButtons.
		/// </summary>
		public void SetAction(string name, System.Action action, System.Func<bool> condition = null)
		{
			buttonDataLookup[name] = new ButtonData(action, condition);
		}

		private IEnumerable<string> GetActiveButtonNames()
		{
			foreach (KeyValuePair<string, ButtonData> pair in buttonDataLookup)
			{
				// A null condition means the button is always shown.
				if (pair.Value.condition == null || pair.Value.condition())
				{
					yield return pair.Key;
				}
			}
		}

		private void UpdateButtons()
		{
			buttons.SetActive(GetActiveButtonNames());
		}

		private struct ButtonData
		{
			public System.Action action;
			public System.Func<bool> condition;

			public ButtonData(System.Action action, System.Func<bool> condition)
			{
				this.action = action;
				this.condition = condition;
			}
		}

		private struct ImageData
		{
			public Image image;
			public Color defaultColor;
			public float h, s, v;

			public ImageData(Image image, Color defaultColor)
			{
				this.image = image;
				this.defaultColor = defaultColor;
				Color.RGBToHSV(defaultColor, out h, out s, out v);
			}
		}
	}
}
