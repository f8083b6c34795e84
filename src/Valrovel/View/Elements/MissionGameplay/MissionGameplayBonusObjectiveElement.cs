/*
 * Shows the mission's bonus objective: the required bonus resource amounts, a tick for whether
 * they are met, a percentage header and an animated reveal. Initialise must run first, because it
 * creates the list and synchroniser. Setup then binds the screen's simulation, fills the labels,
 * evaluates the tick and readies the header and fade. Refresh re-checks the tick as resources
 * change. DisplayBonusElement plays the reveal once per Setup, since Setup clears the displayed
 * flag.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;
using Coffee.UIExtensions;

namespace Valrovel.View.Elements.MissionGameplay
{
	public class MissionGameplayBonusObjectiveElement : MonoBehaviour
	{
		[SerializeField] private LayoutGroup layoutGroup;
		[SerializeField] private UIContentFitterConstrained contentFitter;

		[SerializeField] private TextSetter[] bonusResources;
		[SerializeField] private Transform taskResourcesParent;
		[SerializeField] private Image objectiveTick;

		[Space]
		[Header("Animate In")]
		[SerializeField] private RectTransform rectContent;
		[SerializeField] private CanvasGroup cgContent;
		[SerializeField] private UIShiny shine;
		[Space]
		[SerializeField] private Vector3 scaleContentStart;
		[SerializeField] private Vector3 scaleContentEnd;
		[SerializeField] private float scaleContentTime;
		[Space]
		[SerializeField] private float fadeContentStart;
		[SerializeField] private float fadeContentEnd;
		[SerializeField] private float fadeContentTime;
		[Space]
		[SerializeField] private float delayTime;
		[Space]
		[SerializeField] private float contentFadeStart;
		[SerializeField] private float contentFadeEnd;
		[SerializeField] private float contentFadeTime;

		[Space]
		[SerializeField] private TMPro.TextMeshProUGUI textHeader;
		[SerializeField] private AutoLocalise bonusObjectiveText;
		[SerializeField] private LocalisationVariables bonusObjectiveLocVariables;
		[SerializeField] private CanvasGroup cgObjectiveList;

		private MissionGameplayScreen screen;
		private MissionGameplaySimulation missionSim;

		private Dictionary<string, Vector3> resourcePositions;
		/// <summary>
		/// Set when the reveal plays and cleared by Setup, so DisplayBonusElement animates at most
		/// once per Setup.
		/// </summary>
		private bool displayed;
		private TweenSynchroniser<MissionGameplayResourceElement> synchroniser;

		public List<string> ActiveResources { get; private set; }

		private Tween tweenIn;

		public void Initialise(MissionGameplayScreen screen)
		{
			this.screen = screen;
			ActiveResources = new List<string>();
			synchroniser = new TweenSynchroniser<MissionGameplayResourceElement>();
		}

		public void ClearSetup()
		{
			ActiveResources.Clear();
			missionSim = null;
		}

		public void Setup()
		{
			ActiveResources.Clear();

			missionSim = screen.MissionSim;

			foreach (var bonus in bonusResources) bonus.gameObject.SetActive(false);
            // Sorting on the bool puts every requirement not named crew (ignoring case) first,
            // since false orders before true, so crew comes last; ties are then ordered by name.
            var bonusRequirements = screen.MissionSim.BonusRequirements.OrderBy(r => string.Equals(r.Name, "crew", System.StringComparison.InvariantCultureIgnoreCase)).ThenBy(r => r.Name).ToList();
            for (int i = 0; i < bonusRequirements.Count; i++)
            {
                // A requirement governed by a mission rule with a Precision or PrecisionRange
                // modifier is kept even when its amount is zero or less.
                if (UsedInMissionRule(bonusRequirements[i], out var modifier))
                {
                    if (modifier.modifiers.Any(m => m.type == MissionResourceModifier.Modifier.EType.Precision || m.type == MissionResourceModifier.Modifier.EType.PrecisionRange))
                    {
                        continue;
                    }
                }

				if (bonusRequirements[i].amount <= 0)
                {
					// Stepping i back after RemoveAt makes the next pass read the element that
					// slid into slot i; e.g. removing index 1 of [A,B,C] leaves C at index 1 to be
					// checked next.
					bonusRequirements.RemoveAt(i);
					i--;
                }
            }
            // Labels are filled in sorted order from slot 0; slots past the requirement count stay
            // hidden by the reset above.
            for (int i = 0; i < bonusRequirements.Count; i++)
            {
				bonusResources[i].gameObject.SetActive(true);
				bonusResources[i].text = $"<size=24><sprite name={bonusRequirements[i].name}></size> {bonusRequirements[i].amount}";
            }

            EvaluateBonusObjective();

            PopulateResourceTaskbarPositions();
            PrepareBonusElement();
            PrepareObjectiveText();

            displayed = false;
        }

        public void Refresh()
        {
            EvaluateBonusObjective();
        }

        private void PrepareObjectiveText()
        {
			// Flights counted for the bonus are the tasks reached so far minus missed bonuses,
			// floored at zero; e.g. currentTaskIndex 2 with 1 missed bonus gives 2.
			var missionFlights = Mathf.Max(0, missionSim.Mission.currentTaskIndex + 1 - missionSim.Mission.missedBonuses);
            var value = Simulation.GetTieredMissionBonusModifier(missionSim.Mission, missionFlights);

            bonusObjectiveText.tag = "Objective_Header_BonusPercentage";
            // The "0%" format multiplies by 100 and rounds, so a modifier of 0.25 shows as 25%.
            bonusObjectiveLocVariables.Set(new object[] { "value", string.Format("{0:0%}", value) });
        }

        private bool EvaluateBonusObjective()
        {
            // Before Setup or after ClearSetup this returns false and leaves the tick as it was.
            if (missionSim == null) return false;

			// The first resource that fails its bonus check hides the tick and ends the loop; the
			// tick shows only if every resource passes, including when there are none.
			foreach (var bonus in missionSim.GetCurrentResources(true))
			{
				if (!missionSim.EvaluateBonusResource(bonus))
				{
                    objectiveTick.enabled = false;
					return false;
                }
			}
            objectiveTick.enabled = true;
			
			return true;
		}

		public int GetCurrentResourceValue(string resourceName)
		{
			var resources = screen.MissionSim.GetCurrentResources(false);
			foreach (var resource in resources)
			{
				// Names must match exactly, and the first hit wins; an unknown name gives 0.
				if (resource.Name == resourceName) return resource.amount;
			}
			return 0;
		}

		private MissionGameplayResourceElement.State GetResourceElementState(MissionResource resource, bool isTarget)
		{
			// Precision is tested before PrecisionRange, so a modifier holding both yields
			// Exactly; a target with neither is Standard.
			if (isTarget)
			{
				if (UsedInMissionRule(resource, out var modifier))
				{
					if (modifier.modifiers.Any(m => m.type == MissionResourceModifier.Modifier.EType.Precision)) return MissionGameplayResourceElement.State.Exactly;
					else if (modifier.modifiers.Any(m => m.type == MissionResourceModifier.Modifier.EType.PrecisionRange)) return MissionGameplayResourceElement.State.Range;
				}
				return MissionGameplayResourceElement.State.Standard;
			}
			else
			{
				if (string.Equals(resource.Name, "crew", System.StringComparison.OrdinalIgnoreCase)) return MissionGameplayResourceElement.State.Crew;
				if (string.Equals(resource.Name, "radiation", System.StringComparison.OrdinalIgnoreCase)) return MissionGameplayResourceElement.State.Radiation;
				return MissionGameplayResourceElement.State.NoTotal;
			}
		}

		private void PopulateResourceTaskbarPositions()
		{
			MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, () =>
			{
				resourcePositions = new Dictionary<string, Vector3>();
			});
		}

		private bool UsedInMissionRule(MissionResource resource, out MissionResourceModifier modifier)
		{
			modifier = null;
			
			// Rules are searched in order and the first modifier whose resource name matches
			// exactly is returned, so later modifiers for the same resource are never seen.
			foreach (var rule in screen.Mission.currentTask.GetMissionRules(screen.Mission))
			{
				foreach (var mod in rule.resourceModifiers)
				{
					if (mod.resourceName == resource.Name)
					{
						modifier = mod;
						return true;
					}
				}
			}
			
			return false;
		}

		private List<string> GetAllActionResources()
		{
			var list = new List<string>();
			var modules = screen.MissionSim.GetActivePayloadModules();
			foreach (var m in modules)
			{
				foreach (var action in m.actions)
				{
					foreach (var resourceFrom in action.resourcesFrom)
					{
						// Names keep the order they first appear in, with consumed resources
						// before produced ones for each action.
						if (list.All(x => x != resourceFrom.name))
						{
							list.Add(resourceFrom.name);
						}
					}
					foreach (var resourceTo in action.resourcesTo)
					{
						if (list.All(x => x != resourceTo.name))
						{
							list.Add(resourceTo.name);
						}
					}
				}
			}
			return list;
		}

		private void PrepareBonusElement()
		{
			cgContent.alpha = fadeContentStart;
		}

		public void DisplayBonusElement()
		{
			if (!displayed)
				TweenSequenceIn();
		}

		[ContextMenu("Tween Sequence In")]
		public void TweenSequenceIn()
		{
            // Killing with completion jumps any running reveal to its end state before the new one
            // resets scale and alpha.
            tweenIn?.Kill(true);
			Sequence s = DOTween.Sequence();

			rectContent.localScale = Vector3.one * 0.001f;
			cgContent.alpha = fadeContentStart;
			shine.gameObject.SetActive(false);

			// Scale and both fades start together. The shine turns on once contentFadeTime has
			// passed and turns off delayTime after the longest of those tweens ends.
			s.Append(rectContent.DOScale(scaleContentEnd, scaleContentTime).SetEase(Ease.OutBack))
			 .Join(cgContent.DOFade(fadeContentEnd, fadeContentTime).SetEase(Ease.OutBack))
			 .Join(cgContent.DOFade(contentFadeEnd, contentFadeTime))
			 .InsertCallback(contentFadeTime, () => { shine.gameObject.SetActive(true); })
			 .AppendInterval(delayTime)
			 .AppendCallback(() => { shine.gameObject.SetActive(false); })
			 ;

			displayed = true;
            tweenIn = s;
		}
	}

}
