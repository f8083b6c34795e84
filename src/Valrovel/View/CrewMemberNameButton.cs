/*
 * A list entry button for one crew member that shows the short name, portrait, talent, an
 * availability tag, a status colour on header and footer, and a "new" marker for members with no
 * "CrewMember" entry in GameStats. Populate takes either a CrewStatusScreen, which clears the list
 * controller and so turns off selection, or a CrewPanelMemberList, which receives selection, quick
 * actions, unseen refreshes and scroll requests. One static field tracks the selected button
 * across all instances. Selecting by selection event, click or controller hover sets that field,
 * marks the member as seen, and after a delay forces UI selection if needed and scrolls the list
 * to the selected button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Valrovel.Model;
using Valrovel.Model.AstronautTraits;

namespace Valrovel.View
{
    public class CrewMemberNameButton : MonoBehaviour, IPointerClickHandler, ISelectHandler
    {
        /// <summary>
        /// Set by Populate; while null, SelectButton does nothing.
        /// </summary>
        public CrewMember Crew { get; private set; }
        /// <summary>
        /// Write-only; writes straight into the name text.
        /// </summary>
        public string CrewName { set => crewName.text = value; }

        /// <summary>
        /// Shared by every instance, so one button at a time counts as selected; SelectButton
        /// compares it with this to skip repeat selection.
        /// </summary>
        private static CrewMemberNameButton currentlySelectedButton;

        [Header("Backgrounds")]
        [SerializeField] private Image header;
        [SerializeField] private Image footer;

        [Header("Status Colors")]
        [SerializeField] private Color colorAvailable;
        [SerializeField] private Color colorUnavailable;
        [SerializeField] private Color colorSelected;

        [Header("Text Fields")]
        [SerializeField] private TextSetter crewName;
        [SerializeField] private AutoLocalise crewTalent;
        [SerializeField] private AutoLocalise crewAvailability;

        [Header("Details")]
        [SerializeField] private GameObject newIcon;
        [SerializeField] private Image portrait;

        [Header("Interaction")]
        [SerializeField] private Button button;

        private CrewPanelMemberList listController;

        public static void ResetSelected()
        {
            currentlySelectedButton = null;
        }

        /// <summary>
        /// Does nothing when no button is selected.
        /// </summary>
        public static void MarkSelectedAsSeen()
        {
            if (currentlySelectedButton != null)
            {
                currentlySelectedButton.MarkAsSeen();
            }
        }

        /// <summary>
        /// Needs a UIOnClicks component on the same object, or the listener setup throws.
        /// </summary>
        private void Awake()
        {
            var uiOnClicks = GetComponent<UIOnClicks>();
            uiOnClicks.onHover.AddListener(CrewHover);
            uiOnClicks.onUnhover.AddListener(CrewUnhover);
        }

        /// <summary>
        /// Buttons populated from CrewStatusScreen have no list controller, so the guard stops them
        /// here.
        /// </summary>
        public void SelectButton()
        {
            // prevent re-entrancy
            if (currentlySelectedButton == this || listController == null || Crew == null)
            {
                return;
            }

            // Set before calling out, so a nested selection of this button returns early through
            // the guard above.
            currentlySelectedButton = this;
            if (listController != null)
            {
                listController.SelectCrewMemberForPanel(Crew);
                currentlySelectedButton.MarkAsSeen();
            }

            // Read now, before the delay. The later Select raises OnSelect, which calls back here
            // and returns at the guard because this is already current.
            bool forceSelection = !button.IsSelected();
            CoroutineSingleton.instance.Delay(2, () =>
            {
                // unity's Button.Select() actually takes a frame to take effect
                if (forceSelection)
                {
                    button.Select();
                    button.OnSelect(null);
                }

                // Reads the static field when the delayed action runs, so it scrolls to whichever
                // button is current then.
                listController.ScrollToItem(currentlySelectedButton);
            });
        }

        /// <summary>
        /// Records the same stats key that Populate checks with HasEntry, so the "new" marker stays
        /// off the next time the list is built. Needs listController, which SelectButton ensures
        /// before making a button current.
        /// </summary>
        private void MarkAsSeen()
        {
            var str = Crew.GetStatsId();
            GameStats.Set("CrewMember", str);

            listController.RefreshUnseen(Crew);
            newIcon.SetActive(false);
        }

        private void SetPortrait(CrewMember crew)
        {
            portrait.enabled = false;

            ViewData.instance.GetCrewMemberIcon(crew, sprite =>
            {
                portrait.sprite = sprite;
                portrait.enabled = sprite != null;
            });
        }

        /// <summary>
        /// Clears listController, so selection, click quick actions and unhover do nothing for this
        /// button. Dead gets the unavailable colour and kia tag. Any other state gets the available
        /// colour and a tag built from the enum name, for example Rehab gives "crew_status_Rehab",
        /// with stateDuration as months. Always returns true.
        /// </summary>
        public bool Populate(CrewStatusScreen statusController, CrewMember crew)
        {
            listController = null;
            Crew = crew;
            CrewName = crew.ShortName;

            SetPortrait(crew);

            SetCrewTalent(crew.Trait);

            if (crew.state == CrewMember.State.Dead)
            {
                SetCrewStateColor(colorUnavailable);
                crewAvailability.tag = "crew_status_kia";
            }
            else
            {
                SetCrewStateColor(colorAvailable);
                crewAvailability.tag = $"crew_status_{crew.state}";
                crewAvailability.variables.Set("months", crew.stateDuration);
            }

            // Clears any selected look the button already had.
            button.OnDeselect(null);

            return true;
        }

        /// <summary>
        /// Returns whether the member was already seen, and shows the "new" marker when not.
        /// </summary>
        public bool Populate(CrewPanelMemberList listController, CrewMember crew)
        {
            this.listController = listController;
            Crew = crew;
            CrewName = crew.ShortName;

            SetPortrait(crew);

            // For Dead or an unlisted state this hides the button and logs an error, but the rest
            // of Populate still runs.
            SetColorFromState(crew.state);

            SetCrewTalent(crew.Trait);

            var str = crew.GetStatsId();
            bool exists = GameStats.HasEntry("CrewMember", str);
            newIcon.SetActive(!exists);

            // Membership in the current mission overrides the state colour and tag set above.
            if (this.listController.Screen.CurrentMission != null &&
                this.listController.Screen.IsCrewAssignedForMission(crew))
            {
                SetCrewStateColor(colorSelected);
                crewAvailability.tag = "Crew_Status_Selected";
            }

            button.OnDeselect(null);

            return exists;
        }

        public void OnSelect(BaseEventData eventData)
        {
            SelectButton();
        }

        /// <summary>
        /// A left click acts only when the last input came from a controller or when it is the
        /// second click of a double-click. In either case it asks the list for the quick action
        /// first and then selects.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // if this is for mouse input only to activate 1 button
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            if (ActiveInputDeviceTracker.LastSourceWasController && listController != null)
            {
                listController.SelectCrewMemberQuickAction(Crew);
                SelectButton();
            }

            // handle double-clicks
            if (eventData.clickCount == 2 && listController != null)
            {
                listController.SelectCrewMemberQuickAction(Crew);
                SelectButton();
            }
        }

        private void SetCrewStateColor(Color c)
        {
            // Header and footer always share one colour.
            header.color = footer.color = c;
        }

        /// <summary>
        /// Available gets the available colour; the seven away states share the unavailable colour
        /// and tag.
        /// </summary>
        private void SetColorFromState(CrewMember.State state)
        {
            switch (state)
            {
                case CrewMember.State.Available:
                    SetCrewStateColor(colorAvailable);
                    crewAvailability.tag = "Crew_Status_Available";
                    break;
                case CrewMember.State.Mission:
                case CrewMember.State.Rehab:
                case CrewMember.State.Station:
                case CrewMember.State.Training:
                case CrewMember.State.Assigned:
                case CrewMember.State.MarsStay:
                case CrewMember.State.MarsReturn:
                    SetCrewStateColor(colorUnavailable);
                    crewAvailability.tag = "Crew_Status_Unavailable";
                    break;
                default:
                    gameObject.SetActive(false);
                    Debug.LogError("Invalid state passed: " + state);
                    break;
            }
        }

        /// <summary>
        /// Trait_None hides the talent label; otherwise it is shown again, since an earlier call
        /// may have hidden it.
        /// </summary>
        private void SetCrewTalent(AstronautTrait talent)
        {
            if (talent.Id == AstronautTrait.TraitId.Trait_None)
            {
                crewTalent.gameObject.SetActive(false);
                return;
            }

            crewTalent.gameObject.SetActive(true);
            crewTalent.tag = talent.LocalisationTag();
        }

        private void CrewHover()
        {
            // Hover selects only under controller input, so mouse hover does not move the
            // selection.
            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                SelectButton();
            }
        }

        /// <summary>
        /// Under controller input, leaving the button clears the detail panel with null, clears the
        /// event system selection and the button's look, and resets the static field, so the next
        /// hover selects again.
        /// </summary>
        private void CrewUnhover()
        {
            if (ActiveInputDeviceTracker.LastSourceWasController && listController)
            {
                listController.SelectCrewMemberForPanel(null);

                // clear the selected
                EventSystem.current.SetSelectedGameObject(null);
                button.OnDeselect(null);
                ResetSelected();
            }
        }
    }
}
