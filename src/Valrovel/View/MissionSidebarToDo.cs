/*
 * Shows a set of to-do buttons for a mission, each configured under one of the EButtonType kinds
 * in the inspector. Initialisation passes the owning screen to every button. SetMission then
 * forwards the mission to each button, which works out its own state.
 */
using System;
using UnityEngine;

namespace Valrovel.View
{
    public class MissionSidebarToDo : MissionSidebarScreenElement
    {
        [Serializable]
        private struct ButtonMapping
        {
            public MissionSidebarToDo.EButtonType type;
            public MissionSidebarToDoButton button;
        }

        public enum EButtonType
        {
            Payload,
            Vehicle,
            Training,
            Research,
        }

        [SerializeField] private MissionSidebarToDo.ButtonMapping[] buttonMapper = new MissionSidebarToDo.ButtonMapping[0];

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            foreach (MissionSidebarToDo.ButtonMapping mapping in buttonMapper)
            {
                mapping.button.AstroInitialise(astroController, Screen);
            }
        }

        public override void SetMission(Mission mission)
        {
            // A null mission leaves every button as it was.
            if (mission == null)
            {
                return;
            }
            foreach (MissionSidebarToDo.ButtonMapping mapping in buttonMapper)
            {
                mapping.button.SetMission(mission);
            }
        }
    }
}
