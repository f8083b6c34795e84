/*
 * Shows the rewards panel of a mission summary and animates how the rewards grow through three
 * steps: milestone rank, vehicle upgrade and bonus objectives. Prepare must run first. It asks the
 * simulation for reward totals under different modifier flags and records each total as a named
 * snapshot in a MissionRewardChangeTracker. It then fills the reward rows with the base values.
 * AnimateRewardsChange later reads the delta between each pair of neighbouring snapshots and
 * builds one DOTween sequence. For every step that has a change, that sequence fills the change
 * header, counts each row up to its new total and fades the header out again.
 */
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common;
using Valrovel.Common.Utilities;
using Valrovel.Model;
using Valrovel.Model.Modifiers;
using static Valrovel.Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionSummaryMissionRewards : MonoBehaviour
    {
        /// <summary>
        /// Snapshot keys in the tracker, in the order they are recorded and compared: Base,
        /// Milestone, Upgrade, then BonusObjective. Each animated step is the delta between two
        /// neighbouring keys.
        /// </summary>
        private const string BaseState = "Base";
        private const string MilestoneState = "Milestone";
        private const string UpgradeState = "Upgrade";
        private const string BonusState = "BonusObjective";
        
        private const string NumberFormat = "{0:N0}";

        /// <summary>
        /// Localisation tag for the science row text; Value and Turns are the variable names passed
        /// with it.
        /// </summary>
        private const string MissionReward_Science = "MissionReward_SciencePerTurn";
        private const string Value = "value";
        private const string Turns = "turns";

        /// <summary>
        /// The change items fill these two-argument formats. By .NET custom numeric formatting, K
        /// is a literal suffix, so a funds amount of 1500 renders as 1,500K.
        /// </summary>
        private const string FundsChangeFormat = "{0}{1:#,##K} <sprite name=Funds>";
        private const string SupportChangeFormat = "{0}{1:N0} <sprite name=Support>";
        private const string ScienceChangeFormat = "{0}{1:N0} <sprite name=Science>";
        
        private const string FundsFormat = "{0:#,##K}";
        private const string BonusFormat = "+{0}%";
        
        /// <summary>
        /// Alpha of the whole panel: Hide sets it to 0 and AnimateIn fades it to 1.
        /// </summary>
        [SerializeField, Header("Main Display")]
        private CanvasGroup canvasGroup = default;
        /// <summary>
        /// Background colours that SetItemColors alternates over the visible reward rows.
        /// </summary>
        [SerializeField]
        private Color firstColor = default;
        [SerializeField]
        private Color secondColor = default;
        
        /// <summary>
        /// Header that names the step causing the current change; it is faded in and out once per
        /// step.
        /// </summary>
        [SerializeField, Header("Rewards Change - Header")]
        private CanvasGroup rewardDisplayCg = default;
        [SerializeField]
        private Image changeIcon = default;
        [SerializeField]
        private AutoLocalise changeText = default;
        
        /// <summary>
        /// Each change item shows its row's delta during a step and is counted down to 0 while the
        /// matching reward row counts up.
        /// </summary>
        [SerializeField, Header("Rewards Change - Items")]
        private MissionSummaryChangeItem fundsChange = default;
        [SerializeField]
        private MissionSummaryChangeItem supportChange = default;
        [SerializeField]
        private MissionSummaryChangeItem scienceChange = default;
        [SerializeField]
        private MissionSummaryChangeItem diplomacyChange = default;
        [SerializeField]
        private MissionSummaryChangeItem upgradeDiplomacyChange = default;
        
        [SerializeField, Header("Rewards")]
        private MissionSummaryRewardItem fundsRewards = default;
        [SerializeField]
        private MissionSummaryRewardItem supportRewards = default;
        [SerializeField]
        private MissionSummaryRewardItem scienceRewards = default;
        [SerializeField]
        private MissionSummaryRewardItem diplomacyRewards = default;
        [SerializeField]
        private MissionSummaryRewardItem upgradeDiplomacyRewards = default;
        
        /// <summary>
        /// Shows the vehicle upgrade granted as a reward by its sprite and name rather than by a
        /// number.
        /// </summary>
        [SerializeField]
        private MissionSummaryRewardItem upgradeReward = default;
        [SerializeField]
        private Image diplomacyRewardIcon = default;
        [SerializeField]
        private Image upgradeDiplomacyRewardIcon = default;
        
        /// <summary>
        /// Rows made visible by the InitialSetRewardItem overloads, in the order they were set up;
        /// this order drives the colour striping.
        /// </summary>
        private readonly List<MissionSummaryRewardItem> activeRewards = new List<MissionSummaryRewardItem>();

        /// <summary>
        /// Created anew by each Prepare and null until then, so every member that reads it needs
        /// Prepare to have run first.
        /// </summary>
        private MissionRewardChangeTracker tracker;
        /// <summary>
        /// Reward template of the current phase; its scienceTurns fills the turns variable of the
        /// science text.
        /// </summary>
        private MissionTemplate.MissionReward baseRewards;
        
        private MissionSummary summary;
        
        /// <summary>
        /// Delta from the Base to the Milestone snapshot, read by other summary views; it needs
        /// Prepare to have run first.
        /// </summary>
        public RewardState GetMilestoneRewardDelta()
        {
            return tracker.GetChangeDelta(BaseState, MilestoneState);
        }

        public void Initialise(MissionSummary summary)
        {
            this.summary = summary;
        }

        public void Prepare(Agency agency, Simulation sim, Mission mission, int turnsRemaining)
        {
            // Reset the panel so that a reused instance starts hidden, with no rows left from the
            // previous mission and no change header visible.
            Hide();
            activeRewards.Clear();
            rewardDisplayCg.alpha = 0;
            
            baseRewards = mission.template.GetPhaseMissionRewards(mission.currentPhaseIndex);
            
            tracker = new MissionRewardChangeTracker();

            // Set Initial values
            ModifiedMissionRewards initialAgencyRewards = sim.GetModifiedAgencyMissionRewards(agency, mission, baseRewards, true, true, false);
            // The three simulation snapshots differ only in the first two flags: true/true for
            // Base, false/true for Milestone and false/false for BonusObjective. Upgrade diplomacy
            // is tracked as 0 here, so the upgrade appears only as a later delta.
            tracker.Track(BaseState, initialAgencyRewards.Funds, initialAgencyRewards.Support, initialAgencyRewards.Science, initialAgencyRewards.Diplomacy, 0);
            
            // Get milestone reward rewards
            ModifiedMissionRewards milestoneAgencyRewards = sim.GetModifiedAgencyMissionRewards(agency, mission, baseRewards, false, true, false);
            tracker.Track(MilestoneState, milestoneAgencyRewards.Funds, milestoneAgencyRewards.Support, milestoneAgencyRewards.Science, milestoneAgencyRewards.Diplomacy, 0);
            
            // Get upgrade reward rewards
            int upgradeDiplomacy = GetUpgradeDiplomacyReward(mission);
            // If the upgrade's diplomacy goes to the joint mission's partner agency, it is added
            // to the partner diplomacy so one row shows both. Otherwise it stays in the separate
            // upgradeDiplomacy slot. Either way the Upgrade and BonusObjective snapshots both
            // carry the amount, so the bonus delta leaves it out.
            if (mission.IsJointMission && upgradeDiplomacy > 0 && mission.templateInstance.jointMission.friendlyAgency.type == mission.vehicle.vehicleUpgrade.effect.otherAgency)
            {
                tracker.Track(UpgradeState, milestoneAgencyRewards.Funds, milestoneAgencyRewards.Support, milestoneAgencyRewards.Science, milestoneAgencyRewards.Diplomacy + upgradeDiplomacy, 0);
                
                ModifiedMissionRewards bonusObjectiveRewards = sim.GetModifiedAgencyMissionRewards(agency, mission, baseRewards, false, false, false);
                tracker.Track(BonusState, bonusObjectiveRewards.Funds, bonusObjectiveRewards.Support, bonusObjectiveRewards.Science, bonusObjectiveRewards.Diplomacy + upgradeDiplomacy, 0);
            }
            else
            {
                tracker.Track(UpgradeState, milestoneAgencyRewards.Funds, milestoneAgencyRewards.Support, milestoneAgencyRewards.Science, milestoneAgencyRewards.Diplomacy, upgradeDiplomacy);

                ModifiedMissionRewards bonusObjectiveRewards = sim.GetModifiedAgencyMissionRewards(agency, mission, baseRewards, false, false, false);
                tracker.Track(BonusState, bonusObjectiveRewards.Funds, bonusObjectiveRewards.Support, bonusObjectiveRewards.Science, bonusObjectiveRewards.Diplomacy, upgradeDiplomacy);
            }
            
            // Set initial values
            SetInitialValues(sim,  mission, initialAgencyRewards, milestoneAgencyRewards, upgradeDiplomacy);
        }

        /// <summary>
        /// Fills each row with its base value and decides whether it is visible. The Milestone
        /// snapshot (modifiedRewards) serves as the end value, and a row appears when either value
        /// is positive. Rows join activeRewards in this order: funds, support, science, diplomacy,
        /// upgrade diplomacy, upgrade.
        /// </summary>
        private void SetInitialValues(Simulation sim, Mission mission, ModifiedMissionRewards initialRewards, ModifiedMissionRewards modifiedRewards, int upgradeDiplomacy)
        {
            InitialSetRewardItem(fundsRewards, initialRewards.Funds, modifiedRewards.Funds, FundsFormat);
            InitialSetRewardItem(supportRewards, initialRewards.Support, modifiedRewards.Support, NumberFormat);
            // Science text is localised with both the value and the number of turns.
            InitialSetRewardItem(scienceRewards, initialRewards.Science, modifiedRewards.Science, MissionReward_Science, new Dictionary<string, string>
            {
                { Value, initialRewards.Science.ToString() },
                { Turns, baseRewards.scienceTurns.ToString() },
            });

            if (mission.IsJointMission)
            {
                InitialSetRewardItem(diplomacyRewards, initialRewards.Diplomacy, modifiedRewards.Diplomacy, NumberFormat);
                // The partner agency's sprite labels the diplomacy row.
                mission.templateInstance.jointMission.friendlyAgency.TryGetSprite(out Sprite agencySprite, false);
                diplomacyRewardIcon.sprite = agencySprite;
                
                // A separate upgrade diplomacy row is needed only when the upgrade's agency
                // differs from the partner. When they match, the amount is already counted in the
                // diplomacy row.
                if (upgradeDiplomacy > 0 && mission.vehicle.vehicleUpgrade.effect.otherAgency != mission.templateInstance.jointMission.friendlyAgency.type)
                {
                    Sprite upgradeAgencySprite = null;
                    // Looks up the upgrade's agency in the universe to get its sprite; if no
                    // agency matches, the icon is left null.
                    sim.universe.agencies.Find(x => x.type == mission.vehicle.vehicleUpgrade.effect.otherAgency)?.TryGetSprite(out upgradeAgencySprite, false);
                    upgradeDiplomacyRewardIcon.sprite = upgradeAgencySprite;
                    InitialSetRewardItem(upgradeDiplomacyRewards, 0, upgradeDiplomacy, NumberFormat);
                }
                else
                {
                    upgradeDiplomacyRewards.gameObject.SetActive(false);
                }
            }
            else
            {
                // Without a joint mission there is no partner row. Any upgrade diplomacy uses its
                // own row, which InitialSetRewardItem hides when the amount is 0.
                if (upgradeDiplomacy > 0)
                {
                    sim.universe.agencies.Find(x => x.type == mission.vehicle.vehicleUpgrade.effect.otherAgency).TryGetSprite(out Sprite upgradeAgencySprite, false);
                    upgradeDiplomacyRewardIcon.sprite = upgradeAgencySprite;
                }
                
                InitialSetRewardItem(upgradeDiplomacyRewards, 0, upgradeDiplomacy, NumberFormat);
                
                diplomacyRewards.gameObject.SetActive(false);
            }
            
            // The upgrade reward row appears only for sounding rocket templates or on the final
            // phase; for example, a 3-phase template shows it when currentPhaseIndex is 2.
            if (mission.templateInstance.HasVehicleUpgradeReward && (mission.template.IsSoundingRocking || mission.currentPhaseIndex == mission.template.phases.Length - 1))
            {
                // If no upgrade matches the id, FirstOrDefault yields null and the overload hides
                // the row.
                VehicleUpgrade soundingRocketVehicleUpgrade = sim.gamedata.vehicleUpgrades.FirstOrDefault(x => x.id == mission.templateInstance.vehicleUpgradeRewardId);
                InitialSetRewardItem(upgradeReward, soundingRocketVehicleUpgrade);  
            }
            else
            {
                upgradeReward.gameObject.SetActive(false);
            }

            // Runs after every row is set, so the striping counts only the visible rows.
            SetItemColors();
        }

        public void Hide()
        {
            canvasGroup.alpha = 0;
        }

        /// <summary>
        /// Snaps the change header to transparent and fades the panel in over 0.5 seconds; the rows
        /// must already be filled by Prepare.
        /// </summary>
        public Tween AnimateIn()
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Insert(0f, rewardDisplayCg.DOFade(0, 0));
            sequence.Insert(0f, canvasGroup.DOFade(1, 0.5f));
            
            return sequence;
        }

        /// <summary>
        /// Builds the steps on one timeline and returns the total length in time, so the caller can
        /// schedule what follows. Each step with a change starts at the current time. Its header
        /// fades in from 0.05 s, a callback at the start fills the header, the rows count after 1
        /// s, and the header fades out over the last quarter of the count. For example, a milestone
        /// step with a 0.6 s count runs from 0 to 1.6 and fades out at 1.45.
        /// </summary>
        public Tween AnimateRewardsChange(Agency agency, Simulation sim, Mission mission, int remainingTurns, out float time)
        {
            time = 0f;
            
            // When nothing differs between the first and last snapshots, an empty sequence is
            // returned and time stays 0.
            if (tracker.GetChangeDelta(BaseState, BonusState).HasValues == false)
            {
                return DOTween.Sequence();
            }
            
            const float showDuration = 0.5f;
            
            Sequence sequence = DOTween.Sequence();
            
            // Milestone Reward Change
            RewardState milestoneDelta = tracker.GetChangeDelta(BaseState, MilestoneState);
            if (milestoneDelta.HasValues)
            {
                sequence.Insert(time + 0.05f, rewardDisplayCg.DOFade(1, showDuration));
                
                // Runs as a callback so the shared header and change items are overwritten only
                // when the step is reached, not while the sequence is being built.
                sequence.InsertCallback(time, () =>
                {
                    // Milestone Reward -> Change display
                    int rank = sim.GetAgencyMilestoneRank(agency, mission.template.primaryMilestone);
                    Sprite icon = ViewData.GetMilestoneAwardSprite(rank);
                    PrepareRewardsChangeItems(mission, milestoneDelta, icon, "Mission_Summary_Milestone_RewardChange", new []{ "rank", ViewData.GetMilestoneRankText(rank) });
                });
                
                time += 1f;
                
                sequence.Insert(time, AnimateChangeTexts(mission, tracker[MilestoneState], tracker[BaseState], out float milestoneChangeDuration));
                sequence.Insert(time + (milestoneChangeDuration * 0.75f), rewardDisplayCg.DOFade(0, milestoneChangeDuration * 0.25f));
                
                time += milestoneChangeDuration;
            }
            
            // Upgrade Reward
            RewardState upgradeDelta = tracker.GetChangeDelta(MilestoneState, UpgradeState);
            // Upgrade differs from Milestone only in diplomacy, so this step plays only when the
            // upgrade adds diplomacy.
            if (upgradeDelta.HasValues)
            {
                sequence.Insert(time + 0.05f, rewardDisplayCg.DOFade(1, showDuration));
                
                sequence.InsertCallback(time, () =>
                {
                    Sprite upgradeIcon = ViewData.GetVehicleUpgradeSprite(mission.vehicle.vehicleUpgrade);
                    PrepareRewardsChangeItems(mission, upgradeDelta, upgradeIcon, "Name_Upgrade_SpecialisedComponent_Results", null);
                });
                
                time += 1f;
                
                sequence.Insert(time, AnimateChangeTexts(mission, tracker[UpgradeState], tracker[MilestoneState], out float upgradeChangeDuration));
                sequence.Insert(time + (upgradeChangeDuration * 0.75f), rewardDisplayCg.DOFade(0, upgradeChangeDuration * 0.25f));
                
                time += upgradeChangeDuration;
            }
            
            // Bonus Reward
            RewardState bonusDelta = tracker.GetChangeDelta(UpgradeState, BonusState);
            if (bonusDelta.HasValues)
            {
                // Bonuses earned are the phase's task count less the missed bonuses; for example,
                // 4 tasks with 1 missed gives 3. The tiered modifier is shown as a percent, so
                // 0.25 becomes 25%.
                int bonusCount = mission.currentPhase.tasks.Length - mission.missedBonuses;
                float bonusMod = Simulation.GetTieredMissionBonusModifier(mission, bonusCount);
                
                sequence.Insert(time + 0.05f, rewardDisplayCg.DOFade(1, showDuration));
                
                sequence.InsertCallback(time, () =>
                {
                    PrepareRewardsChangeItems(mission, bonusDelta, null, "Mission_Summary_BonusObjective_RewardChange", new []{ Value, $"{bonusMod:0%}"});
                });
                
                time += 1f;
                
                sequence.Insert(time, AnimateChangeTexts(mission, tracker[BonusState], tracker[UpgradeState], out float upgradeChangeDuration));
                sequence.Insert(time + (upgradeChangeDuration * 0.75f), rewardDisplayCg.DOFade(0, upgradeChangeDuration * 0.25f));
                
                time += upgradeChangeDuration;
            }

            return sequence;
        }
        
        /// <summary>
        /// Counts each visible row that changed between the two snapshots up to its new value over
        /// 0.6 s. It also tints the row with the summary's positive colour over 0.3 s and counts
        /// the row's change item down to 0, all starting together. duration is fixed at 0.6, which
        /// lets the caller place the header fade-out.
        /// </summary>
        private Tween AnimateChangeTexts(Mission mission, RewardState newState, RewardState oldState, out float duration)
        {
            Sequence sequence = DOTween.Sequence();

            duration = 0.6f;
            
            // Funds
            if (fundsRewards.gameObject.activeSelf && oldState.funds != newState.funds)
            {
                sequence.Insert(0f, fundsRewards.DOValue(FundsFormat, newState.funds, 0.6f));
                sequence.Insert(0f, fundsRewards.DOColor(summary.GetPositiveColor(), 0.3f));
                sequence.Insert(0f, fundsChange.DOValue(FundsChangeFormat, 0, 0.6f));
            }
            
            // Support
            if (supportRewards.gameObject.activeSelf && oldState.support != newState.support)
            {
                sequence.Insert(0f, supportRewards.DOValue(NumberFormat, newState.support, 0.6f));
                sequence.Insert(0f, supportRewards.DOColor(summary.GetPositiveColor(), 0.3f));
                sequence.Insert(0f, supportChange.DOValue(SupportChangeFormat, 0, 0.6f));
            }
            
            // Science
            if (scienceRewards.gameObject.activeSelf && oldState.science != newState.science)
            {
                // Science is tweened through its localisation tag and the turns variable rather
                // than through a number format.
                sequence.Insert(0f, scienceRewards.DOValue(newState.science, 0.6f, MissionReward_Science, new Dictionary<string, string>
                {
                    {Turns, baseRewards.scienceTurns.ToString()},
                }));
                sequence.Insert(0f, scienceRewards.DOColor(summary.GetPositiveColor(), 0.3f));
                sequence.Insert(0f, scienceChange.DOValue(ScienceChangeFormat, 0, 0.6f));
            }

            // Diplomacy
            if (mission.IsJointMission && oldState.diplomacy != newState.diplomacy)
            {
                string diplomacyChangeString = mission.templateInstance.jointMission.friendlyAgency.IconName;
                
                sequence.Insert(0f, diplomacyRewards.DOValue(NumberFormat, newState.diplomacy, 0.6f));
                sequence.Insert(0f, diplomacyRewards.DOColor(summary.GetPositiveColor(), 0.3f));
                sequence.Insert(0f, diplomacyChange.DOValue("{0}{1:N0} <sprite name=" + diplomacyChangeString + ">", 0, 0.6f));
            }
            
            // Upgrade Diplomacy
            if (upgradeDiplomacyRewards.gameObject.activeSelf && oldState.upgradeDiplomacy != newState.upgradeDiplomacy)
            {
                // The sprite name is the upgrade's target agency with an Agency prefix.
                string diplomacyChangeString = "Agency" + mission.vehicle.vehicleUpgrade.effect.otherAgency;
                
                sequence.Insert(0f, upgradeDiplomacyRewards.DOValue(NumberFormat, newState.upgradeDiplomacy, 0.6f));
                sequence.Insert(0f, upgradeDiplomacyRewards.DOColor(summary.GetPositiveColor(), 0.3f));
                sequence.Insert(0f, upgradeDiplomacyChange.DOValue("{0}{1:N0} <sprite name=" + diplomacyChangeString + ">", 0, 0.6f));                
            }

            return sequence;
        }

        /// <summary>
        /// Fills the shared header for one step: the icon (hidden when null), the localisation tag
        /// and the variables. It then prepares each change item from its row and the step's delta.
        /// The diplomacy branches mirror Prepare. If the partner is the upgrade's agency, the
        /// upgrade delta merges into the partner row. If the agency differs, each row gets its own
        /// delta. Without a joint mission only the upgrade row is used. With no diplomacy at all,
        /// both are hidden.
        /// </summary>
        private void PrepareRewardsChangeItems(Mission mission, RewardState delta, Sprite icon, string id, string[] args, bool isBonusObjective = false)
        {
            changeIcon.sprite = icon;
            changeIcon.gameObject.SetActive(icon != null);
            changeText.tag = id;
            
            // Variables are replaced only when some are given; the upgrade step passes null and
            // keeps the previous ones.
            if (args != null)
            {
                changeText.variables.Set(args);
            }
            
            fundsChange.Prepare(fundsRewards, delta.funds, FundsChangeFormat);
            supportChange.Prepare(supportRewards, delta.support, SupportChangeFormat);
            scienceChange.Prepare(scienceRewards, delta.science, ScienceChangeFormat);
            
            int upgradeDiplomacy = GetUpgradeDiplomacyReward(mission);
            if (mission.IsJointMission && upgradeDiplomacy > 0)
            {
                string diplomacyChangeString = mission.templateInstance.jointMission.friendlyAgency.IconName;

                if (mission.templateInstance.jointMission.friendlyAgency.type == mission.vehicle.vehicleUpgrade.effect.otherAgency)
                {
                    diplomacyChange.Prepare(diplomacyRewards, delta.diplomacy + delta.upgradeDiplomacy, "{0}{1:N0} <sprite name=" + diplomacyChangeString + ">");
                }
                else
                {
                    diplomacyChange.Prepare(diplomacyRewards, delta.diplomacy, "{0}{1:N0} <sprite name=" + diplomacyChangeString + ">");
                    
                    string otherAgencyDiplomacyChangeString = "Agency" + Simulation.AgencyTypeToString(mission.vehicle.vehicleUpgrade.effect.otherAgency);
                    upgradeDiplomacyChange.Prepare(upgradeDiplomacyRewards, delta.upgradeDiplomacy, "{0}{1:N0} <sprite name=" + otherAgencyDiplomacyChangeString + ">");
                }
            }
            else if (mission.IsJointMission)
            {
                string diplomacyChangeString = mission.templateInstance.jointMission.friendlyAgency.IconName;
                diplomacyChange.Prepare(diplomacyRewards, delta.diplomacy, "{0}{1:N0} <sprite name=" + diplomacyChangeString + ">");
                upgradeDiplomacyChange.gameObject.SetActive(false);
            }
            else if (upgradeDiplomacy > 0)
            {
                diplomacyChange.gameObject.SetActive(false);
                string diplomacyChangeString = "Agency" + Simulation.AgencyTypeToString(mission.vehicle.vehicleUpgrade.effect.otherAgency);
                upgradeDiplomacyChange.Prepare(upgradeDiplomacyRewards, delta.upgradeDiplomacy, "{0}{1:N0} <sprite name=" + diplomacyChangeString + ">");
            }
            else
            {
                diplomacyChange.gameObject.SetActive(false);
                upgradeDiplomacyChange.gameObject.SetActive(false);
            }

            if (isBonusObjective)
            {
                fundsChange.Prepare(fundsRewards, delta.funds, BonusFormat);
                supportChange.Prepare(supportRewards, delta.support, BonusFormat);
                scienceChange.Prepare(scienceRewards, delta.science, BonusFormat);
            }
        }

        /// <summary>
        /// Alternates the two colours by position among the visible rows; for example, with support
        /// hidden, funds takes firstColor and science takes secondColor.
        /// </summary>
        private void SetItemColors()
        {
            for (int i = 0; i < activeRewards.Count; i++)
            {
                activeRewards[i].SetBackgroundColor(i % 2 == 0 ? firstColor : secondColor);
            }
        }

        #region Initial Setup

        /// <summary>
        /// Shows the upgrade row only for a non-null upgrade, reset to white and showing the
        /// upgrade's sprite and localised name.
        /// </summary>
        private void InitialSetRewardItem(MissionSummaryRewardItem rewardItem, VehicleUpgrade vehicleUpgrade)
        {
            bool setActive = vehicleUpgrade != null;

            if (setActive)
            {
                rewardItem.DOColor(Color.white, 0);
                rewardItem.SetSpriteAndText(ViewData.GetVehicleUpgradeSprite(vehicleUpgrade), vehicleUpgrade.NameLocalised);
                activeRewards.Add(rewardItem);
            }

            rewardItem.gameObject.SetActive(setActive);
        }

        /// <summary>
        /// A row is visible when either value is positive. For example, base 0 with end 5 shows the
        /// row at 0, ready to count up. With both values at 0 or below, the row is hidden and left
        /// out of the striping. Only baseValue is displayed; endValue only decides visibility.
        /// </summary>
        private void InitialSetRewardItem(MissionSummaryRewardItem rewardItem, int baseValue, int endValue, string format)
        {
            bool setActive = baseValue > 0 || endValue > 0;

            if (setActive)
            {
                rewardItem.DOColor(Color.white, 0);
                rewardItem.SetValue(format, baseValue);
                activeRewards.Add(rewardItem);
            }
            
            rewardItem.gameObject.SetActive(setActive);
        }

        /// <summary>
        /// Uses the same visibility rule, but the text is first localised from tag and args and
        /// then set with the base value.
        /// </summary>
        private void InitialSetRewardItem(MissionSummaryRewardItem rewardItem, int baseValue, int endValue, string tag, Dictionary<string, string> args)
        {
            bool setActive = baseValue > 0 || endValue > 0;

            if (setActive)
            {
                string formattedString = ScriptableObjectSingleton<Localisation>.instance.Localise(tag, args);
                rewardItem.DOColor(Color.white, 0);
                rewardItem.SetValue(formattedString, baseValue);
                activeRewards.Add(rewardItem);
            }
            
            rewardItem.gameObject.SetActive(setActive);
        }
        
        #endregion
        
        /// <summary>
        /// Returns the diplomacy the vehicle's upgrade grants, rounded to an int, so 3.4 gives 3.
        /// It returns 0 when the mission, vehicle or upgrade is missing, or when the upgrade's
        /// effect is not DiplomacyGain. Both Prepare and PrepareRewardsChangeItems call it, so both
        /// see the same amount.
        /// </summary>
        private static int GetUpgradeDiplomacyReward(Mission mission)
        {
            if (mission?.vehicle?.vehicleUpgrade == null)
            {
                return 0;
            }
            
            VehicleUpgrade.Effect upgradeEffect = mission.vehicle.vehicleUpgrade.effect;
            if (upgradeEffect.type != VehicleUpgrade.Effect.EType.DiplomacyGain)
            {
                return 0;
            }

            return MathUtility.RoundToInt(upgradeEffect.value);
        }
    }
}
