/*
 * Controls one research tree tab: its toggle, its label, and two optional badges, for active
 * research and for a science boost, that widen the label padding. Initialise binds the tab to a
 * tree type only once. Turning the tab on tells the current ResearchTreeState to select that tree
 * and updates the tab group's selection object. SetState swaps the state without firing the
 * toggle, and each badge setter recomputes padding and resizes the tab.
 */
using Valrovel;
using Valrovel.TechTrees;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

namespace Valrovel.View.Research
{
	public class ResearchTreeTab : MonoBehaviour
	{
		#region Fields

		[Header("Tabs"), SerializeField]
		private TabGroup tabGroup = null;

		[SerializeField]
		private Tab tab = null;

		[Header("Text"), SerializeField]
		private TextSetter text = null;

		[SerializeField]
		private TextSetter textToggled = null;

		[SerializeField]
		private TextMeshProUGUI textSize = null;

		[SerializeField]
		private RectTransform textRect = null;

		[SerializeField]
		private RectTransform padding = null;

		[SerializeField]
		private int defaultPadding = 0;

		[SerializeField]
		private int extraLeftPadding = 0;

		[SerializeField]
		private int extraRightPadding = 0;

		[Header("Active Research"), SerializeField]
		private GameObject activeResearch = null;

		[SerializeField]
		private int activeResearchPadding = 0;

		[Header("Science Boost"), SerializeField]
		private TextSetter boostedText = null;

		[SerializeField]
		private TextSetter boostedTextToggled = null;

		[SerializeField]
		private GameObject boostedGlow = null;

		[SerializeField]
		private GameObject boostedResearch = null;

		[SerializeField]
		private int boostedResearchPadding = 0;

		[SerializeField]
		private LayoutElement layout = null;

		private ResearchTreeState state = null;

		private bool initialised = false;

		private int currentRightPadding;

		private int currentLeftPadding;

		#endregion

		#region Properties

		/// <summary>
		/// The setter adds the extra padding, so the getter returns the combined value. For
		/// example, setting 12 with extraLeftPadding 4 reads back 16.
		/// </summary>
		private int LeftTextPadding
		{
			get => currentLeftPadding;

			set => currentLeftPadding = value + extraLeftPadding;
		}

		private int RightTextPadding
		{
			get => currentRightPadding;

			set => currentRightPadding = value + extraRightPadding;
		}

		public TechTree.Type Type { get; private set; }

		#endregion

		#region Methods

		public void Initialise(TechTree.Type type)
		{
			// This guard stops listeners from being added twice; a later call keeps the first
			// type.
			if (initialised) return;

			Type = type;

			tab.isOn = false;
			tab.onValueChanged.AddListener(SelectTree);
			tab.onValueChanged.AddListener(toggled => tabGroup.SetSelectionObject(tab, toggled, false, false));
			initialised = true;
		}

		public void SetState(ResearchTreeState state)
		{
			// Switching off without notification skips both listeners, including the tab group
			// update.
			tab.SetIsOnWithoutNotify(false);
			this.state = state;
		}

		public void SetActiveResearchIcon(bool active)
		{
			activeResearch.SetActive(active);
			// Left padding follows the active-research badge and right padding follows the boost
			// badge, so the two setters change opposite sides of the label.
			LeftTextPadding = active ? activeResearchPadding : defaultPadding;
			ResizeTab();
		}

		public void SetBoostedVisuals(bool active, string text)
		{
			boostedText.text = boostedTextToggled.text = text;
			boostedGlow.SetActive(active);
			boostedResearch.SetActive(active);
			RightTextPadding = active ? boostedResearchPadding : defaultPadding;
			ResizeTab();
		}

		/// <summary>
		/// Applies the current padding to the label and tab width, then calls the group again with
		/// the tab's current toggle state, so it can refresh after padding or icons change.
		/// </summary>
		public void ResizeTab()
		{
			textRect.offsetMin = new Vector2(LeftTextPadding, textRect.offsetMin.y);
			textRect.offsetMax = new Vector2(-RightTextPadding, textRect.offsetMax.y);
			layout.preferredWidth = textSize.preferredWidth + LeftTextPadding + RightTextPadding;
			tabGroup.SetSelectionObject(tab, tab.isOn, false, false);
		}

		public ResearchTreeTab Select()
		{
			// If the tab is already on, the tree is reselected directly. Otherwise, the tab is
			// turned on through SelectAndSetOn.
			if (tab.isOn)
			{
				tab.OnSelect(null);
				SelectTree(true);
			}
			else
			{
				tab.SelectAndSetOn();
			}

			// Returns itself so that callers can chain calls.
			return this;
		}

		private void SelectTree(bool isOn)
		{
			// Turning the tab off does nothing, and so does a toggle before SetState has supplied
			// a state.
			if (state == null || !isOn) return;

			state.SelectTree(Type);
		}
		#endregion
	}
}
