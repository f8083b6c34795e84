/*
 * Chooses which emphasis text to show for a mission gameplay resource and decides whether that
 * text applies at all. Data binding fills in the simulation, the agency and an optional resource.
 * IsValid only lets the text show when the resource is one of the simulation's active target
 * resources. GetLocalisationTag returns the basic-objective tag until the simulation reports the
 * basic objective met, then switches to the bonus-objective tag.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// An emphasis portion of text for a gameplay resource, based on whether the basic objectives have been met.
    /// </summary>
    public class TutorialTooltipGameplayResourceEmphasisContext : TutorialTooltipEmphasisContext
    {
        public string basicObjectivesLocalisation;
        public string bonusObjectivesLocalisation;
        /// <summary>
        /// When true, IsValid passes even with no resource bound, or with a resource that is not an
        /// active target, though a bound simulation is still required.
        /// </summary>
        public bool alwaysShow;

        [NonSerialized] public Agency agency;
        [NonSerialized] public MissionResource resource;
        [NonSerialized] public View.MissionGameplaySimulation gameplaySimulation;

        public override string GetLocalisationTag(out object[] args)
        {
            args = null;
            if (!gameplaySimulation.basicObjectiveMet)
                return basicObjectivesLocalisation;

            return bonusObjectivesLocalisation;
        }

        public override bool IsValid()
        {
            if (gameplaySimulation == null)
                return false;

            // Matches by Name rather than by reference, so a different MissionResource instance
            // with the same name still counts as an active target.
            return (resource != null && gameplaySimulation.GetActiveTargetResources().
                       Find(item => item.Name == resource.Name) != null) || alwaysShow;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[]
            {
                typeof(Agency),
                typeof(View.MissionGameplaySimulation)
            };
        }

        public override IEnumerable<Type> GetOptionalTypes()
        {
            return new Type[]
            {
                typeof(MissionResource)
            };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            agency = binding.TryGetValue<Agency>();
            resource = binding.TryGetValue<MissionResource>();
            gameplaySimulation = binding.TryGetValue<View.MissionGameplaySimulation>();
        }
    }
}
