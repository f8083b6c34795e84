/*
 * Builds the diplomacy overview panel in three columns: a status graph with a status description
 * placed beneath it, the agency's traits and diplomatic effects, and one contractor entry per
 * other agency. AstroInitialise must run before Setup, since it creates the three poolers that
 * Setup clears and fills. Setup passes the agency list to the graph first, then reads the graph's
 * new size to place the description. It also stores the diplomacy lookup that MapDiplomaticEffect
 * reads for each effect. Status stepping goes through the graph, whose column toggles call back
 * into SetGraphStatus to change the description.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Valrovel.View;
using static Valrovel.Data.Rules.DiplomaticEffects;

namespace Valrovel.View
{
    public class DiplomacyOverview : ScreenElement<DiplomacyScreen>
    {
        // Fields -------------------------------------------------------------------------------- //
        [Header("Column 1")]
        [SerializeField] private DiplomacyOverviewGraph diplomacyOverviewGraph;
        [SerializeField] private AutoLocalise diplomacyStatusDesciption;

        [Header("Column 2")]
        [SerializeField] private AutoLocalise traitTextTemplate;
        [SerializeField] private AutoLocalise diplomaticEffectTextTemplate;

        [Header("Column 3")]
        [SerializeField] private DiplomacyAgencyContractor agencyContractorTemplate;
        [SerializeField] private Color positiveColor;
        [SerializeField] private Color negativeColor;

        private MonoBehaviourPooler<Data.AgencyTrait, AutoLocalise> agencyTraitPooler;
        private MonoBehaviourPooler<AppliedEffect, AutoLocalise> diplomaticEffectPooler;
        private MonoBehaviourPooler<Agency, DiplomacyAgencyContractor> agencyContractorPooler;

        /// <summary>
        /// Maps each effect type to the diplomacy relations that produce it. Setup fills it through
        /// an out parameter, and MapDiplomaticEffect reads it to name the counterpart agencies.
        /// </summary>
        private Dictionary<EffectType, List<Data.Diplomacy>> diplomacyLookup;

        // Overriden : ScreenElement ------------------------------------------------------------- //
        #region ScreenElement
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            diplomacyOverviewGraph.AstroInitialise(astroController, Screen);

            InitialisePooler(ref agencyTraitPooler, traitTextTemplate);
            InitialisePooler(ref diplomaticEffectPooler, diplomaticEffectTextTemplate);
            InitialisePooler(ref agencyContractorPooler, agencyContractorTemplate);
        }
        #endregion
        // Methods ------------------------------------------------------------------------------- //
        #region DiplomacyOverview
        public void Setup(List<Agency> otherAgencies)
        {
            diplomacyOverviewGraph.Setup(otherAgencies);

            var statusDesciptionRectTransform = diplomacyStatusDesciption.transform as RectTransform;
            var diplomacyOverviewGraphRectTransform = diplomacyOverviewGraph.transform as RectTransform;
            var anchor = statusDesciptionRectTransform.offsetMax;
            // Moves the description's top edge to 40 units below the graph's bottom, so this must
            // run after the graph's Setup has set the graph's height. Example: a graph anchored at
            // y -20 with height 300 gives an offsetMax.y of -(20 + 300 + 40) = -360.
            anchor.y = -(Mathf.Abs(diplomacyOverviewGraphRectTransform.anchoredPosition.y) + diplomacyOverviewGraphRectTransform.sizeDelta.y + 40);
            statusDesciptionRectTransform.offsetMax = anchor;

            agencyTraitPooler.Clear();
            // Traits are shown only when the agency reports some; otherwise the pooler stays empty
            // after Clear.
            if (agency.TryGetTraits(out List<Data.AgencyTrait> traits)) {
                agencyTraitPooler.SetActive(traits, false);
                agencyTraitPooler.MapActive(MapAgencyTrait);
            }

            diplomaticEffectPooler.Clear();
            // This call also refreshes diplomacyLookup, which MapDiplomaticEffect depends on, so
            // it has to come before the mapping below.
            var agencyDiplomaticEffects = Screen.Simulation.GetAgencyDiplomaticEffects(Screen.agency, out diplomacyLookup).ToList();

            // Joint mission budget effects are left out of the displayed list.
            agencyDiplomaticEffects.RemoveAll(x => x.effect == EffectType.JointMissionBudget);

            if (agencyDiplomaticEffects.Count > 0) {
                diplomaticEffectPooler.SetActive(agencyDiplomaticEffects, false);
                diplomaticEffectPooler.MapActive(MapDiplomaticEffect);
            }

            agencyContractorPooler.Clear();
            agencyContractorPooler.SetActive(otherAgencies, false);
            agencyContractorPooler.MapActive(MapAgencyContractor);
        }

        public void SetActive(bool isActive)
        {
            this.gameObject.SetActive(isActive);

            if (isActive) {
                // Each time the panel is shown, the graph goes back to the Neutral column.
                diplomacyOverviewGraph.SetColumnStatus(Data.Diplomacy.Status.Neutral);
            }
        }

        public void SetGraphStatus(Data.Diplomacy.Status diplomacyStatus)
        {
            // The description key is built from the status name: Neutral gives
            // Diplomacy_Description_Neutral.
            diplomacyStatusDesciption.tag = "Diplomacy_Description_" + diplomacyStatus;
        }

        public void NextGraphStatus()
        {
            var diplomacyStatus = diplomacyOverviewGraph.DiplomacyStatus;
            // Statuses are stepped as consecutive integers from 0, so the last one is the enum's
            // value count minus 1, and stepping stops there.
            if ((int)diplomacyStatus < System.Enum.GetValues(typeof(Data.Diplomacy.Status)).Length - 1) {
                diplomacyStatus = (Data.Diplomacy.Status)((int)diplomacyStatus + 1);
                diplomacyOverviewGraph.SetColumnStatus(diplomacyStatus);
            }
        }

        public void PreviousGraphStatus()
        {
            var diplomacyStatus = diplomacyOverviewGraph.DiplomacyStatus;
            // Stepping back stops at 0, the first status.
            if ((int)diplomacyStatus > 0) {
                diplomacyStatus = (Data.Diplomacy.Status)((int)diplomacyStatus - 1);
                diplomacyOverviewGraph.SetColumnStatus(diplomacyStatus);
            }
        }
        #endregion
        #region Process
        private void MapAgencyTrait(Data.AgencyTrait traitData, AutoLocalise traitAutoLocalise)
        {
            traitAutoLocalise.tag = traitData.LocalisationEffectTag;
            // Negative traits use negativeColor and all others use positiveColor.
            traitAutoLocalise.color = (traitData.isNegative) ? negativeColor : positiveColor;

            traitAutoLocalise.variables.Set("value", traitData.ValueLocalised);
        }

        private void MapDiplomaticEffect(AppliedEffect appliedEffect, AutoLocalise effectAutoLocalise)
        {
            var agencies = new List<Agency>();
            // Each relation has two sides, and whichever side is not this screen's agency is the
            // counterpart. Distinct below removes agencies that appear in several relations. The
            // indexer expects the lookup to hold an entry for every listed effect type.
            agencies.AddRange(diplomacyLookup[appliedEffect.effect].Where(x => x.agencyA != Screen.agency).Select(x => x.agencyA));
            agencies.AddRange(diplomacyLookup[appliedEffect.effect].Where(x => x.agencyB != Screen.agency).Select(x => x.agencyB));

            effectAutoLocalise.tag = "DiplomacyEffect_" + appliedEffect.effect;
            // The percentage is shown times 100, with a plus sign only when positive: 0.15 gives
            // +15, and -0.1 gives -10 because the minus comes from the number itself.
            effectAutoLocalise.variables.Set("value", ((appliedEffect.appliedPercentage > 0) ? "+" : "") + (appliedEffect.appliedPercentage * 100), "agencies", ClientViewer.ConvertArrayToStringList(agencies.Select(x => x.NameLocalised).Distinct().ToArray()));
        }

        private void MapAgencyContractor(Agency agency, DiplomacyAgencyContractor agencyContractor)
        {
            // Each pooled contractor is initialised against this screen before its agency is set.
            agencyContractor.AstroInitialise(astroController, Screen);
            agencyContractor.SetAgency(agency);
        }
        #endregion
        #region Utility
        /// <summary>
        /// Creates the pooler with copies parented to the given transform or, when none is passed,
        /// to the template's own parent. It then hides the template so only the copies show.
        /// </summary>
        private void InitialisePooler<S, T>(ref MonoBehaviourPooler<S, T> pooler, T template, Transform parent = null) where T : MonoBehaviour
        {
            pooler = new MonoBehaviourPooler<S, T>(template, parent ?? template.transform.parent);
            template.gameObject.SetActive(false);
        }
        #endregion
    }
}
