/*
 * Lists every phase of a launched mission by handing out one pooled MissionSidebarPhaseItem per
 * template phase, in template order. AstroInitialise must run first because it replaces the
 * serialized pooler with one built from phaseItem under phaseParent. SetMission frees all rows
 * before refilling them, and a null mission leaves the previous rows.
 */
using Valrovel.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionSidebarPostLaunch : MissionSidebarScreenElement
    {
        [SerializeField]
        private MissionSidebarPhaseItem phaseItem;

        [SerializeField]
        private RectTransform phaseParent;

        [SerializeField]
        private SimplePooler<MissionSidebarPhaseItem> phasePooler;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            phasePooler = new SimplePooler<MissionSidebarPhaseItem>(phaseItem, phaseParent);
        }

        public override void SetMission(Mission mission)
        {
            if(mission == null) return;

            phasePooler.FreeAll();

            foreach(Data.MissionTemplate.Phase phase in mission.template.phases)
            {
                // Every row is measured against the same current universe turn.
                phasePooler.Get().Set(mission, phase, simulation.universe.turn);
            }
        }
    }
}
