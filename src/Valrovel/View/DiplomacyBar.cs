/*
 * Draws a segmented diplomacy bar for a pair of agencies. SetSlider builds the boundary list from
 * the rules and inserts a 0 at its middle. RefreshSectionWidths then sizes each section from its
 * share of the points range, and SetFillAmount fills the sections on the same side of zero as the
 * points. OnValidate lets the editor preview a test value through the same fill path.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.GUI;

namespace Valrovel.View
{
	public class DiplomacyBar : ScreenElement<DiplomacyScreen>
	{
		[SerializeField]
		private RectTransform sectionContainer;

		[SerializeField]
		private DiplomacyBarSection[] sections;

		[Space]
		[SerializeField]
		private Image background;

		[SerializeField]
		private Image agencyIcon;

		[SerializeField]
		private TextSetter valueText;

		[SerializeField]
		private bool useTestValue;

		[EnableIf("useTestValue")]
		[SerializeField]
		private int testValue;

		private void OnValidate()
		{
			// Editor preview only: it runs when a Controller instance exists and useTestValue is
			// set, and it fills the sections without resizing them.
			if (Controller.Instance && useTestValue)
			{
				List<int> boundaries = Controller.Instance.simulation.gamedata.rules.diplomacyBoundaries.ToList() ?? new List<int>() { -250, -200, -100, 100, 200, 250};
				boundaries.Insert(Mathf.FloorToInt(boundaries.Count / 2f), 0);

				SetFillAmount(boundaries, testValue);
			}
		}

		/// <summary>
		/// Falls back to this object's own RectTransform when no sectionContainer is assigned.
		/// </summary>
		public float Width => (sectionContainer ?? transform as RectTransform).rect.width;

		public void SetBackgroundColor(Color color)
		{
			if (background)
			{
				background.color = color;
			}
		}

		public void SetAgency(Agency agency, Agency otherAgency)
		{
			Data.Diplomacy diplomacy = Screen.Simulation.GetDiplomacy(agency.type, otherAgency.type);
			SetSlider(diplomacy);
		}

		public void SetSlider(Data.Diplomacy diplomacy)
		{
			if (agencyIcon)
			{
				// The icon shows whichever agency of the diplomacy pair is not this element's
				// agency.
				Agency other = this.agency == diplomacy.agencyA ? diplomacy.agencyB : diplomacy.agencyA;
				if (other.TryGetSprite(out Sprite icon, false, true))
				{
					agencyIcon.sprite = icon;
				}
			}

			if (valueText)
			{
				valueText.text = diplomacy.statusPoints.ToString();
			}

			List<int> boundaries = Controller.Instance.simulation.gamedata.rules.diplomacyBoundaries.ToList() ?? new List<int>() { -250, -200, -100, 100, 200, 250};
			// The 0 goes at the middle index. A six-entry list such as -250,-200,-100,100,200,250
			// becomes seven entries with 0 at index 3, giving six section spans. There must be at
			// least one more boundary than there are sections.
			boundaries.Insert(Mathf.FloorToInt(boundaries.Count / 2f), 0);

			RefreshSectionWidths(boundaries);
			SetFillAmount(boundaries, diplomacy.statusPoints);
		}

		private void RefreshSectionWidths(List<int> diplomacyBoundaries)
		{
			float width = Width;

			int min = Data.Diplomacy.MinPoints;
			int max = Data.Diplomacy.MaxPoints;
			int range = max - min;

			for (int i = 0; i < sections.Length; i++)
			{
				int start = diplomacyBoundaries[i];
				int end = diplomacyBoundaries[i + 1];

				// Width and offset are proportional to points. For example, if MinPoints were -250
				// and MaxPoints 250 on a 1000-wide bar, the 100 to 200 section would be 200 wide
				// at offset 700.
				float sectionWidth = ((end - start) / (float)range) * width;
				float offset = ((start - min) / (float)range) * width;

				DiplomacyBarSection section = sections[i];
				section.SetWidthAndOffset(sectionWidth, offset);
			}
		}

		private void SetFillAmount(List<int> diplomacyBoundaries, int statusPoints)
		{
			// zero is the middle index, 2.5 for six sections. Sections 0 to 2 take negative points
			// and 3 to 5 take positive points; sections on the other side, and every section at 0
			// points, stay empty.
			float zero = (sections.Length - 1) / 2f;

			for (int i = 0; i < sections.Length; i++)
			{
				int min = diplomacyBoundaries[i];
				int max = diplomacyBoundaries[i + 1];

				if (statusPoints < 0)
				{
					// For negative points the bounds are swapped so the fill grows away from zero.
					min = diplomacyBoundaries[i + 1];
					max = diplomacyBoundaries[i];
				}

				float fillAmount = 0f;

				if ((statusPoints > 0 && i > zero) || (statusPoints < 0 && i < zero))
				{
					// A section whose upper bound the points exceed is full. With boundaries 100
					// to 200 and 150 points, the fill is (150-100)/100 = 0.5.
					if (statusPoints > 0 && statusPoints > max)
					{
						fillAmount = 1f;
					}
					else
					{
						int range = max - min;
						fillAmount = (statusPoints - min) / (float)(range);
					}
				}

				sections[i].SetFillAmount(fillAmount);
			}
		}
	}
}
