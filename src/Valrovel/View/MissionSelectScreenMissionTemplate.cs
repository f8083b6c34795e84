/*
 * Drives one mission button on the mission select screen. SetIcon chooses the icon sprite, the
 * animator controller and an optional partner-agency flag from the mission's progress, lock and
 * milestone state. IsSelected and IsNew switch the selected animation and the new marker. A
 * selection set while the object is inactive in the hierarchy is kept as a pending action and
 * applied by OnEnable, so the animator bool is only written while the object is active. The Toggle
 * is exposed so the owning category can attach its own press handler.
 */
using System;
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Mission select screen mission template.
    /// </summary>
    public class MissionSelectScreenMissionTemplate : MonoBehaviour
    {
        [Header("Animators")]

        [SerializeField] private Animator animator;
        /// <summary>
        /// SetIcon swaps one of these onto the animator: in-progress for a running mission,
        /// disabled for a locked one, default otherwise.
        /// </summary>
        [SerializeField] private RuntimeAnimatorController defaultController;
        [SerializeField] private RuntimeAnimatorController inProgressController;
        [SerializeField] private RuntimeAnimatorController disabledController;

        [Header("Images")]

        [SerializeField] private Image icon;
        [SerializeField] private Image iconComplete;
        [SerializeField] private Image diplomacyAgency;

        [Header("Sprites")]

        [SerializeField] private Sprite inProgressSprite;

        [Header("Objects")]

        [SerializeField] private GameObject iconNew;
        [SerializeField] private GameObject newFrame;

        [Header("Buttons")]

        [SerializeField] private Toggle toggle;
        /// <summary>
        /// Name of the animator bool written by IsSelected.
        /// </summary>
        [SerializeField] private string toggleParameter = "Toggled";

        /// <summary>
        /// Pending animator write recorded by IsSelected while inactive; OnEnable runs it once and
        /// clears it.
        /// </summary>
        private Action onEnable;
        private bool isSelected;
        private bool isNew;

        /// <summary>
        /// Gets toggle component.
        /// </summary>
        public Toggle Toggle
        {
            get
            {
                return this.toggle;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MissionSelectScreenMissionTemplate"/> is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                this.isSelected = value;
                // Any earlier pending write is dropped first, so only the latest selection is
                // applied, and an active object is left with nothing pending.
                this.onEnable = null;

                if (!gameObject.activeInHierarchy)
                {
                    // While inactive, the animator write is deferred to OnEnable instead of being
                    // made now.
                    this.onEnable = () => { this.animator.SetBool(this.toggleParameter, value); };
                    return;
                }

                this.animator.SetBool(this.toggleParameter, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MissionSelectScreenMissionTemplate"/> is new.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return this.isNew;
            }

            set
            {
                this.isNew = value;
                // The new marker follows the flag at once, whether or not the object is active.
                this.iconNew.SetActive(this.isNew);
            }
        }

        /// <summary>
        /// OnEnable this instance.
        /// </summary>
        private void OnEnable()
        {
            if (this.onEnable != null)
            {
                this.onEnable.Invoke();
                // Cleared so a later disable and enable does not apply the same selection again.
                this.onEnable = null;
            }
        }

        /// <summary>
        /// Setup this instance.
        /// </summary>
        /// <param name="agency">Player's Agency.</param>
        /// <param name="sim">Simulation.</param>
        /// <param name="templateInstance">Mission template instance.</param>
        /// <param name="category">Category type.</param>
        /// <param name="requestMissionData">Request mission data.</param>
        public void SetIcon(Agency agency, Simulation sim, MissionTemplateInstance templateInstance, MissionSelectScreen.CategoryData.CategoryType category, RequestMissionData requestMissionData = default(RequestMissionData))
        {
            // Visuals are reset first because the same button can be set up again, and an earlier
            // call may have shown the complete icon or the flag.
            this.icon.gameObject.SetActive(true);
            this.iconComplete.gameObject.SetActive(false);
            this.diplomacyAgency.gameObject.SetActive(false);

            // Filled by the in-progress query; a mission in progress whose state is
            // InstallationActive falls through and is drawn as a normal mission instead of with
            // the in-progress sprite.
            Mission.EState state;

            // Active mission.
            if (sim.GetAgencyMissionInProgress(agency, templateInstance, out state, requestMissionData.requestMissionType, requestMissionData.requestMissionContext) &&
                state != Mission.EState.InstallationActive)
            {
                this.icon.sprite = this.inProgressSprite;
                this.animator.runtimeAnimatorController = this.inProgressController;
                return;
            }

            // Rules for the final mars mission.
            if (templateInstance.template.IsFinalMarsMission)
            {
                // The final Mars mission is gated only by era: below 4 it shows locked, and from 4
                // on it skips the research check that every other mission gets.
                if (agency.era < 4)
                {
                    this.icon.sprite = ViewData.MilestoneLockedSprite;
                    this.animator.runtimeAnimatorController = this.disabledController;
                    return;
                }
            }
            else if (!sim.AgencyMeetMissionResearchRequirements(agency, templateInstance.template))
            {
                this.icon.sprite = ViewData.MilestoneLockedSprite;
                this.animator.runtimeAnimatorController = this.disabledController;
                return;
            }

            this.animator.runtimeAnimatorController = this.defaultController;

            // Completed mission.
            string milestoneKey = templateInstance.template.primaryMilestone;

            // Completion is only drawn for the Milestone and MarsMission categories; in any other
            // category a completed milestone still shows its milestone sprite.
            bool isCategoryNoRequest = category == MissionSelectScreen.CategoryData.CategoryType.Milestone;
            bool isCategoryMars = category == MissionSelectScreen.CategoryData.CategoryType.MarsMission;

            bool isComplete = agency.HasCompletedMilestone(milestoneKey) && (isCategoryNoRequest || isCategoryMars);

            Sprite flagSprite;
            // The flag is independent of completion; if TryGetSprite fails it stays hidden from
            // the reset above.
            if (templateInstance.isJointMission &&
                templateInstance.jointMission.friendlyAgency
                                .TryGetSprite(out flagSprite, false, false))
            {
                this.diplomacyAgency.sprite = flagSprite;
                this.diplomacyAgency.gameObject.SetActive(true);
            }

            if (isComplete)
            {
                // The agency's rank on this milestone picks which completed sprite is shown.
                int rank = sim.GetAgencyMilestoneRank(agency, milestoneKey);
                this.iconComplete.sprite = ViewData.GetCompletedSprite(rank);

                this.icon.gameObject.SetActive(false);
                this.iconComplete.gameObject.SetActive(true);
            }
            else
            {
                this.icon.sprite = ViewData.GetMilestoneSprite(milestoneKey);
            }
        }
    }
}
