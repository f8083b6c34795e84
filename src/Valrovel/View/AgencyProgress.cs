namespace Valrovel.View
{
    /// <summary>
    /// How far an agency has got with a mission, from not researched to complete. Later stages
    /// have higher values, so the standings sort the most advanced agencies first.
    /// </summary>
    public enum EAgencyProgress
    {
        NotResearched,
        Researched,
        ResearchedButNotPlanning,
        PlanningNotScheduled,
        Scheduled,
        ScheduledSinglePhase,
        ScheduledMultiPhase,
        LaunchedInProgress,
        Complete,
    }

    /// <summary>
    /// One agency's row in a mission's standings, as MissionProgress works it out. start, end and
    /// progress are turns until MissionProgress scales them into 0..1 for the bars.
    /// </summary>
    public class AgencyProgress
    {
        public EAgencyProgress state;
        public Agency agency;
        public Mission mission;
        public bool isScheduled;
        public float start;
        public float progress;
        public float end;
        public int endTurn;
        public int monthsRemaining;
        public int rank;
    }
}
