/*
 * Drives the crew management screen, which lists hired astronauts and recruitable trainees, shows
 * the selected member's card and, when opened for a mission, lets the player assign or unassign
 * crew before returning to mission planning. One of the two SetupContent overloads must run on
 * each entry. It records whether the screen came from the menu or a mission, snapshots crew states
 * and the mission roster, and repositions the panels. Assignment edits change the mission roster
 * and crew states locally only, while hire, dismiss and rename are sent to the server and the
 * screen refreshes when their update messages arrive. Leaving through back restores the snapshot,
 * while continue keeps the edits and may send a reschedule message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Model.ConstructionTraits;
using Ixrevio.Multiplatform;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Implements IHeaderData and IFooterData so the surrounding frame can ask it for the title,
    /// whether to show resources, and the back and continue actions.
    /// </summary>
    public class CrewScreen : AstroViewElement, IHeaderData, IFooterData
    {
        /// <summary>
        /// Blueprint id that CanHireCrew searches for among the agency's buildings; hiring is
        /// possible once any building with this id reports IsComplete.
        /// </summary>
        private const string AstronautTrainingBuildingId = "Building_AstronautTraining";

        /// <summary>
        /// When false, SetEffects shows no construction trait effects even for a mission whose
        /// vehicle has them, and the list's trait offset is set to zero.
        /// </summary>
        [SerializeField]
        private bool showTraits = true;

        [Header("Content")]
        [SerializeField]
        private GameObject contentObject;
        [SerializeField]
        private GameObject viewportObject;

        [Header("Text Fields")]
        [SerializeField]
        private LocalisationVariables totalSalariesVariables;

        [Header("Crew List")]
        [SerializeField]
        private CrewPanelMemberList crewList;

        [Header("Crew Traits")]
        [SerializeField]
        private CrewUpgradeConstructionEffectElement effectTemplate;

        [Header("Crew Info")]
        [SerializeField]
        private CrewMemberInfoPanel crewInfo;
        [SerializeField]
        private Image crewCardEmptyIcon;
        [SerializeField]
        private GameObject crewCardEmpty;
        [SerializeField]
        private GameObject crewCardEmptyAstronauts;
        [SerializeField]
        private GameObject crewCardEmptyHire;

        [Header("Crew Assignment")]
        [SerializeField]
        private CrewAssignmentPanel crewAssignment;

        [Header("Buttons")]
        [SerializeField]
        private GameObject managedButtons;
        [SerializeField]
        private Button renameButton;
        [SerializeField]
        private Button dismissButton;
        [SerializeField]
        private Button assignUnassignButton;
        [SerializeField]
        private AutoLocalise assignUnassignButtonText;
        [SerializeField]
        private Button hireButton;
        [SerializeField]
        private AutoLocalise hireButtonText;

        [Header("Crew Assignment Offsets")]
        [SerializeField]
        private Vector2 crewDefaultAnchorMin = new Vector2(-0.1f, 0f);
        [SerializeField]
        private Vector2 crewDefaultAnchorMax = new Vector2(0f, 0f);
        [SerializeField]
        private Vector2 crewDefaultOffset = new Vector2(0f, 0f);

        [Space]
        [SerializeField]
        private Vector2 crewAssignmentAnchorMin = new Vector2(0f, 0f);
        [SerializeField]
        private Vector2 crewAssignmentAnchorMax = new Vector2(0.1f, 0f);
        [SerializeField]
        private Vector2 crewAssignmentOffset = new Vector2(0f, 0f);

        [Header("Content Anchor Offsets")]
        [SerializeField]
        private Vector2 contentDefaultAnchorMin = new Vector2(0f, 0f);
        [SerializeField]
        private Vector2 contentDefaultAnchorMax = new Vector2(1f, 1f);
        [SerializeField]
        private Vector2 contentDefaultOffset = new Vector2(0f, 0f);

        [Space]
        [SerializeField]
        private Vector2 contentAssignmentAnchorMin = new Vector2(0.1f, 0f);
        [SerializeField]
        private Vector2 contentAssignmentAnchorMax = new Vector2(1f, 1f);
        [SerializeField]
        private Vector2 contentAssignmentOffset = new Vector2(0f, 0f);

        [Header("Viewport Anchor Offset")]
        [SerializeField]
        private Vector2 viewportDefaultAnchorMin = new Vector2(0f, 0f);
        [SerializeField]
        private Vector2 viewportDefaultAnchorMax = new Vector2(1f, 1f);
        [SerializeField]
        private Vector2 viewportDefaultOffset = new Vector2(0f, 0f);

        /// <summary>
        /// Pool of effect rows built from effectTemplate under the template's parent; created in
        /// AstroInitialise and emptied and refilled by SetEffects.
        /// </summary>
        private SimplePooler<CrewUpgradeConstructionEffectElement> effectPooler;

        /// <summary>
        /// The member list's current source, such as CrewMembers or Trainees.
        /// </summary>
        public CrewPanelMemberList.Source CrewScreenMode => crewList.DataSource;

        /// <summary>
        /// False when the agency has no building with the training blueprint id, or when every such
        /// building is still incomplete.
        /// </summary>
        public bool CanHireCrew => agency.buildings.Any(b => b.Blueprint.id == AstronautTrainingBuildingId && b.IsComplete);

        /// <summary>
        /// Snapshot taken on entry and extended with new members on hire and dismiss, so the back
        /// action can undo local assignment edits that were never sent to the server.
        /// </summary>
        Dictionary<CrewMember, CrewMember.State> agencyAstronautsCachedState = new Dictionary<CrewMember, CrewMember.State>();
        /// <summary>
        /// Copy of the mission roster made on mission entry with ToList, so later Add and Remove
        /// calls on the mission's list leave it unchanged. It is empty after a menu entry.
        /// HasCrewAssignmentChanged compares the roster against it, and the back action puts it
        /// back as the mission's list.
        /// </summary>
        List<CrewMember> missionAstronautsCached = new List<CrewMember>();

        /// <summary>
        /// Matches by guid rather than by reference, so an instance from another list, such as the
        /// selected entry, counts as assigned when its guid is on the mission. Returns false for a
        /// null member or when no mission is open.
        /// </summary>
        public bool IsCrewAssignedForMission(CrewMember crew)
        {
            if (crew == null)
            {
                return false;
            }

            if (CurrentMission == null)
            {
                return false;
            }

            return CurrentMission.astronauts.Any(x => x.guid == crew.guid);
        }

        /// <summary>
        /// Adds only when the member is not yet assigned and the mission is under its crew cap. The
        /// cap comes from the payload at the mission's own Mars readiness, or at the agency's
        /// current readiness when the mission has none. For example, with a cap of 3 and 3
        /// astronauts nothing happens. The guid lookup swaps in the agency's own instance, so that
        /// object is the one added and set to Assigned.
        /// </summary>
        private void AddCrewToMission(CrewMember crew)
        {
            if (CurrentMission == null)
            {
                return;
            }

            if (!IsCrewAssignedForMission(crew))
            {
                if (CurrentMission.AstronautCount < CurrentMission.Payload.GetMaxCrew(CurrentMission.marsReadiness ?? agency.marsReadinessCurrent))
                {
                    crew = agency.astronauts.Find(x => x.guid == crew.guid);
                    CurrentMission.astronauts.Add(crew);
                    // Update local crew state to mirror that of the predicted server action
                    crew.state = CrewMember.State.Assigned;
                    // Gives the assignment panel the list's SelectCrewButton and
                    // RemoveCrewFromMission as callbacks, so its entries can select or remove a
                    // member. The list and salary total are then refreshed to match the local
                    // edit.
                    crewAssignment.Refresh(CurrentMission, crewList.SelectCrewButton, RemoveCrewFromMission);
                    crewList.RefreshContentWithPriority();
                    PopulateTotalSalaries();
                }
            }
        }

        /// <summary>
        /// Counterpart of AddCrewToMission without a cap check. It finds the agency's instance by
        /// guid, removes it from the mission list, sets it back to Available and refreshes the same
        /// three views.
        /// </summary>
        private void RemoveCrewFromMission(CrewMember crew)
        {
            if (CurrentMission == null)
            {
                return;
            }

            if (IsCrewAssignedForMission(crew))
            {
                crew = agency.astronauts.Find(x => x.guid == crew.guid);
                CurrentMission.astronauts.Remove(crew);

                // Update local crew state to mirror that of the predicted server action
                crew.state = CrewMember.State.Available;

                crewAssignment.Refresh(CurrentMission, crewList.SelectCrewButton, RemoveCrewFromMission);
                crewList.RefreshContentWithPriority();
                PopulateTotalSalaries();
            }
        }

        /// <summary>
        /// Where the screen was entered from: Menu through SetupContent() or Mission through
        /// SetupContent(Mission). For Menu, assigning is refused and the assign button is hidden,
        /// and ExitContext goes to the default context instead of mission control.
        /// </summary>
        private enum Origin
        {
            Menu,
            Mission
        }

        private Origin EntryPoint { get; set; }
        public Mission CurrentMission { get; private set; }

        /// <summary>
        /// One-time wiring: it initialises the child panels with this screen, builds the effect
        /// pool, subscribes to server updates, and binds buttons and input actions. A hire update
        /// switches the list to Trainees and a dismiss update switches it to CrewMembers; each also
        /// recomputes the salary total.
        /// </summary>
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            crewInfo.Initialise(this);
            crewList.Initialise(this);
            crewAssignment.AstroInitialise(astroController);

            effectPooler = new SimplePooler<CrewUpgradeConstructionEffectElement>(effectTemplate, effectTemplate.transform.parent);
            // The template is hidden once the pooler is built from it, so only pooled rows appear
            // on screen.
            effectTemplate.gameObject.SetActive(false);

            ListenUpdate<NetMessages.CrewHire>((_) =>
            {
                crewList.RefreshContentWithSource(CrewPanelMemberList.Source.Trainees);
                PopulateTotalSalaries();
            });
            ListenUpdate<NetMessages.CrewDismiss>((_) =>
            {
                crewList.RefreshContentWithSource(CrewPanelMemberList.Source.CrewMembers);
                PopulateTotalSalaries();
            });

            ListenUpdate<NetMessages.CrewMemberRename>(OnRenameConfirmed);

            hireButton.onClick.AddListener(HireCrewMember);
            dismissButton.onClick.AddListener(DismissCrewMember);
            assignUnassignButton.onClick.AddListener(AssignOrUnassignCrewMember);
            renameButton.onClick.AddListener(RenameCrew);

            // Additional action 1 leaves the screen only when a mission is open; from the menu it
            // does nothing.
            SetAction(UIAction.Navigate_Additional_Action_1, () =>
            {
                if (CurrentMission != null)
                {
                    ExitContext();
                }
            });
            // The dismiss and rename shortcuts go through InvokeIfEnabled on the buttons instead
            // of calling the handlers directly.
            SetAction(UIAction.Navigate_Additional_Action_4, () =>
            {
                InvokeIfEnabled(dismissButton);
            });

            SetAction(UIAction.Navigate_Additional_Action_2, () =>
            {
                InvokeIfEnabled(renameButton);
            });
            SetAction(UIAction.Navigate_Tab_Next, crewList.NextTab);
            SetAction(UIAction.Navigate_Tab_Prev, crewList.PreviousTab);
        }

        /// <summary>
        /// Picks the confirm behaviour from the list state: assign or unassign while managing crew,
        /// hire otherwise. Each target method re-checks its own button and selection.
        /// </summary>
        private void ConfirmAction()
        {
            if (crewList.IsManagingCrew)
            {
                AssignOrUnassignCrewMember();
            }
            else
            {
                HireCrewMember();
            }
        }

        /// <summary>
        /// Tries the platform's own text input first, with the current name, a 30-character limit
        /// and ConfirmRename as callback. Only when that call returns false does it fall back to an
        /// in-game popup. The popup path switches the screen to Rename mode, and both popup options
        /// restore the mode saved beforehand.
        /// </summary>
        private void RenameCrew()
        {
            if (crewList.SelectedCrewMember == null)
            {
                return;
            }

            if (!MultiplatformSupport.OpenPlatformTextInput(crewList.SelectedCrewMember.Name, ScriptableObjectSingleton<Localisation>.instance.Localise("Crew_Rename_Title"), ScriptableObjectSingleton<Localisation>.instance.Localise("Crew_Rename_Message"), ConfirmRename, 30))
            {
                var cachedMode = mode;
                SetMode(CrewStatusScreen.Mode.Rename);
                var popup = clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab);

                // The popup field is prefilled with the current name and also capped at 30
                // characters; Confirm reads popup.InputFieldValue at the moment it is pressed.
                popup.Setup("Crew_Rename_Title", "Crew_Rename_Message", new GenericPopupElement.PopupInputField(crewList.SelectedCrewMember.Name, 30, null), new GenericPopupElement.Option("Crew_Rename_Cancel", UIAction.Navigate_Cancel, () =>
                {
                    SetMode(cachedMode);
                }), new GenericPopupElement.Option("Crew_Rename_Confirm", UIAction.Navigate_Additional_Action_1, () =>
                {
                    SetMode(cachedMode);
                    ConfirmRename(popup.InputFieldValue);
                }));
                controller.RefreshPopups(true, true);
            }
        }

        /// <summary>
        /// Ignores null, empty or whitespace-only names. It sends the rename with the selected
        /// member's guid, and the on-screen name changes only when the server's CrewMemberRename
        /// update reaches OnRenameConfirmed.
        /// </summary>
        private void ConfirmRename(string newName)
        {
            if (string.IsNullOrWhiteSpace(newName))
            {
                return;
            }
            if (crewList.SelectedCrewMember != null)
            {

                client.Send(new NetMessages.CrewMemberRename
                {
                    agency = this.agency,
                    crew = crewList.SelectedCrewMember,
                    guid = crewList.SelectedCrewMember.guid,
                    customName = newName
                }, warning: true);
            }
        }

        /// <summary>
        /// Looks the member up by guid among hired astronauts first, then in the recruit pool, so
        /// renaming a trainee also updates its list entry. The info card takes the new name
        /// straight from the message.
        /// </summary>
        private void OnRenameConfirmed(NetMessages.CrewMemberRename message)
        {
            var astronaut = message.agency.astronauts.Find(x => x.guid == message.guid) ?? message.agency.astronautRecruitPool.Find(x => x.guid == message.guid);
            crewList.UpdatePoolerEntry(astronaut);
            crewInfo.SetCrewName(message.customName);
        }

        /// <summary>
        /// Configures the buttons for the source before filling the card. crewInfo.Populate reports
        /// whether a member was shown. When it reports false, the empty card replaces it and the
        /// managed buttons are hidden. The agency sprite is used as the icon if one is available,
        /// and the astronaut or hire variant of the empty message is chosen from the source.
        /// </summary>
        public void PopulateCrewInfo(CrewMember crew, CrewPanelMemberList.Source source)
        {
            ConfigureButtons(source);

            var crewState = crewInfo.Populate(crew, IsCrewAssignedForMission(crew), source);
            if (crewState)
            {
                crewCardEmpty.SetActive(false);
                crewCardEmptyAstronauts.SetActive(false);
                crewCardEmptyHire.SetActive(false);
            }
            else
            {
                if (agency.TryGetSprite(out var sprite))
                {
                    crewCardEmptyIcon.sprite = sprite;
                }

                managedButtons.SetActive(false);
                crewCardEmpty.SetActive(true);
                crewCardEmptyAstronauts.SetActive(source == CrewPanelMemberList.Source.CrewMembers);
                crewCardEmptyHire.SetActive(source == CrewPanelMemberList.Source.Trainees);
            }
        }

        /// <summary>
        /// Public form that discards whether the action would be an unassign.
        /// </summary>
        public bool CanAssignOrUnassignCrewMember()
        {
            return CanAssignOrUnassignCrewMember(out _);
        }

        /// <summary>
        /// Needs a selection, crew management mode and an open mission; without them it returns
        /// false with unassign left false. A member already on the mission sets unassign to true
        /// and always returns true. An unassigned member can be assigned only if Available and the
        /// mission is below its crew cap; for example, a cap of 4 with 4 astronauts returns false.
        /// </summary>
        private bool CanAssignOrUnassignCrewMember(out bool unassign)
        {
            unassign = false;

            if (crewList.SelectedCrewMember == null || !crewList.IsManagingCrew || CurrentMission == null)
            {
                return false;
            }

            bool assigned = IsCrewAssignedForMission(crewList.SelectedCrewMember);
            unassign = assigned;

            if (!assigned)
            {
                if (crewList.SelectedCrewMember.state == CrewMember.State.Available && CurrentMission.AstronautCount < CurrentMission.Payload.GetMaxCrew(CurrentMission.marsReadiness ?? agency.marsReadinessCurrent))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires crew management mode, a dismiss message the simulation accepts, and a member
        /// who is not on the open mission. With no mission open, the assignment check is skipped.
        /// </summary>
        private bool CanDismissCrewMember()
        {
            if (!crewList.IsManagingCrew)
            {
                return false;
            }

            bool assigned = (CurrentMission != null && IsCrewAssignedForMission(crewList.SelectedCrewMember));
            return client.simulation.Validate(GetCrewDismissMessage(crewList.SelectedCrewMember)) && !assigned;
        }

        /// <summary>
        /// Requires recruiting mode and a hire message, built from the selected member, that the
        /// simulation accepts.
        /// </summary>
        public bool CanHireCrewMember()
        {
            return crewList.IsRecruiting && client.simulation.Validate(GetCrewHireMessage(crewList.SelectedCrewMember));
        }

        /// <summary>
        /// Checks that the button is interactable and active in the hierarchy, that the screen was
        /// entered from a mission, and that a member is selected, so input shortcuts follow the
        /// button state. It then toggles: an assigned member is removed, and anyone else is offered
        /// to AddCrewToMission.
        /// </summary>
        public void AssignOrUnassignCrewMember()
        {
            if (!assignUnassignButton.interactable || !assignUnassignButton.gameObject.activeInHierarchy || EntryPoint == Origin.Menu || crewList.SelectedCrewMember == null)
            {
                return;
            }

            if (CurrentMission != null)
            {
                if (IsCrewAssignedForMission(crewList.SelectedCrewMember))
                {
                    RemoveCrewFromMission(crewList.SelectedCrewMember);
                }
                else
                {
                    AddCrewToMission(crewList.SelectedCrewMember);
                }
            }
        }

        /// <summary>
        /// Uses the same button guard as AssignOrUnassignCrewMember, with recruiting mode required.
        /// It plays the spend sound and sends the hire; the list refresh waits for the CrewHire
        /// update wired in AstroInitialise.
        /// </summary>
        public void HireCrewMember()
        {
            if (!hireButton.interactable || !hireButton.gameObject.activeInHierarchy || !crewList.IsRecruiting || crewList.SelectedCrewMember == null)
            {
                return;
            }

            AudioManager.Instance.Play(AudioClipId.SFX_MoneySpent);

            client.Send(GetCrewHireMessage(crewList.SelectedCrewMember), true);

            // Adds members missing from the snapshot after sending; members already in it keep
            // the state they had on entry.
            CacheNewCrewStates();
        }

        /// <summary>
        /// Only adds entries and never overwrites an existing one, so the back action still returns
        /// each member to the state recorded on entry.
        /// </summary>
        private void CacheNewCrewStates()
        {
            foreach (var crewMember in agency.astronauts)
            {
                if (!agencyAstronautsCachedState.ContainsKey(crewMember))
                {
                    agencyAstronautsCachedState[crewMember] = crewMember.state;
                }
            }
        }

        /// <summary>
        /// Does not send directly; it opens a confirmation popup that carries the prebuilt dismiss
        /// message.
        /// </summary>
        private void DismissCrewMember()
        {
            if (!dismissButton.interactable || !dismissButton.gameObject.activeInHierarchy || !crewList.IsManagingCrew || crewList.SelectedCrewMember == null)
            {
                return;
            }

            ShowCrewDismissPopup(GetCrewDismissMessage(crewList.SelectedCrewMember));
        }

        /// <summary>
        /// Shows the buttons for the source. Crew members get dismiss, plus assign or unassign when
        /// the screen was entered from a mission; trainees get hire. With allowInteraction false,
        /// those action buttons are hidden instead of evaluated. Any other source only logs an
        /// error and leaves the buttons as they were.
        /// </summary>
        public void ConfigureButtons(CrewPanelMemberList.Source source, bool allowInteraction = true)
        {
            switch (source)
            {
                case CrewPanelMemberList.Source.CrewMembers:
                    managedButtons.SetActive(true);
                    dismissButton.gameObject.SetActive(true);
                    hireButton.gameObject.SetActive(false);
                    assignUnassignButton.gameObject.SetActive(EntryPoint == Origin.Mission);
                    if (allowInteraction)
                    {
                        assignUnassignButton.interactable = CanAssignOrUnassignCrewMember(out bool unassign);
                        // The label comes from the out value: Unassign for a member already on the
                        // mission, Assign otherwise, including when no action is possible.
                        assignUnassignButtonText.tag = unassign ? "Crew_Action_Crew_Unassign" : "Crew_Action_Crew_Assign";
                        dismissButton.interactable = CanDismissCrewMember();
                    }
                    else
                    {
                        assignUnassignButton.gameObject.SetActive(false);
                        dismissButton.gameObject.SetActive(false);
                    }
                    break;
                case CrewPanelMemberList.Source.Trainees:
                    managedButtons.SetActive(true);
                    dismissButton.gameObject.SetActive(false);
                    assignUnassignButton.gameObject.SetActive(false);
                    hireButton.gameObject.SetActive(true);
                    if (allowInteraction)
                    {
                        hireButton.interactable = CanHireCrewMember();
                        // When hiring is refused for a selected trainee, the label gives the
                        // reason. Hire cost above funds is checked before monthly salary above the
                        // agency's income, so a trainee failing both shows the cost message. If
                        // neither applies, the label stays Hire.
                        hireButtonText.tag = "Hire";
                        if (!CanHireCrewMember() && crewList.SelectedCrewMember != null)
                        {
                            if (crewList.SelectedCrewMember.hireCost > agency.funds)
                            {
                                hireButtonText.tag = "Crew_Action_Crew_Member_CannotAffordHireCost";
                            }
                            else if (crewList.SelectedCrewMember.monthlySalary > client.simulation.GetAgencyIncomeFunds(agency))
                            {
                                hireButtonText.tag = "Crew_Action_Crew_Member_CannotAffordUpkeep";
                            }
                        }
                    }
                    else
                    {
                        hireButton.gameObject.SetActive(false);
                    }
                    break;
                default:
                    Debug.LogError($"Unsupported type to configure buttons: {source}");
                    break;
            }
        }

        /// <summary>
        /// Mission entry: stores the mission, replaces any earlier snapshot with every agency
        /// astronaut's state and a copy of the mission roster, applies the assignment layout, then
        /// refreshes panels, salaries and trait effects. The mission's astronaut list is read
        /// immediately, so the mission must not be null.
        /// </summary>
        public void SetupContent(Mission mission)
        {
            CurrentMission = mission;


            agencyAstronautsCachedState = agency.astronauts.ToDictionary(x => x, x => x.state);
            missionAstronautsCached = CurrentMission.astronauts.ToList();

            EntryPoint = Origin.Mission;

            RectTransform rt_crewAssignment = (RectTransform)crewAssignment.transform;
            RectTransform rt_content = (RectTransform)contentObject.transform;

            rt_crewAssignment.anchorMin = crewAssignmentAnchorMin;
            rt_crewAssignment.anchorMax = crewAssignmentAnchorMax;
            rt_crewAssignment.sizeDelta = crewAssignmentOffset;

            rt_content.anchorMin = contentAssignmentAnchorMin;
            rt_content.anchorMax = contentAssignmentAnchorMax;
            rt_content.sizeDelta = contentAssignmentOffset;

            crewAssignment.Refresh(mission, crewList.SelectCrewButton, RemoveCrewFromMission);
            crewList.RefreshContentWithPriority();

            PopulateTotalSalaries();
            SetEffects(mission);
        }

        /// <summary>
        /// Menu entry: clears the mission and the roster copy, snapshots crew states and applies
        /// the default layout, including the viewport. It then refreshes with no mission, so the
        /// assignment panel gets null callbacks and no trait effects are shown.
        /// </summary>
        public void SetupContent()
        {

            CurrentMission = null;


            agencyAstronautsCachedState = agency.astronauts.ToDictionary(x => x, x => x.state);
            missionAstronautsCached.Clear();


            EntryPoint = Origin.Menu;

            RectTransform rt_crewAssignment = (RectTransform)crewAssignment.transform;
            RectTransform rt_content = (RectTransform)contentObject.transform;
            RectTransform rt_viewport = (RectTransform)viewportObject.transform;

            rt_crewAssignment.anchorMin = crewDefaultAnchorMin;
            rt_crewAssignment.anchorMax = crewDefaultAnchorMax;
            rt_crewAssignment.sizeDelta = crewDefaultOffset;

            rt_content.anchorMin = contentDefaultAnchorMin;
            rt_content.anchorMax = contentDefaultAnchorMax;
            rt_content.sizeDelta = contentDefaultOffset;

            rt_viewport.anchorMin = viewportDefaultAnchorMin;
            rt_viewport.anchorMax = viewportDefaultAnchorMax;
            rt_viewport.sizeDelta = viewportDefaultOffset;

            crewAssignment.Refresh(null, null, null);
            crewList.RefreshContentWithPriority();

            PopulateTotalSalaries();
            SetEffects(null);
        }

        /// <summary>
        /// Sums the monthly salary of every astronaut in agency.astronauts and rounds once at the
        /// end; for example, 1200.4 + 800.3 = 2000.7 becomes 2001.
        /// </summary>
        private void PopulateTotalSalaries()
        {
            int totalRoundedSalaries = Mathf.RoundToInt(agency.astronauts.Sum(c => c.monthlySalary));

            totalSalariesVariables.Set("totalSalaries", Data.instance.FormatCost(totalRoundedSalaries, false, false));
        }

        /// <summary>
        /// Back closes the popup without any action; Confirm sends the dismiss message prepared by
        /// the caller.
        /// </summary>
        private void ShowCrewDismissPopup(NetMessages.CrewDismiss confirmMessage)
        {
            astroController.clientViewer.GetPopup<GenericPopupElement>(astroController.clientViewer.genericPopupPrefab).Setup
            (
                "Crew_Dismiss_Message_Title",
                "Crew_Dismiss_Message_Description",
                new GenericPopupElement.Option("Crew_Dismiss_Message_Back", UIAction.Navigate_Cancel, null),
                new GenericPopupElement.Option("Crew_Dismiss_Message_Confirm", UIAction.Navigate_Additional_Action_1, () =>
                {
                    client.Send(confirmMessage, true);

                    // The snapshot is extended only when the dismiss is confirmed, so pressing Back
                    // in the popup leaves it unchanged.
                    CacheNewCrewStates();
                })
            );
            controller.RefreshPopups(true, true);
        }

        /// <summary>
        /// Copies the member's names, guid, type, dates, salary, hire cost, state, state duration
        /// and trait into a CrewHire message; returns null when no member is given.
        /// </summary>
        private NetMessages.CrewHire GetCrewHireMessage(CrewMember crewMember)
        {
            if (crewMember == null)
            {
                return null;
            }

            var message = new NetMessages.CrewHire
            {
                agency = this.agency,
                firstName = crewMember.firstName,
                lastName = crewMember.lastName,
                customName = crewMember.customName,
                guid = crewMember.guid,
                type = crewMember.type,
                birthDate = crewMember.birthDate,
                retirementDate = crewMember.retirementDate,
                monthlySalary = crewMember.monthlySalary,
                hireCost = crewMember.hireCost,
                state = crewMember.state,
                stateDuration = crewMember.stateDuration,
                trait = crewMember.traitId
            };

            return message;
        }

        /// <summary>
        /// A dismiss needs only the agency and the guid; returns null when no member is given.
        /// </summary>
        private NetMessages.CrewDismiss GetCrewDismissMessage(CrewMember crewMember)
        {
            if (crewMember == null)
            {
                return null;
            }

            return new NetMessages.CrewDismiss
            {
                agency = this.agency,
                guid = crewMember.guid
            };
        }

        /// <summary>
        /// Marks the selected name button as seen and clears the selection, then leaves. From the
        /// menu it returns to the default context. From a mission with an unchanged roster, it
        /// reopens mission control's planned missions at the training step. If the roster changed,
        /// it first sends a reschedule in Editing state, showing a confirmation popup beforehand
        /// when the agency's record of the mission has a training type other than None; Cancel then
        /// does nothing.
        /// </summary>
        private void ExitContext()
        {
            CrewMemberNameButton.MarkSelectedAsSeen();
            CrewMemberNameButton.ResetSelected();
            if (EntryPoint == Origin.Menu)
            {
                astroController.clientViewer.EnterDefaultContext();
                return;
            }

            if (HasCrewAssignmentChanged())
            {
                // The agency's own mission record, found by guid, decides whether the popup is
                // needed; the data sent still comes from CurrentMission.
                var mission = agency.missions.Find(x => x.guid == CurrentMission.guid);
                if (mission != null && mission.missionTraining.type != Data.MissionTraining.EType.None)
                {
                    var popup = clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab);
                    popup.Setup("MissionControl_CrewTrainingLaunch_ScrapCrew_Message_Title", "MissionControl_CrewTrainingLaunch_ScrapCrew_Message_Description", false, new GenericPopupElement.Option("MissionControl_CrewTrainingLaunch_Scrap_Message_Cancel", UIAction.Navigate_Cancel), new GenericPopupElement.Option("MissionControl_CrewTrainingLaunch_Scrap_Message_Confirm", UIAction.Navigate_Additional_Action_1, OnConfirm));
                    popup.variables.Set("name", ScriptableObjectSingleton<Localisation>.instance.Localise(CurrentMission.LocalisationTag()));
                    return;
                }

                // With no matching mission or a training type of None, the reschedule is sent at
                // once.
                OnConfirm();
                return;

                // Local function shared by the popup's Confirm and the direct path. It sends the
                // roster as guids together with the mission's existing training, launch turn and
                // launch recommendation, then opens mission planning at the training step.
                void OnConfirm()
                {
                    client.Send(new NetMessages.MissionScheduleOrReschedule
                    {
                        agency = this.agency,
                        missionGuid = CurrentMission.guid,
                        astronauts = CurrentMission.astronauts.Select(c => c.guid).ToArray(),
                        missionTraining = CurrentMission.missionTraining,
                        launchTurn = CurrentMission.launchTurn,
                        launchRecommendation = CurrentMission.launchRecommendation,
                        planState = Mission.EPlanState.Editing
                    }, false);
                    MissionControl.Open(MissionControl.EState.PlannedMissions, CurrentMission, MissionPlanScreen.EState.Training);
                }
            }

            MissionControl.Open(MissionControl.EState.PlannedMissions, CurrentMission, MissionPlanScreen.EState.Training);
        }

        /// <summary>
        /// Compares as sets, so order is ignored: [A,B] against [B,A] counts as unchanged, while
        /// replacing B with C counts as changed. Needs CurrentMission to be set, which holds on the
        /// mission path that calls it.
        /// </summary>
        private bool HasCrewAssignmentChanged()
        {
            var cachedAssignment = new HashSet<CrewMember>(missionAstronautsCached);
            var currentAssignment = new HashSet<CrewMember>(CurrentMission.astronauts);

            return !cachedAssignment.SetEquals(currentAssignment);
        }


        /// <summary>
        /// Returns every pooled row, then sets up one row per construction trait effect when
        /// showTraits is on and the mission's vehicle has a trait. Setup reports whether a row is
        /// shown, and only shown rows count toward the list offset. Each shown row adds the
        /// template height plus 5; for example, a height of 40 with 3 shown rows gives 135.
        /// </summary>
        private void SetEffects(Mission mission)
        {
            effectPooler.FreeAll();

            if (mission != null && showTraits)
            {
                int index = 0;
                if (mission.vehicle != null)
                {
                    if (mission.vehicle.ConstructionTrait != null)
                    {
                        var effects = mission.vehicle.ConstructionTrait.Effects;
                        for (int i = 0, effectsCount = effects.Count; i < effectsCount; i++)
                        {
                            var effect = effects[i];
                            // Rows that Setup does not display are still taken from the pool; the
                            // next FreeAll call returns them.
                            bool displayed = effectPooler.Get().Setup(client, mission, mission.vehicle.ConstructionTrait, effect);
                            if (displayed)
                            {
                                index++;
                            }
                        }
                    }

                    crewList.SetTraitOffsetActive((((RectTransform)effectTemplate.transform).sizeDelta.y + 5) * index);
                }
            }
            else
            {
                crewList.SetTraitOffsetActive(0);
            }
        }

        /// <summary>
        /// Title tag for the header, flagged for localisation.
        /// </summary>
        string IHeaderData.GetTitle(out bool localise)
        {
            localise = true;
            return "Crew_Title";
        }

        bool IHeaderData.ShowResources()
        {
            return true;
        }

        /// <summary>
        /// Undoes local assignment edits. It puts the entry roster copy back as the mission's list
        /// and restores each astronaut found in the snapshot to its recorded state; members missing
        /// from the snapshot keep their current state. Because the roster is restored first,
        /// ExitContext compares the copy with itself, finds no change and sends no reschedule.
        /// </summary>
        Action IFooterData.BackAction()
        {
            return () =>
            {
                if (CurrentMission != null)
                {
                    // Assigns the cached list object itself, not a new copy.
                    CurrentMission.astronauts = missionAstronautsCached;
                }

                foreach (var crewMember in agency.astronauts)
                {
                    if (agencyAstronautsCachedState.TryGetValue(crewMember, out var state))
                    {
                        crewMember.state = state;
                    }
                }

                ExitContext();
            };
        }

        /// <summary>
        /// Offers a confirm button only when a mission is open; from the menu it returns the
        /// default value, so there is no continue action. Unlike back, it keeps the edits, so
        /// ExitContext may send a reschedule.
        /// </summary>
        IFooterActionData IFooterData.ContinueAction()
        {
            if (CurrentMission == null)
            {
                return default;
            }

            return new IFooterActionData
            {
                action = ExitContext,
                tag = "General_Confirm",
            };
        }
    }
}
