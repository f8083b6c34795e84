
/*
 * Base for the mission plan's stage panels: the screen passes the mission in through SetMission,
 * asks IsStageComplete to gate later tabs, forwards gamepad confirms and shows or hides each panel
 * through SetActive.
 */
namespace Valrovel.View
{
    public abstract class MissionPlanScreenElement : ScreenElement<MissionPlanScreen>
    {
        // helpers
        public Simulation simulation => astroController.simulation;

        // overrides
        public abstract void SetMission(Mission mission);
        public abstract bool IsStageComplete(Mission mission);
        public abstract void GamepadConfirmAction();
        public virtual void SetActive(bool isActive) { gameObject.SetActive(isActive); }
    }
}
