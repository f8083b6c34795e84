/*
 * Base for the state-specific sidebar elements: each one receives the mission through SetMission
 * and can override how it is shown or hidden.
 */
using UnityEngine;

namespace Valrovel.View
{
    public abstract class MissionSidebarScreenElement : ScreenElement<MissionSidebarScreen>
    {
        public Simulation simulation => astroController.simulation;

        public abstract void SetMission(Mission mission);
        
        public virtual void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
    }
}
