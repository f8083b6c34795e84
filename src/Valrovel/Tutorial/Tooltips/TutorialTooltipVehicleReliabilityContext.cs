/*
 * Binds an agency and a vehicle, plus an optional mission and launch conditions, then straight
 * away asks the live simulation for four launch outcome chances and a rating. It caches these for
 * the tooltip to read. The values are computed only when binding, so they reflect the simulation
 * at that moment and change only when the context is bound again.
 */
using System;
using System.Collections.Generic;
using Valrovel.Model.LaunchConditions;
using Valrovel.View;
using Valrovel.View.VehicleDesigner;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipVehicleReliabilityContext : TutorialTooltipContentContext
    {
        #region Fields

        [NonSerialized]
        public Agency agency;
        [NonSerialized]
        public Mission mission;
        [NonSerialized]
        public Vehicle vehicle;
        [NonSerialized]
        public LaunchConditions conditions;
        
        /// <summary>
        /// Set by TryBindData; all four are 0 when no simulation was available.
        /// </summary>
        public float CriticalChance { get; private set; }
        public float NegativeChance { get; private set; }
        public float NeutralChance { get; private set; }
        public float PositiveChance { get; private set; }

        /// <summary>
        /// A field rather than an auto-property because it is passed as an out argument, which C#
        /// allows only for variables, not properties.
        /// </summary>
        private float rating;
        
        public float Rating => rating;
        
        #endregion

        #region Methods
        
        /// <summary>
        /// Mission and launch conditions may be absent; they are still read in TryBindData and
        /// passed to GetLaunchChances as they are.
        /// </summary>
        public override IEnumerable<Type> GetOptionalTypes()
        {
            return new[]
            {
                typeof(LaunchConditions),
                typeof(Mission)
            };
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new[]
            {
                typeof(Agency),
                typeof(Vehicle)
            };
        }
        
        /// <summary>
        /// A null binding returns early, keeping the earlier bound objects, chances and rating.
        /// </summary>
        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
            {
                return;
            }

            agency = binding.TryGetValue<Agency>();
            mission = binding.TryGetValue<Mission>();
            vehicle = binding.TryGetValue<Vehicle>();
            conditions = binding.TryGetValue<LaunchConditions>();
            
            // Without a simulation, the chances drop to 0 below, but rating is not reset and keeps
            // its earlier value.
            if (TryGetSimulation(out var simulation))
            {
                var (critical, negative, neutral, positive) = simulation.GetLaunchChances(agency, mission, vehicle, conditions, out rating);
                
                CriticalChance = critical;
                NegativeChance = negative;
                NeutralChance = neutral;
                PositiveChance = positive;
            }
            else
            {
                CriticalChance = 0;
                NegativeChance = 0;
                NeutralChance = 0;
                PositiveChance = 0;
            }
        }
        
        #endregion
    }
}
