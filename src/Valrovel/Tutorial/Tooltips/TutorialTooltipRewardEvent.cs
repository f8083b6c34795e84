/*
 * Opens tutorial tooltips for a reward widget on pointer events. The reward type is read from the
 * serialized data binding and mapped to one of nine assigned tooltip assets. Pointer enter binds
 * this component into the binding and shows that asset through TutorialTooltipManager, while exit,
 * click and disable hide it. Enabled gates the pointer handlers but not OnDisable.
 */
using System.Collections.Generic;
using Valrovel.View;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipRewardEvent : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
	{
		[Header("Data")]
		[SerializeField]
		private TutorialTooltipData fundsTooltip;

		[SerializeField]
		private TutorialTooltipData supportTooltip;

		[SerializeField]
		private TutorialTooltipData scienceTooltip;

		[SerializeField]
		private TutorialTooltipData diplomacyTooltip;

		[SerializeField]
		private TutorialTooltipData experienceTooltip;

		[SerializeField]
		private TutorialTooltipData preparationTooltip;

		[SerializeField]
		private TutorialTooltipData installationTooltip;

		[SerializeField]
		private TutorialTooltipData milestoneTooltip;

		[SerializeField]
		private TutorialTooltipData upgradeTooltip;

		[Space]
		[SerializeField]
		private DataBinding dataBinding;

		[SerializeField]
		private bool preventObscuringContext = true;

		[SerializeField]
		private bool propagateEventUpHierarchy;

		public bool Enabled { get; set; } = true;

		public DataBinding DataBinding => dataBinding;

		/// <summary>
		/// Callers get an empty list rather than null when no tooltip matches.
		/// </summary>
		public List<BaseTutorialTooltipContext> Context
		{
			get
			{
				TutorialTooltipData data = GetData();
				if (!(data != null))
				{
					return new List<BaseTutorialTooltipContext>();
				}
				return data.tooltipContext;
			}
		}

		public TutorialTooltipData GetData()
		{
			// Without a binding the enum's default value is used, so the result is whatever asset
			// that value maps to.
			ERewardType rewardType = (DataBinding != null) ? DataBinding.TryGetValue<ERewardType>() : default(ERewardType);
			return GetData(rewardType);
		}

		public TutorialTooltipData GetData(ERewardType rewardType)
		{
			// Returns null both for an unlisted reward type and for a listed type whose asset
			// field is unassigned.
			switch (rewardType)
			{
			case ERewardType.Funds:
				if (fundsTooltip != null)
				{
					return fundsTooltip;
				}
				break;
			case ERewardType.PR:
				if (supportTooltip != null)
				{
					return supportTooltip;
				}
				break;
			case ERewardType.Science:
				if (scienceTooltip != null)
				{
					return scienceTooltip;
				}
				break;
			case ERewardType.Diplomacy:
				if (diplomacyTooltip != null)
				{
					return diplomacyTooltip;
				}
				break;
			case ERewardType.Experience:
				if (experienceTooltip != null)
				{
					return experienceTooltip;
				}
				break;
			case ERewardType.Preparation:
				if (preparationTooltip != null)
				{
					return preparationTooltip;
				}
				break;
			case ERewardType.Installation:
				if (installationTooltip != null)
				{
					return installationTooltip;
				}
				break;
			case ERewardType.Milestone:
				if (milestoneTooltip != null)
				{
					return milestoneTooltip;
				}
				break;
			case ERewardType.LaunchpadUpgrade:
				if (upgradeTooltip != null)
				{
					return upgradeTooltip;
				}
				break;
			}
			return null;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (Enabled)
			{
				TutorialTooltipData data = GetData();
				if (!(data == null))
				{
					if (dataBinding != null)
					{
						dataBinding.Bind(this);
					}
					TutorialTooltipManager.Show(base.transform as RectTransform, data, dataBinding, preventObscuringContext);
				}
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (Enabled)
			{
				TutorialTooltipManager.Hide();
			}
		}

		/// <summary>
		/// Hides only the tooltip anchored to this transform, and runs even when Enabled is false.
		/// </summary>
		public void OnDisable()
		{
			TutorialTooltipManager.Hide(base.transform as RectTransform);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (Enabled)
			{
				TutorialTooltipManager.Hide();
				if (base.transform.parent != null && propagateEventUpHierarchy)
				{
					// Dispatch starts at the parent, so this same handler is not invoked again.
					// Reset then clears the event's used flag.
					ExecuteEvents.ExecuteHierarchy(base.transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler);
					eventData.Reset();
				}
			}
		}
	}
}
