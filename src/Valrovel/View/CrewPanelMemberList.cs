/*
 * Lists either the agency's hired astronauts or its recruit pool in a pooled, scrollable column of
 * name buttons, switched by two tabs. Turning a tab on calls RefreshCrewInList, which filters
 * employable crew, sorts by state then name, refills the pooler, updates both tab counts and the
 * new-crew badge, then selects the first button or clears the info panel. Initialise must run
 * first, because it creates the pooler and attaches the tab listeners that every other path
 * depends on. SelectedCrewMember is cleared on every refresh and set again by the buttons through
 * SelectCrewMemberForPanel or SelectCrewMemberQuickAction.
 */
using System.Collections.Generic;
using System.Linq;
using Valrovel.Tutorial.Popups;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CrewPanelMemberList : MonoBehaviour
    {
        public enum Source { CrewMembers, Trainees }
        public CrewScreen Screen { get; private set; }
        public Source DataSource { get; private set; }
        public CrewMember SelectedCrewMember { get; private set; }
        public bool IsManagingCrew => DataSource == Source.CrewMembers;
        public bool IsRecruiting => DataSource == Source.Trainees;

        /// <summary>
        /// These tags are assigned to noContentMessage.tag; CannotHireTag replaces whichever of the
        /// other two was set when Screen.CanHireCrew is false.
        /// </summary>
        private const string CannotHireTag = "Crew_Member_Empty_Hire_Astronaut_No_Training_Center";
        private const string NoCrewHiredTag = "Crew_Member_Empty_Manage_Astronaut";
        private const string NoTraineesTag = "Crew_Member_Empty_Hire_Astronaut";

        ///////////////////
        // ref to scene

        [Header("Tabs")]
        [SerializeField] private Toggle manageCrewTab = default;
        [SerializeField] private Toggle hireCrewTab = default;
        /// <summary>
        /// Both counts are written through Set("value", n) and are forced to 0 while crew cannot be
        /// hired.
        /// </summary>
        [SerializeField] private LocalisationVariables manageCrewCount = default;
        [SerializeField] private LocalisationVariables hireCrewCount = default;
        /// <summary>
        /// Background and icon are always toggled together, on while unseenCrew is non-empty.
        /// </summary>
        [SerializeField] private GameObject newCrewBackground;
        [SerializeField] private GameObject newCrewIcon;

        [Header("List")]
        [SerializeField] private Transform contentParent = default;
        [SerializeField] private ScrollRect scrollRect = default;
        [SerializeField] private CrewMemberNameButton crewMemberNameTemplate = default;

        [Header("No Content")]
        [SerializeField] private GameObject noContentObject = default;
        [SerializeField] private AutoLocalise noContentMessage = default;

        ///////////////////
        // data

        private ReusableSimplePooler<CrewMemberNameButton> crewMemberContentPooler = null;

        public void Initialise(CrewScreen screenController)
        {
            Screen = screenController;

            // create pooler
            crewMemberContentPooler = new ReusableSimplePooler<CrewMemberNameButton>(
                crewMemberNameTemplate, contentParent, 0, null);

            // tabs
            manageCrewTab.isOn = false;
            hireCrewTab.isOn = false;
            manageCrewTab.onValueChanged.AddListener(isOn =>
            {
                // A tab turning off does nothing; only the tab turning on rebuilds the list.
                if (!isOn) return;
                // Only the manage tab calls MarkSelectedAsSeen before its rebuild.
                CrewMemberNameButton.MarkSelectedAsSeen();
                RefreshCrewInList(Source.CrewMembers);
            });
            hireCrewTab.onValueChanged.AddListener(isOn =>
            {
                if (!isOn) return;
                RefreshCrewInList(Source.Trainees);
            });

            // template
            crewMemberNameTemplate.gameObject.SetActive(false);
        }

        public void SelectCrewButton(CrewMember crew)
        {
            // Matches by Equals on each active button's Crew; crew not in the current list are
            // ignored.
            var button = crewMemberContentPooler.Active.FirstOrDefault(c => c.Crew.Equals(crew));
            if (button != null)
                button.SelectButton();
        }

        public void SelectCrewMemberForPanel(CrewMember crew)
        {
            SelectedCrewMember = crew;
            Screen.PopulateCrewInfo(SelectedCrewMember, DataSource);
        }

        /// <summary>
        /// Acts on the current tab: managing assigns or unassigns, recruiting hires, each only when
        /// the Screen's check allows it. SelectedCrewMember is updated even if nothing happens.
        /// </summary>
        public void SelectCrewMemberQuickAction(CrewMember crew)
        {
            SelectedCrewMember = crew;
            if (DataSource == Source.CrewMembers)
            {
                if (Screen.CanAssignOrUnassignCrewMember())
                    Screen.AssignOrUnassignCrewMember();
            }
            else
            {
                if (Screen.CanHireCrewMember())
                    Screen.HireCrewMember();
            }
        }

        public void RefreshContentWithPriority()
        {
            // count is 0 when any hired astronaut is employable, 1 otherwise, so the manage tab is
            // preferred and the hire tab is the fallback when no usable crew exists.
            var count = Screen.agency.astronauts.Any(a => a.isEmployable) ? 0 : 1;

            SelectedCrewMember = null;
            CrewMemberNameButton.ResetSelected();

            switch (count)
            {
                case 0:
                    // Turning an already-on tab on raises no onValueChanged, so the refresh is
                    // made explicitly here; turning the other tab off hits its listener's early
                    // return.
                    if (manageCrewTab.isOn)
                        RefreshCrewInList(Source.CrewMembers);
                    manageCrewTab.SelectAndSetOn();
                    hireCrewTab.isOn = false;
                    break;
                default:
                    if (hireCrewTab.isOn)
                        RefreshCrewInList(Source.Trainees);
                    hireCrewTab.SelectAndSetOn();
                    manageCrewTab.isOn = false;
                    break;
            }
        }

        /// <summary>
        /// Same tab switch as RefreshContentWithPriority but with the tab chosen by the caller; any
        /// other value only clears the selection.
        /// </summary>
        public void RefreshContentWithSource(Source source)
        {
            SelectedCrewMember = null;
            CrewMemberNameButton.ResetSelected();

            switch (source)
            {
                case Source.CrewMembers:
                    if (manageCrewTab.isOn)
                        RefreshCrewInList(Source.CrewMembers);
                    manageCrewTab.SelectAndSetOn();
                    hireCrewTab.isOn = false;
                    break;
                case Source.Trainees:
                    if (hireCrewTab.isOn)
                        RefreshCrewInList(Source.Trainees);
                    hireCrewTab.SelectAndSetOn();
                    manageCrewTab.isOn = false;
                    break;
            }
        }

        public void UpdatePoolerEntry(CrewMember crew)
        {
            // Refreshes the shown name after a rename; no-op if the crew member is not listed.
            var button = crewMemberContentPooler.Active.FirstOrDefault(c => c.Crew.Equals(crew));
            if (button != null)
                button.CrewName = crew.ShortName;
        }

        private void RefreshCrewInList(Source source)
        {
            DataSource = source;
            SelectedCrewMember = null;
            CrewMemberNameButton.ResetSelected();

            unseenCrew.Clear();

            // When hiring is impossible both counts read 0, the Screen's buttons are disabled, the
            // list is blocked with CannotHireTag, and the badge hides because unseenCrew was just
            // cleared.
            if (!Screen.CanHireCrew)
            {
                manageCrewCount.Set("value", 0);
                hireCrewCount.Set("value", 0);

                Screen.ConfigureButtons(DataSource, false);
                BlockScreen(source);
                RefreshUnseen();
                Screen.RefreshTutorialPopups();
                return;
            }

            var agency = Screen.agency;
            
            manageCrewCount.Set("value", agency.astronauts.Count(a => a.isEmployable));
            hireCrewCount.Set("value", agency.astronautRecruitPool.Count(a => a.isEmployable));

            CrewMember[] content;
            CrewMember[] otherCrew;

            // content fills this tab; otherCrew is the other source, used only to find unseen crew
            // so the badge can point at the other tab.
            switch (source)
            {
                case Source.CrewMembers:
                    noContentMessage.tag = NoCrewHiredTag;
                    content = agency.astronauts.Where(a => a.isEmployable).OrderBy(a => a.state).ThenBy(a => a.Name).ToArray();
                    otherCrew = agency.astronautRecruitPool.Where(a => a.isEmployable).ToArray();
                    break;
                case Source.Trainees:
                    noContentMessage.tag = NoTraineesTag;
                    content = agency.astronautRecruitPool.Where(a => a.isEmployable).OrderBy(a => a.state).ThenBy(a => a.Name).ToArray();
                    otherCrew = agency.astronauts.Where(a => a.isEmployable).ToArray();
                    break;
                default:
                    Debug.LogError("Unsupported type given to list: " + source);
                    return;
            }

            if (content.Length > 0)
            {
                RefreshContentList(content, otherCrew);

                contentParent.gameObject.SetActive(true);
                noContentObject.SetActive(false);

                Screen.RefreshTutorialPopups();

                // The first button, which is the first entry after sorting, is auto-selected when
                // a tutorial popup blocks or the last input was not a controller; otherwise the
                // info panel is cleared with null.
                if (crewMemberContentPooler.Count > 0 &&
                    (TutorialPopupManager.IsBlocking() || !ActiveInputDeviceTracker.LastSourceWasController))
                    crewMemberContentPooler[0].SelectButton();
                else
                    SelectCrewMemberForPanel(null);
            }
            else
            {
                // With nothing to list, unseen crew on the other tab are still gathered so the
                // badge can show.
                foreach (var crew in otherCrew)
                {
                    var id = crew.GetStatsId();
                    if (!GameStats.HasEntry("CrewMember", id))
                        unseenCrew.Add(crew);
                }

                Screen.ConfigureButtons(DataSource, false);
                BlockScreen(source);
            }
            RefreshUnseen();
            Screen.RefreshTutorialPopups();
        }

        /// <summary>
        /// Holds crew from the other source with no "CrewMember" GameStats entry, plus listed crew
        /// whose Populate returned false; cleared at every refresh.
        /// </summary>
        private readonly HashSet<CrewMember> unseenCrew = new HashSet<CrewMember>();

        /// <summary>
        /// Optionally drops one crew member from the unseen set, then recomputes the badge from
        /// what remains.
        /// </summary>
        public void RefreshUnseen(CrewMember crewToRemove = null)
        {
            if (crewToRemove != null && unseenCrew.Contains(crewToRemove))
                unseenCrew.Remove(crewToRemove);
            var hasNew = unseenCrew.Count > 0;
            newCrewBackground.SetActive(hasNew);
            newCrewIcon.SetActive(hasNew);
        }

        /// <summary>
        /// Frees every pooled button, clears the info panel and swaps the list for the no-content
        /// object.
        /// </summary>
        private void BlockScreen(Source source)
        {
            crewMemberContentPooler.FreeAll();
            Screen.PopulateCrewInfo(null, source);

            if (!Screen.CanHireCrew)
                noContentMessage.tag = CannotHireTag;

            contentParent.gameObject.SetActive(false);
            noContentObject.SetActive(true);
        }

        /// <summary>
        /// With only two tabs, Next goes to hire and Previous to manage; the tab's listener does
        /// the refresh.
        /// </summary>
        public void NextTab()
        {
            if (!hireCrewTab.isOn)
                hireCrewTab.SelectAndSetOn();
        }

        public void PreviousTab()
        {
            if (!manageCrewTab.isOn)
                manageCrewTab.SelectAndSetOn();
        }

        public void ScrollToItem(CrewMemberNameButton button)
        {
            // Scrolling is skipped for controller input, a null button or one without a
            // RectTransform.
            if (ActiveInputDeviceTracker.LastSourceWasController) return;
            if (button == null) return;

            var buttonRT = button.GetComponent<RectTransform>();

            if (buttonRT == null) return;

            var buttonCorners = new Vector3[4];
            var scrollCorners = new Vector3[4];

            // The button must sit at least a quarter of its own height inside the viewport edges;
            // a 40-unit button gives a 10-unit margin.
            var buffer = buttonRT.sizeDelta.y / 4;

            buttonRT.GetWorldCorners(buttonCorners);
            // GetWorldCorners fills index 0 with the lower-left and index 2 with the upper-right
            // corner, so these hold the button's lower and upper edges in scrollRect's local
            // space.
            var buttonTop = scrollRect.transform.InverseTransformPoint(buttonCorners[0]);
            var buttonBottom = scrollRect.transform.InverseTransformPoint(buttonCorners[2]);

            // Find the bounds of the scrollrect
            var scrollRectRT = scrollRect.viewport;
            scrollRectRT.GetWorldCorners(scrollCorners);
            var scrollTop = scrollRect.transform.InverseTransformPoint(scrollCorners[0]);
            var scrollBottom = scrollRect.transform.InverseTransformPoint(scrollCorners[2]);

            // has to be set so that the movement is 'relative'
            var scrollPos = 0f;

            // A negative scrollPos measures how far the lower edge is past the margin, a positive
            // one the upper edge; when both apply, the upper edge wins. Example: viewport lower
            // edge -200, margin 10, button lower edge -230 gives -230 - (-190) = -40.
            if (buttonTop.y < scrollTop.y + buffer)
                scrollPos = buttonTop.y - (scrollTop.y + buffer);
            if (buttonBottom.y > scrollBottom.y - buffer)
                scrollPos = buttonBottom.y - (scrollBottom.y - buffer);

            var relativeMovement = new Vector2(1,0);
            // Units are turned into a normalized step over the scrollable range; content 1000 tall
            // in a 400 viewport turns -40 into -40/600, about -0.067. Content no taller than the
            // viewport has no range, so y stays 0 and no division happens.
            if( scrollRect.content.rect.size.y > scrollRectRT.rect.size.y )
                relativeMovement.y = scrollPos / (scrollRect.content.rect.size.y - scrollRectRT.rect.size.y );
            else
                relativeMovement.y = 0f;

            var normalizedPos = scrollRect.normalizedPosition + relativeMovement;

            // no need to clamp if movement is unrestricted
            if (scrollRect.movementType != ScrollRect.MovementType.Unrestricted)
                normalizedPos.y = Mathf.Clamp01(normalizedPos.y);

            scrollRect.normalizedPosition = normalizedPos;
        }

        private void RefreshContentList(IEnumerable<CrewMember> content, IEnumerable<CrewMember> otherCrew)
        {
            unseenCrew.Clear();
            // SetDirty and Clean bracket exactly one Reuse per listed crew member.
            crewMemberContentPooler.SetDirty();

            // Buttons are created in the given order, so the first pooled entry is the first in
            // the state and name sorting.
            foreach (var crew in content)
            {
                var uiListItem = crewMemberContentPooler.Reuse();
                SetupContentListItem(crew, uiListItem);
            }

            crewMemberContentPooler.Clean();

            foreach (var crew in otherCrew)
            {
                var id = crew.GetStatsId();
                if (!GameStats.HasEntry("CrewMember", id))
                    unseenCrew.Add(crew);
            }
        }

        private void SetupContentListItem(CrewMember crew, CrewMemberNameButton uiElement)
        {
            // A false result from Populate marks the crew member as unseen for the badge.
            if (!uiElement.Populate(this, crew))
                unseenCrew.Add(crew);

            uiElement.gameObject.SetActive(true);
        }

        /// <summary>
        /// Moves the viewport's bottom edge through offsetMin.y, which shrinks or grows the visible
        /// area; the default 0 puts it back on its anchors.
        /// </summary>
        public void SetTraitOffsetActive(float offsetY = 0)
        {
            // adjust min
            var tr = (RectTransform)scrollRect.viewport.transform;
            var oldOffset = tr.offsetMin;
            oldOffset.y = offsetY;
            tr.offsetMin = oldOffset;
        }
    }
}
