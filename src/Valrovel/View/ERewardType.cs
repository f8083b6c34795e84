namespace Valrovel.View
{
    /// <summary>
    /// A kind of mission reward as the reward views and their tooltips show it.
    /// </summary>
    public enum ERewardType
    {
        Diplomacy,
        Experience,
        Funds,
        Installation,
        LaunchpadUpgrade,
        MarsExperience,
        MarsPreparation,
        Milestone,
        PR,
        Preparation,
        Science,
        VehicleUpgrade,
    }
}
