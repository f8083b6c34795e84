/*
 * Fills a crew member detail card from a CrewMember in four sections: a header with agency icon,
 * name and astronaut/trainee label; content with portrait, birth and retirement dates, ages and
 * monthly salary; the talent; and a footer whose text and background colour show a status.
 * Initialise must run first, because the content section reaches the simulation through the stored
 * controller to compute ages. Either Populate overload hides the card and returns false for a null
 * or invalid member. Otherwise it stores the member, fills each section from that field, shows the
 * card and returns true.
 */
using Valrovel.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CrewMemberInfoPanel : MonoBehaviour
    {
        /// <summary>
        /// Footer mode of the panel, separate from CrewMember.State; only Default falls through to
        /// the crew member's own state.
        /// </summary>
        public enum State
        {
            Default,
            Selected,
            Hiring
        }

        /// <summary>
        /// Shown for a missing birth or retirement date; the matching age shows "?" instead.
        /// </summary>
        private const string DefaultString = "Unknown";

        /// <summary>
        /// Header label tags, picked by the list source the member came from.
        /// </summary>
        private const string CrewMemberAstronautTag = "crew_member_type_astronaut";
        private const string CrewMemberTraineeTag = "crew_member_type_trainee";

        [Header("Header")]
        [SerializeField] private Image factionIcon;
        [SerializeField] private TextSetter crewMemberName;
        [SerializeField] private AutoLocalise astronautOrTrainee;

        [Header("Content")]
        [SerializeField] private Image crewPortrait;
        [SerializeField] private LocalisationVariables dateVariables;
        [SerializeField] private TextSetter salary;

        [Header("Talents")]
        [SerializeField] private AutoLocalise talentName;
        [SerializeField] private AutoLocalise talentDescription;
        [SerializeField] private LocalisationVariables talentVariables;
        [SerializeField] private AutoLocalise talentTier;

        [Header("Footer")]
        [SerializeField] private Image backgroundImage;
        [SerializeField] private AutoLocalise footerText;
        [SerializeField] private LocalisationVariables footerVariables;

        [Header("Colors")]
        [SerializeField] private Color colorAvailable;
        [SerializeField] private Color colorUnavailable;
        [SerializeField] private Color colorSelected;

        /// <summary>
        /// Set by Initialise and dereferenced in PopulateContentSection whenever a birth date
        /// exists, so populating before Initialise throws a null reference there.
        /// </summary>
        private AstroViewElement controller;
        /// <summary>
        /// Member currently shown; each section filler reads this field instead of taking a
        /// parameter.
        /// </summary>
        private CrewMember crewMember;

        public void Initialise(AstroViewElement viewController)
        {
            controller = viewController;
        }

        /// <summary>
        /// The list source picks both the header label and, through GetState, the footer; for
        /// example selected true with source Trainees still gives the Hiring footer.
        /// </summary>
        public bool Populate(CrewMember crew, bool selected, CrewPanelMemberList.Source source)
        {
            if (crew == null || !crew.isValid)
            {
                gameObject.SetActive(false);
                return false;
            }

            // Assigned before the section fillers because they all read the field.
            crewMember = crew;

            PopulateHeaderSection(source);
            PopulateContentSection();
            PopulateTalentSection();
            PopulateFooterSection(GetState(selected, source));

            // Shown only once every section is filled; a failed call hides the card instead of
            // leaving the previous member visible.
            gameObject.SetActive(true);

            return true;
        }

        /// <summary>
        /// Variant for a member who is away: the header always uses the astronaut label, and the
        /// footer skips GetState and shows the away status on the selected colour.
        /// </summary>
        public bool Populate(CrewMember crew, int duration)
        {
            if (crew == null || !crew.isValid)
            {
                gameObject.SetActive(false);
                return false;
            }

            crewMember = crew;
            PopulateHeaderSection(CrewPanelMemberList.Source.CrewMembers);
            PopulateContentSection();
            PopulateTalentSection();
            // The duration fills the "months" placeholder of the away text.
            footerVariables.Set("months", duration);
            footerText.tag = "crew_status_away";
            backgroundImage.color = colorSelected;
            gameObject.SetActive(true);
            return true;
        }

        /// <summary>
        /// Source is checked before selection: Trainees always gives Hiring, whatever the flag;
        /// otherwise the flag chooses Selected or Default.
        /// </summary>
        private State GetState(bool selected, CrewPanelMemberList.Source source)
        {
            if (source == CrewPanelMemberList.Source.Trainees)
            {
                return State.Hiring;
            }

            if (!selected)
            {
                return State.Default;
            }

            return State.Selected;
        }

        /// <summary>
        /// If the agency has no sprite, the icon keeps whatever sprite it already had. Only the
        /// CrewMembers source gets the astronaut label; every other source gets the trainee label.
        /// </summary>
        private void PopulateHeaderSection(CrewPanelMemberList.Source source)
        {
            if (crewMember.agency.TryGetSprite(out Sprite sprite))
            {
                factionIcon.sprite = sprite;
            }

            crewMemberName.text = crewMember.Name;
            astronautOrTrainee.tag = source switch
            {
                CrewPanelMemberList.Source.CrewMembers => CrewMemberAstronautTag,
                _ => CrewMemberTraineeTag
            };
        }

        private void PopulateContentSection()
        {
            // Hidden first and re-enabled by the callback only for a non-null sprite, so a missing
            // icon leaves the portrait hidden.
            crewPortrait.enabled = false;

            ViewData.instance.GetCrewMemberIcon(crewMember, sprite =>
            {
                crewPortrait.sprite = sprite;
                crewPortrait.enabled = sprite != null;
            });

            string birthDateString;
            string ageString;
            // The current age is computed only when a birth date exists.
            if (crewMember.birthDate != null)
            {
                birthDateString = Data.instance.FormatDate(crewMember.birthDate);
                ageString = controller.client.simulation.GetCrewMemberAgeYears(crewMember).ToString();
            }
            else
            {
                birthDateString = DefaultString;
                ageString = "?";
            }

            string retirementDateString;
            string retirementAgeString;
            // Needs both dates; a retirement date without a birth date still shows "Unknown" and
            // "?".
            if (crewMember.retirementDate != null && crewMember.birthDate != null)
            {
                retirementDateString = Data.instance.FormatDate(crewMember.retirementDate);
                retirementAgeString = controller.client.simulation.GetCrewMemberRetirementAgeYears(crewMember).ToString();
            }
            else
            {
                retirementDateString = DefaultString;
                retirementAgeString = "?";
            }

            // Fills the four named placeholders of the localised date text in one call.
            dateVariables.Set("birthDate", birthDateString,
                              "currentAge", ageString,
                              "retirementYear", retirementDateString,
                              "retirementAge", retirementAgeString);

            // Monthly salary is formatted with different flags from the hire cost in the footer.
            salary.text = Data.instance.FormatCost(crewMember.monthlySalary, false, true);
        }

        private void PopulateTalentSection()
        {
            talentName.tag = crewMember.Trait.LocalisationTag();
            talentDescription.tag = crewMember.Trait.LocalisationTagDescription();
            talentVariables.Set("value", crewMember.Trait.Value);
            // The tier tag is built from the trait level; for example level 2 gives
            // "Crew_Trait_Tier_2".
            talentTier.tag = $"Crew_Trait_Tier_{crewMember.Trait.Level}";
        }

        /// <summary>
        /// Replaces only the name text; the next Populate sets it back to crewMember.Name.
        /// </summary>
        public void SetCrewName(string crewName)
        {
            crewMemberName.text = crewName;
        }

        /// <summary>
        /// Selected and Hiring ignore the crew state. Default maps each CrewMember.State to a
        /// status tag and colour, and only Available gets colorAvailable. Rehab, Station, MarsStay
        /// and MarsReturn also fill "months" from stateDuration. A state not listed leaves the
        /// footer text and colour unchanged.
        /// </summary>
        private void PopulateFooterSection(State state)
        {
            switch (state)
            {
                case State.Selected:
                    footerText.tag = "crew_status_selected";
                    backgroundImage.color = colorSelected;
                    break;
                case State.Hiring:
                    // The hire cost fills the "value" placeholder of the hiring text.
                    footerVariables.Set("value", Data.instance.FormatCost(crewMember.hireCost, false, false));
                    footerText.tag = "crew_status_hiring";
                    backgroundImage.color = colorAvailable;
                    break;
                default:
                    switch (crewMember.state)
                    {
                        case CrewMember.State.Available:
                            footerText.tag = "crew_status_available";
                            backgroundImage.color = colorAvailable;
                            break;
                        case CrewMember.State.Training:
                            footerText.tag = "crew_status_training_long";
                            backgroundImage.color = colorUnavailable;
                            break;
                        case CrewMember.State.Assigned:
                            footerText.tag = "crew_status_assigned_long";
                            backgroundImage.color = colorUnavailable;
                            break;
                        case CrewMember.State.Mission:
                            footerText.tag = "crew_status_mission_long";
                            backgroundImage.color = colorUnavailable;
                            break;
                        case CrewMember.State.Rehab:
                            footerVariables.Set("months", crewMember.stateDuration);
                            footerText.tag = "crew_status_rehab_long";
                            backgroundImage.color = colorUnavailable;
                            break;
                        case CrewMember.State.Station:
                            footerVariables.Set("months", crewMember.stateDuration);
                            footerText.tag = "crew_status_station_long";
                            backgroundImage.color = colorUnavailable;
                            break;
                        case CrewMember.State.Dead:
                            footerText.tag = "crew_status_kia_long";
                            backgroundImage.color = colorUnavailable;
                            break;
                        case CrewMember.State.MarsStay:
                            footerVariables.Set("months", crewMember.stateDuration);
                            footerText.tag = "crew_status_marsstay_long";
                            backgroundImage.color = colorUnavailable;
                            break;
                        case CrewMember.State.MarsReturn:
                            footerVariables.Set("months", crewMember.stateDuration);
                            footerText.tag = "crew_status_marsreturn_long";
                            backgroundImage.color = colorUnavailable;
                            break;
                    }
                    break;
            }
        }
    }
}
