/*
 * Provides the partner agency's sprite for a joint mission. GetSprite yields null for a missing or
 * non-joint mission, which TutorialTooltipIcon.SetContent treats as no icon. Otherwise the sprite
 * comes from ViewData, looked up by the friendly agency's type and by whether View.Simulation
 * reports the Soviet Union as fallen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// Stores the JointIcon sprite.
    /// </summary>
    public class TutorialTooltipJointIconContext : TutorialTooltipIconContext
    {
        [NonSerialized] public Mission mission;

        /// <summary>
        /// Returns the JointIcon sprite based upon having a reference to a Mission.
        /// </summary>
        public override Sprite GetSprite()
        {
            if (mission == null || !mission.IsJointMission)
                return null;

            // The lookup's return value is not checked, so whatever it writes to the out variable
            // is returned as is.
            ViewData.TryGetAgencyTypeSprite(mission.templateInstance.jointMission.friendlyAgency.type, View.Simulation.HasSovietUnionFallen(), out var sprite, false, false);

            return sprite;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Mission) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            mission = binding.TryGetValue<Mission>();
        }
    }
}
