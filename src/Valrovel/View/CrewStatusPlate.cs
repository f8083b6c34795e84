/*
 * Fills a crew plate for one member: portrait, name, trait label, and either a deceased view or an
 * alive view showing a months value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CrewStatusPlate : MonoBehaviour
    {
        [SerializeField]
        private Image crewPortrait;

        [SerializeField]
        private TextSetter crewName;

        [SerializeField]
        private AutoLocalise crewTalent;

        [SerializeField]
        private GameObject astronautDeceasedObject;

        [SerializeField]
        private GameObject astronautAliveObject;

        [SerializeField]
        private LocalisationVariables localise;

        /// <summary>
        /// Disables the portrait until GetCrewMemberIcon delivers a sprite through its callback, so
        /// the previous sprite stays hidden meanwhile. For any state other than Dead, stateDuration
        /// is set as the "months" variable and the alive view is shown.
        /// </summary>
        public void Populate(CrewMember crewMember)
        {
            crewPortrait.enabled = false;
            ScriptableObjectSingleton<ViewData>.instance.GetCrewMemberIcon(crewMember, sprite =>
            {
                crewPortrait.sprite = sprite;
                crewPortrait.enabled = true;
            });

            crewName.text = crewMember.Name;
            crewTalent.tag = crewMember.Trait.LocalisationTag();

            if (crewMember.state == CrewMember.State.Dead)
            {
                astronautAliveObject.gameObject.SetActive(false);
                astronautDeceasedObject.gameObject.SetActive(true);
            }
            else
            {
                localise.Set("months", crewMember.stateDuration);
                astronautAliveObject.gameObject.SetActive(true);
                astronautDeceasedObject.gameObject.SetActive(false);
            }
        }
    }
}
