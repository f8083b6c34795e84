/*
 * Displays one reward slot and exposes what it shows through an IDataBinding getter for each bound
 * type. Every Set method starts with SetEmpty, which hides all icons and text and clears every
 * bound field. It then enables the background, one icon and usually the text, records the reward
 * type and bound data, and ends with Refresh. A slot keeps its empty look when its input fails
 * that method's check, such as a non-positive amount, a rank outside 1 to 3 or a blank id. Refresh
 * toggles the GameObject off and on, so OnDisable and OnEnable run again after each change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valrovel.Common.Utilities;
using Valrovel.Tutorial.Tooltips;
using Valrovel.Model.Modifiers;

namespace Valrovel.View
{
    public class MissionPlanOverviewReward : MonoBehaviour
        , IDataBinding<ERewardType>
        , IDataBinding<Agency>
        , IDataBinding<Mission>
        , IDataBinding<Data.MissionTemplate>
        , IDataBinding<Data.MarsReadiness.Catergory>
        , IDataBinding<Data.VehicleUpgrade>
        , IDataBinding<Installation>
        , IDataBinding<List<ValueModifier>>
        , IDataBinding<string>
        , IDataBinding<int>
        , IDataBinding<Data.Diplomacy>
        , IDataBinding<Data.Payload>
        , IDataBinding<Vehicle>
        {
        // Backgrounds //

        [SerializeField] private GameObject emptyBackground;
        [SerializeField] private Image filledBackground;

        // Icon Images //

        [SerializeField] private Image milestoneRankIcon;
        [SerializeField] private RawImage spaceStationIcon;
        [SerializeField] private Image marsReadinessIcon;
        [SerializeField] private Image vehicleUpgradeIcon;
        [SerializeField] private Image resourceIcon;

        // Text //

        [SerializeField] private TextSetter textSetter;
		
		/// <summary>
		/// Agency and mission stay bound even when the rank is outside 1 to 3 and the slot stays
		/// empty.
		/// </summary>
		public void SetMilestoneRank(Agency agency, Mission mission, int rank)
        {
			SetEmpty();
			
			this.agency = agency;
			this.mission = mission;
			
            if (rank > 0 && rank <= 3)
            {
				emptyBackground.SetActive(false);
				filledBackground.enabled = true;
                milestoneRankIcon.gameObject.SetActive(true);
                milestoneRankIcon.sprite = ViewData.GetMilestoneAwardSprite(rank);
                rewardType = ERewardType.Milestone;
            }
			
			Refresh();
        }

        public void SetSpaceStation(Agency agency, string installationId)
        {
			SetEmpty();
			
			this.agency = agency;
			
            if (!string.IsNullOrEmpty(installationId))
            {
				emptyBackground.SetActive(false);
				filledBackground.enabled = true;

                spaceStationIcon.gameObject.SetActive(true);

                // Resolves the installation by id from gamedata. The bound installation is null if
                // no entry matches.
                installation = System.Array.Find(Controller.Instance.simulation.gamedata.installations,
                                                 i => i.id == installationId );

                // The icon stays disabled until the callback delivers a non-null texture, so no
                // blank image shows in the meantime.
                spaceStationIcon.enabled = false;

                Bundles.instance.GetInstallation(agency, installation, (Texture2D texture) =>
                {
                    spaceStationIcon.texture = texture;
                    spaceStationIcon.enabled = texture != null;
                });

                rewardType = ERewardType.Installation;
            }
			
			Refresh();
        }

        public void SetVehicleUpgrade(Data.VehicleUpgrade vehicleUpgrade, Agency.Type agencyType)
        {
			SetEmpty();
			
			this.vehicleUpgrade = vehicleUpgrade;
			
            // Expects a non-null upgrade. An empty id leaves the slot empty, but the upgrade stays
            // bound.
            if (!string.IsNullOrEmpty(vehicleUpgrade.id))
            {
                emptyBackground.SetActive(false);
                filledBackground.enabled = true;

                vehicleUpgradeIcon.gameObject.SetActive(true);

                vehicleUpgradeIcon.sprite = ViewData.GetVehicleUpgradeSprite(vehicleUpgrade.id, agencyType);

                rewardType = ERewardType.VehicleUpgrade;
            }
			
			Refresh();
        }

        public void SetPayloadReliability(Agency agency, Simulation simulation, Mission mission, Data.Payload payload)
        {
			SetEmpty();
			
			this.agency = agency;
			this.mission = mission;
			this.payload = payload;
			
            // The out parameter fills modifiers with the breakdown behind the reliability value.
            int reliability = simulation.GetAgencyPayloadReliability(agency, mission, out modifiers, mission.vehicle);

            resourceIcon.sprite = ViewData.PayloadReliabilityIcon;
            
            emptyBackground.SetActive(false);
            filledBackground.enabled = true;

            textSetter.gameObject.SetActive(true);

            // Rich text shrinks the percent sign, so 87 displays as 87 followed by a smaller %.
            textSetter.text = $"{reliability}<size=-4>%</size>";

            resourceIcon.gameObject.SetActive(true);
			
			Refresh();
        }

        public void SetLaunchReliability(Agency agency, Simulation simulation, Mission mission, Vehicle vehicle)
        {
			SetEmpty();
			
			this.agency = agency;
			this.vehicle = vehicle;
			this.mission = mission;
			
            // The simulation's reliability is rounded to an int before display, which reuses
            // SetReliability.
            int reliability = simulation.GetAgencyVehicleReliability(agency, mission, out modifiers).RoundToInt();

            resourceIcon.sprite = ViewData.LaunchReliabilityIcon;
            
			SetReliability( reliability );
        }

        private void SetReliability( int reliability )
        {
			emptyBackground.SetActive(false);
			filledBackground.enabled = true;

			textSetter.gameObject.SetActive(true);

			textSetter.text = $"{reliability}<size=-4>%</size>";

			resourceIcon.gameObject.SetActive(true);
			
			Refresh();
        }

        /// <summary>
        /// The int overload calls SetEmpty, so the formatted string and raw value must be stored
        /// after it returns or they would be wiped. Diplomacy stores no string but binds the
        /// diplomacy between the two agencies, and only PR binds the agency. An unsupported type
        /// logs an error and returns false without touching the slot.
        /// </summary>
        public bool SetReward(Agency agency, UnifiedMissionRewards rewards, ERewardType type,
                              List<ValueModifier> modifiers, Agency otherAgency = null )
        {
            switch (type)
            {
                case ERewardType.Funds:
					bool hasRewarded = SetReward(rewards.Funds, type, modifiers, otherAgency);
					rewardValueStr = Data.instance.FormatCost( rewards.Funds, false, false );
					rewardValueInt = rewards.Funds;
					return hasRewarded;
                case ERewardType.Science:
					bool hasRewardedScience = SetReward(rewards.Science, type, modifiers, otherAgency);
					rewardValueStr = Data.instance.FormatScience( rewards.Science, rewards.ScienceTurns, false, true );
					rewardValueInt = rewards.Science;
					return hasRewardedScience;
                case ERewardType.Diplomacy:
					bool hasRewardedDiplomacy = SetReward(rewards.Diplomacy, type, modifiers, otherAgency);
					rewardValueInt = rewards.Diplomacy;
					diplomacy = GetDiplomacy(agency, otherAgency);
					return hasRewardedDiplomacy;
                case ERewardType.PR:
					bool hasRewardedSupport = SetReward(rewards.Support, type, modifiers, otherAgency);
					rewardValueStr = Data.instance.FormatSupport( rewards.Support, false, true );
					rewardValueInt = rewards.Support;
					this.agency = agency;
					return hasRewardedSupport;
                default:
                    Debug.LogError($"Unsupported type format: {type}");
                    return false;
            }
        }
		
		/// <summary>
		/// Returns null when there is no controller or no simulation, instead of throwing.
		/// </summary>
		private static Data.Diplomacy GetDiplomacy( Agency player, Agency other )
		{
			if( Controller.Instance == null ) return null;
			
			return Controller.Instance.simulation?.GetDiplomacy( player, other );
		}

        public bool SetReward(int amount, ERewardType type, List<ValueModifier> modifiers, Agency otherAgency = null)
        {
            SetEmpty();

            // A zero or negative amount leaves the slot cleared and returns false, so the caller
            // does not count it.
            if (amount <= 0) return false;
			
            if (emptyBackground != null)  emptyBackground.SetActive(false);
            if (filledBackground != null) filledBackground.enabled = true;
            if (resourceIcon != null)     resourceIcon.gameObject.SetActive(true);
            if (textSetter != null)       textSetter.gameObject.SetActive(true);
			
			
			rewardType = type;
			this.modifiers = modifiers;

            switch (type)
            {
                case ERewardType.Funds:
                    resourceIcon.sprite = ViewData.FundsIcon;
                    // Funds use group separators and a K suffix; for example, 1500 becomes 1,500K
                    // in an English culture.
                    textSetter.text    = $"{amount:N0}K";
                    break;
                case ERewardType.Science:
                    resourceIcon.sprite = ViewData.ScienceIcon;
                    textSetter.text    = amount.ToString( "N0" );
                    break;
                case ERewardType.Diplomacy:
                    Sprite sprite = null;
                    // The icon comes from the other agency. With no other agency, the icon gets a
                    // null sprite.
                    otherAgency?.TryGetSprite(out sprite, false, false);
                    resourceIcon.sprite = sprite;
                    textSetter.text = amount.ToString("N0");
                    break;
                case ERewardType.PR:
                    resourceIcon.sprite = ViewData.SupportIcon;
                    textSetter.text    = amount.ToString( "N0" );
                    break;
                default:
                    // By this point the type has already been recorded and the icon and text
                    // enabled.
                    Debug.LogError( $"Unsupported type format: {type}" );
                    break;
            }
			
			Refresh();

            return true;
        }

        public void SetMarsReadinessExperience(Agency agency, Data.MarsReadiness.Experience marsReadinessCategory,
                                               List<ValueModifier> modifiers)
        {
			SetEmpty();
			
			this.agency = agency;
			this.marsReadinessCategory = marsReadinessCategory;
			
			this.modifiers = modifiers;

            // rewardValueInt holds the percentage even when it is zero and the slot stays empty.
            int percent = marsReadinessCategory.GetPercentage();
			rewardValueInt = percent;

            if (percent > 0)
            {
                emptyBackground.SetActive(false);
                filledBackground.enabled = true;

                marsReadinessIcon.sprite = ViewData.GetMarsReadinessExperienceSprite;
                marsReadinessIcon.gameObject.SetActive(true);

                textSetter.gameObject.SetActive(true);

                textSetter.text = ScriptableObjectSingleton<Localisation>.instance
                                                                           .Localise("PercentageValue", "value", percent );

                rewardType = ERewardType.MarsExperience;
            }
			
			Refresh();
        }	
		
		/// <summary>
		/// Follows the same flow as SetMarsReadinessExperience, with the preparation sprite and
		/// reward type.
		/// </summary>
		public void SetMarsReadinessPreparation(Agency agency, Data.MarsReadiness.Preparation marsReadinessCategory,
			List<ValueModifier> modifiers)
        {
			SetEmpty();
			
			this.agency = agency;
			this.marsReadinessCategory = marsReadinessCategory;
			
			this.modifiers = modifiers;

            int percent = marsReadinessCategory.GetPercentage();
			rewardValueInt = percent;

            if (percent > 0)
            {
                emptyBackground.SetActive(false);
                filledBackground.enabled = true;

                marsReadinessIcon.sprite = ViewData.GetMarsReadinessPreparationSprite;

                marsReadinessIcon.gameObject.SetActive(true);

                textSetter.gameObject.SetActive(true);

                textSetter.text = ScriptableObjectSingleton<Localisation>.instance
                                                                           .Localise("PercentageValue", "value", percent );

                rewardType = ERewardType.MarsPreparation;
            }
			
			Refresh();
        }

        /// <summary>
        /// Resets every visual and bound field so a pooled slot never carries the previous reward's
        /// data. The null checks let it run on an instance with unassigned references.
        /// </summary>
        public void SetEmpty()
        {
            if (emptyBackground != null) emptyBackground.SetActive(true);
            if (filledBackground != null) filledBackground.enabled = false;
            if (milestoneRankIcon != null) milestoneRankIcon.gameObject.SetActive(false);
            if (spaceStationIcon != null) spaceStationIcon.gameObject.SetActive(false);
            if (resourceIcon != null) resourceIcon.gameObject.SetActive(false);
            if (marsReadinessIcon != null) marsReadinessIcon.gameObject.SetActive(false);
            if (vehicleUpgradeIcon != null) vehicleUpgradeIcon.gameObject.SetActive(false);
            if (textSetter != null) textSetter.gameObject.SetActive(false);
			
			agency = null;
			mission = null;
			marsReadinessCategory = null;
			vehicleUpgrade = null;
			installation = null;
			
			modifiers = null;
			rewardValueStr = string.Empty;
			rewardValueInt = 0;
			diplomacy = null;
			
			payload = null;
			vehicle = null;
			rewardType = default(ERewardType);
        }
		
		/// <summary>
		/// Toggling forces OnDisable and then OnEnable. An object that starts inactive ends up
		/// active.
		/// </summary>
		private void Refresh()
		{
			gameObject.SetActive(false);
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Set only when a slot is actually filled; otherwise it keeps the enum's default from
		/// SetEmpty.
		/// </summary>
		private ERewardType rewardType;

		private Agency agency = null;
		private Mission mission = null;
		private Data.MarsReadiness.Catergory marsReadinessCategory = null;
		private Data.VehicleUpgrade vehicleUpgrade = null;
		private Installation installation = null;
		private List<ValueModifier> modifiers = null;
		/// <summary>
		/// Holds a formatted value for Funds, Science and PR only, and is empty otherwise.
		/// </summary>
		private string rewardValueStr;
		private int rewardValueInt = 0;
		private Data.Diplomacy diplomacy;
		
		private Data.Payload payload = null;
		private Vehicle vehicle = null;


		
		ERewardType IDataBinding<ERewardType>.GetBinding() => rewardType;
	
		Agency        IDataBinding<Agency>       .GetBinding() => agency;
		Mission       IDataBinding<Mission>      .GetBinding() => mission;
		/// <summary>
		/// Unlike the other getters this one is public, and it returns null when no mission is
		/// bound.
		/// </summary>
		public Data.MissionTemplate GetBinding() => mission?.template;
		Data.MarsReadiness.Catergory IDataBinding<Data.MarsReadiness.Catergory>.GetBinding() => marsReadinessCategory;
		Data.VehicleUpgrade IDataBinding<Data.VehicleUpgrade>.GetBinding() => vehicleUpgrade;
		Installation  IDataBinding<Installation> .GetBinding() => installation;
		
		List<ValueModifier> IDataBinding<List<ValueModifier>>.GetBinding() => modifiers;
		string        IDataBinding<string>       .GetBinding() => rewardValueStr;
		int 		  IDataBinding<int>          .GetBinding() => rewardValueInt;
		Data.Diplomacy IDataBinding<Data.Diplomacy>.GetBinding() => diplomacy;
		Data.Payload IDataBinding<Data.Payload>.GetBinding() => payload;
		Vehicle IDataBinding<Vehicle>.GetBinding() => vehicle;
    }
}
