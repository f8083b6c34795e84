namespace Valrovel.Model.Modifiers
{
    /// <summary>
    /// Where a value modifier comes from; tooltips name a modifier after its source.
    /// </summary>
    public enum EModifierSource
    {
        AgencyTrait,
        AutoresolveMissionCompletion,
        BuildingEffect,
        Buildings,
        ConstructionTrait,
        Contractor,
        Crew,
        DiplomacyModifier,
        DiplomacyTreaty,
        JointMission,
        LaunchEvent,
        MilestoneBonus,
        MilestoneChallenge,
        Milestones,
        MissionGameplay,
        MissionTraining,
        NarrativeEvent,
        Radiation,
        RequestMission,
        ResearchBoost,
        SuboptimalDate,
        UniversityTrainingProgram,
        VehicleUpgrade,
    }
}
