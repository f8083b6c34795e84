using System.Collections.Generic;

namespace Valrovel.View.Cinematics
{
    /// <summary>
    /// Describing a series of Cinematic instances.
    /// Basically a 'request' for resolving which Cinematics to play
    /// </summary>
    public struct CinematicSequence
    {
        /// <summary>
        /// Which cinematic instances are used, and which CinematicSetup categories they are bound to resolve
        /// </summary>
        public List<Item> Items { get; private set; }

        /// <summary>
        /// Create a sequence describing which Cinematics to play, given a Mission and some interpretation of its current context
        /// </summary>
        /// <param name="mission">Which Mission we're playing a sequence for</param>
        /// <param name="categories">Which context is being playing. Used to resolve which Cinematics to request</param>
        /// <param name="phaseIndex">Which phase index are we using to resolve which Cinematics to request in the sequence (e.g Planting X Flag at Y Phase, Playing First-Mission cinematic for Second Phase)</param>
        /// <param name="taskIndex">Which task index are we using to resolve which Cinematics to request in the sequence (e.g Invalid for X Task, Valid for Completing Y Task, Failed for Z Task)</param>
        /// <param name="missionState">Resolved through prior context of cinematic data, used to select Cinematics that involve failure, success états</param>
        /// <param name="launchState">Resolved through prior context of cinematic data, used to select Cinematics that involve the launch lifecycle</param>
        public static CinematicSequence CreateFromMission(Mission mission, IEnumerable<CinematicSetup.ECategory> categories, int phaseIndex, int taskIndex, MissionStateValidator.EType missionState, LaunchStateValidator.EType launchState,
            int? phaseIndexOverride = null, int? taskIndexOverride = null)
        {
            // The override indices only pick the phase and task looked up here; each CinematicData
            // still receives phaseIndex and taskIndex as passed.
            var currentPhase = mission.template.phases[phaseIndexOverride ?? mission.currentPhaseIndex];
            // An out-of-range phase or task index throws here, before any item is built.
            var currentTask = currentPhase.tasks[taskIndexOverride ?? mission.currentTaskIndex];
            var items = new List<Item>();

            // One item per category, in the order given; duplicate categories yield duplicate
            // items and an empty sequence has no items.
            foreach (var category in categories)
            {
                var cinematicData =
                    new CinematicData(category, mission, phaseIndex, taskIndex, missionState, launchState);
                items.Add(new Item
                {
                    category = category,
                    cinematicData = cinematicData,
                });
            }

            // Items is always a new list, so the caller may change it without affecting other
            // sequences.
            return new CinematicSequence
            {
                Items = items,
            };
        }

        /// <summary>
        /// Specific cinematic request, with a specified category of cinematic in the sequence
        /// </summary>
        public struct Item
        {
            /// <summary>
            /// Which context does this cinematic relate to?
            /// </summary>
            public CinematicSetup.ECategory category;
            
            /// <summary>
            /// Data used to resolve and play cinematic. Resolver can use mission, current planet, cinematic anims, etc to decide which cinematic assets to play
            /// </summary>
            public CinematicData cinematicData;
        }
    }
}
