/*
 * Shows an installation mission's details on the mission plan screen, or hides the panel when the
 * mission is missing, is a request mission, is not an installation mission, or names an
 * installation absent from game data. SetMission sets localisation tags, loads the image
 * asynchronously and toggles the complete and incomplete object groups by whether the agency has
 * completed every milestone dependency. For a complete installation, the successful dependency
 * mission with the latest InstallationEndTurn supplies the launch date, decommission date and
 * months remaining. Reward entries come from a pooler built in AstroInitialise, which has to run
 * before SetMission.
 */
using System.Collections.Generic;
using System.Linq;
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View {
	public class MissionPlanInstallations : ScreenElement<MissionPlanScreen> {

		[SerializeField] private AutoLocalise header;
		[SerializeField] private AutoLocalise description;
		[SerializeField] private RawImage image;
		[SerializeField] private AutoLocalise launchDateText;
		[SerializeField] private AutoLocalise rewardsText;
		[SerializeField] private AutoLocalise decommissionDateText;
		[SerializeField] private AutoLocalise decommissionMonthsText;

		[SerializeField] private GameObject[] incompleteObjects = null;
		[SerializeField] private GameObject[] completeObjects = null;

		/// <summary>
		/// When true, the description tag gets "_Simple" appended, so a shorter text is used.
		/// </summary>
		[SerializeField] private bool simplePrompt = false;

		[Header("Rewards")]
		[SerializeField] private MissionPlanOverviewReward rewardTemplate;
		[SerializeField] private MissionPlanOverviewReward upkeep;
		/// <summary>
		/// Created in AstroInitialise; SetRewards frees and refills it on every SetMission call.
		/// </summary>
		private SimplePooler<MissionPlanOverviewReward> rewardsPooler;

		public override void AstroInitialise(Controller astroController) {
			base.AstroInitialise(astroController);
			// Pooled entries are created under the template's parent so they sit in the same
			// layout; the callback passed in empties a reward.
			this.rewardsPooler = new SimplePooler<MissionPlanOverviewReward>(rewardTemplate, this.rewardTemplate.transform.parent, 0, (MissionPlanOverviewReward reward) => { reward.SetEmpty(); });
			// The template is hidden so that only pooled copies appear.
			rewardTemplate.gameObject.SetActive(false);
		}

		public virtual void SetActive(bool isActive) {
			gameObject.SetActive(isActive);
		}


		public void SetMission(Mission mission) {
			if (mission == null || mission.IsRequestMission || !mission.template.IsInstallationMission) {
				SetActive(false);
				return;
			}

			// Linear search by id; null when no installation matches, which hides the panel.
			Installation installation = System.Array.Find(client.simulation.gamedata.installations, (Installation i) => { return i.id == mission.template.installationId; });
			if (installation == null) {
				SetActive(false);
				return;
			}

			SetActive(true);

			// The context depends on the agency type, so one installation can use different tags
			// per agency; context "X" gives "Installation_X", then "Installation_X_Desc" or
			// "Installation_X_Desc_Simple".
			string localisationContext = installation.LocalisationContext(agency.type);
			string headerTag = "Installation_" + localisationContext;
			header.tag = headerTag;
			if (description) {
				description.tag = headerTag + "_Desc";
				if (simplePrompt) description.tag += "_Simple";
			}
			// The image stays hidden until the callback delivers a texture, and stays hidden if
			// that texture is null.
			image.enabled = false;
			Bundles.instance.GetInstallation(agency, installation, (Texture2D tex) => {
				image.texture = tex;
				image.enabled = (tex != null);
			});

			bool isComplete = IsComplete(installation);
			foreach(var obj in incompleteObjects) {
				obj.SetActive(!isComplete);
			}
			foreach(var obj in completeObjects) {
				obj.SetActive(isComplete);
			}

			// The lifetime is shown whether or not the installation is complete.
			rewardsText.variables.Set("value", installation.data.lifetime);
			if (isComplete) {
				
				// Only dependency ids that have a successful agency mission are collected; the
				// others are skipped.
				List<Mission> dependencies = new List<Mission>();
				foreach(var x in installation.milestoneDependencies) {
					Mission mission2 = this.agency.missions.Find((Mission mx) => { return mx.template.id == x && mx.IsSuccess; });
					if (mission2 != null) {
						dependencies.Add(mission2);
					}
				}
				// The sort is ascending, so LastOrDefault takes the latest end turn; with no
				// matches it is null and the date texts keep their previous values.
				dependencies.Sort((Mission a, Mission b) => { return a.InstallationEndTurn.CompareTo(b.InstallationEndTurn); });
				Mission decommissionInfo = dependencies.LastOrDefault<Mission>();

				if (decommissionInfo != null) {
					
					// The launch turn is the end turn minus the lifetime, e.g. end turn 120 with
					// lifetime 48 gives turn 72.
					Data.Date launchDate = client.simulation.gamedata.GetDate(decommissionInfo.InstallationEndTurn - installation.data.lifetime);
					launchDateText.variables.Set("date", ScriptableObjectSingleton<Localisation>.instance.Localise("Month_Year_" + launchDate.month, new Dictionary<string, string>(){{"year", launchDate.year.ToString()}}));

					Data.Date decommissionDate = client.simulation.gamedata.GetDate(decommissionInfo.InstallationEndTurn);
					decommissionDateText.tag = "Month_Year_" + decommissionDate.month;
					decommissionDateText.variables.Set("year", decommissionDate.year);
					// Months left are the decommission turn minus the current turn, e.g. 120 at
					// turn 100 gives 20.
					decommissionMonthsText.variables.Set("value", decommissionDate.turn - client.simulation.universe.turn);
				}
			}
			// Upkeep is always shown as Funds, apart from the pooled reward slots.
			upkeep.SetReward(installation.data.upkeep, ERewardType.Funds, null);
			SetRewards(installation);
		}
		/// <summary>
		/// Frees every pooled entry, adds PR for support and Science for science when each is
		/// positive, then pads with empty entries up to three; support alone gives one filled and
		/// two empty entries.
		/// </summary>
		private void SetRewards(Installation installation) {
			this.rewardsPooler.FreeAll();
			int filledSlots = 0;
			if (installation.data.support > 0 && this.rewardsPooler.Get().SetReward(installation.data.support, ERewardType.PR, null, null)) {
				filledSlots++;
			}
			if (installation.data.science > 0 && this.rewardsPooler.Get().SetReward(installation.data.science, ERewardType.Science, null, null)) {
				filledSlots++;
			}
			// A slot is counted only when SetReward returns true, so a rejected reward still leaves a
			// slot to pad.
			while (filledSlots++ < 3) {
				this.rewardsPooler.Get().SetEmpty();
			}
		}
		
		/// <summary>
		/// Returns true when the dependency list is empty.
		/// </summary>
		private bool IsComplete(Installation installation) {
			foreach(var x in installation.milestoneDependencies) {
				if (!client.simulation.HasAgencyCompletedMilestone(agency, x)) return false;
			}
			return true;
		}
	}
}
