/*
 * Holds the setup for a tutorial tooltip action: a UI action, two localisation tags and a
 * validation object set on the asset, plus agency, simulation and mission references filled at
 * runtime from a data binding.
 */
using System;
using System.Collections.Generic;
using Valrovel.Tutorial.Validation;
using Valrovel.View;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialToggleValidationActionContext : TutorialTooltipActionContext
    {
        #region Fields

        public UIAction action;
        public string isValidLocalisation;
        public string isNotValidLocalisation;
        
        public BaseTutorialValidation validation;
        
        /// <summary>
        /// These fields are not serialised, so they are empty until TryBindData fills them.
        /// </summary>
        [NonSerialized]
        public Agency agency;
        [NonSerialized]
        public Simulation simulation;
        [NonSerialized]
        public Mission mission;
        
        #endregion

        #region Methods
        
        /// <summary>
        /// Mission is not listed here, though TryBindData also reads it from the binding.
        /// </summary>
        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new[]
            {
                typeof(Agency),
                typeof(Simulation)
            };
        }
        
        public override void TryBindData(DataBinding binding)
        {
            // A null binding leaves all three runtime fields as they were.
            if (binding == null)
            {
                return;
            }
            
            agency = binding.TryGetValue<Agency>();
            simulation = binding.TryGetValue<Simulation>();
            mission = binding.TryGetValue<Mission>();
        }
        
        #endregion
    }
}
