/*
 * Shows one diplomacy row: the agency on the other side of a diplomacy setup, and a status text
 * and icon derived from the setup's rating. After Set has run, the entry listens to the static
 * trait-update event of CustomiseAgencyTraits. While the edited trait list contains
 * DiplomaticStartingValues, the row shows Neutral; otherwise it shows the status stored from the
 * rating. Set must run before any refresh can use the stored status, and OnDestroy removes the
 * subscription.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel
{
    namespace View
    {
        public class CustomiseAgencyDiplomacyEntry : MonoBehaviour
        {
            [SerializeField] private Image agencyIcon = null;
            [SerializeField] private AutoLocalise statusText = null;
            [SerializeField] private Image statusIcon = null;

            /// <summary>
            /// Keeps the rating-derived status so RefreshStatus can switch back to it after a trait
            /// change forced Neutral.
            /// </summary>
            private Data.Diplomacy.Status status = Data.Diplomacy.Status.Neutral;

            public void Set(Agency.Type agencyType, Data.Scenario.DiplomacySetup diplomacySetup)
            {
                // Picks the agency opposite agencyType. For example, if agency1 equals agencyType
                // the row shows agency2; in every other case it shows agency1, even when neither
                // side matches.
                Agency.Type diplomacyType = (diplomacySetup.agency1 == agencyType) ? diplomacySetup.agency2 : diplomacySetup.agency1;

                if(ViewData.TryGetAgencyTypeSprite(diplomacyType, false, out Sprite diplomacyIcon, false, true))
                {
                    agencyIcon.sprite = diplomacyIcon;
                }

                if(diplomacyType == Agency.Type.Russia)
                {
                    // For some reason we don't write soviet union to the scenario (we write russia) so just special case it
                    agencyIcon.sprite = ViewData.GetSovietUnionAndRussiaSprite(false, true);
                }

                // Status is worked out once, from the rating, and kept; the text tag and icon are
                // then built from it, e.g. "Diplomacy_Agency_Status_Neutral".
                status = Data.Diplomacy.GetStatus(diplomacySetup.rating);
                statusText.tag = $"Diplomacy_Agency_Status_{status}";
                statusIcon.sprite = ViewData.GetDiplomacyStatusSprite(status, true);

                // Removing the handler before adding it keeps a single subscription when Set is
                // called more than once on the same entry.
                CustomiseAgencyTraits.onTraitsUpdate -= RefreshStatus;
                CustomiseAgencyTraits.onTraitsUpdate += RefreshStatus;
            }

            private void OnDestroy()
            {
                // The event is static, so without this removal it would keep a reference to the
                // destroyed entry and go on invoking RefreshStatus on it.
                CustomiseAgencyTraits.onTraitsUpdate -= RefreshStatus;
            }

            private void RefreshStatus(Data.AgencyTrait[] agencyTraits)
            {
                // Any trait of kind DiplomaticStartingValues overrides the rating and shows
                // Neutral; removing that trait restores the stored status.
                if(agencyTraits.Any(x => x.trait == Data.AgencyTrait.EAgencyTrait.DiplomaticStartingValues))
                {
                    statusText.tag = $"Diplomacy_Agency_Status_{Data.Diplomacy.Status.Neutral}";
                    statusIcon.sprite = ViewData.GetDiplomacyStatusSprite(Data.Diplomacy.Status.Neutral, true);
                }
                else
                {
                    // Default back to whatever original status was
                    statusText.tag = $"Diplomacy_Agency_Status_{status}";
                    statusIcon.sprite = ViewData.GetDiplomacyStatusSprite(status, true);
                }
            }
        }
    }
}
