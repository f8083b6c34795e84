/*
 * A serializable record for one options-screen category: its own and parent type, its tab, its
 * layout indent and the interactables that belong to it. The bulk methods pass each call to every
 * interactable in list order, so the real record, restore and default behaviour lives in
 * OptionsScreenInteractable. parentCategory and interactables are not serialized and must be
 * filled at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	[System.Serializable]
	internal class OptionsScreenCategory
	{
		public enum Type
		{
			None = 0,
			Game = 1,
			General = 2,
			Controller = 3,
			KBAM = 4,
			Audio = 5,
			Display = 6,
			Graphics = 7,
			Keybindings = 8,
			Accessibility = 9,
			ControllerDiagram = 10,
			DisplayConsole = 11,
			SafeArea = 12,
			BrightnessAdjust = 13,
		}

		/// <summary>
		/// Left padding values for layoutGroup; SetIndent(true) uses 32 and SetIndent(false) uses
		/// 120.
		/// </summary>
		[SerializeField] private int defaultLeftIndent = 32;
		[SerializeField] private int firstLeftIndent = 120;

		public Type type;
		public Type parentType;
		[SerializeField] public Tab tab;
		[SerializeField] public UIOnClicks buttonEvents;
		[System.NonSerialized] public OptionsScreenCategory parentCategory;
		[System.NonSerialized] public readonly List<OptionsScreenInteractable> interactables = new List<OptionsScreenInteractable>();
		[Header("Layout"), SerializeField] private HorizontalLayoutGroup layoutGroup;

		/// <summary>
		/// Both conditions are needed: a parent type alone is not enough until the runtime
		/// parentCategory link is set.
		/// </summary>
		public bool IsSubCategory => parentType != Type.None && parentCategory != null;
		public bool IsActive { get; private set; } = false;
		/// <summary>
		/// Starts true, so a first SetInteractablesActive(true) call does nothing.
		/// </summary>
		private bool interactablesActive = true;

		public void SetIndent(bool defaultIndent)
		{
			layoutGroup.padding.left = defaultIndent ? defaultLeftIndent : firstLeftIndent;
		}

		public void SetActive(bool isActive)
		{
			if(tab != null)
				tab.gameObject.SetActive(isActive);
			IsActive = isActive;
		}

		public void SetInteractablesActive(bool active)
		{
			// Skips the loop when the state already matches, so repeated calls do not toggle every
			// GameObject again.
			if(interactablesActive == active)
				return;

			int count = interactables.Count;
			for(int i = 0; i < count; i++)
				interactables[i].gameObject.SetActive(active);

			interactablesActive = active;
		}

		public void RestoreDefault()
		{
			int count = interactables.Count;
			for(int i = 0; i < count; i++)
				interactables[i].RestoreDefault();
		}

		public void RecordPrevious()
		{
			int count = interactables.Count;
			for(int i = 0; i < count; i++)
				interactables[i].RecordPrevious();
		}

		public bool HasChanged()
		{
			bool hasChanged = false;

			int count = interactables.Count;
			for(int i = 0; i < count; i++)
				hasChanged |= interactables[i].HasChanged();

			return hasChanged;
		}

		public void RestorePrevious()
		{
			int count = interactables.Count;
			for(int i = 0; i < count; i++)
				interactables[i].RestorePrevious();
		}
	}
}
