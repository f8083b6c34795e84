/*
 * Carries the vehicle designer state and a vehicle part into TutorialTooltipStats, which shows
 * base reliability and rating increase rows only when both are bound.
 */
using System;
using System.Collections.Generic;
using Valrovel.View.VehicleDesigner;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipVehiclePartStatContext : TutorialTooltipStatContext
    {
        #region Fields

        [NonSerialized]
        public VehicleDesignerState state;
        [NonSerialized]
        public Data.VehiclePart part;

        #endregion

        #region Methods

        /// <summary>
        /// Both types are listed, and the stats view adds no rows unless both values are present.
        /// </summary>
        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new[]
            {
                typeof(VehicleDesignerState),
                typeof(Data.VehiclePart)
            };
        }
        
        /// <summary>
        /// A null binding keeps the previous state and part.
        /// </summary>
        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
            {
                return;
            }
            
            state = binding.TryGetValue<VehicleDesignerState>();
            part = binding.TryGetValue<Data.VehiclePart>();
        }

        #endregion
    }
}
