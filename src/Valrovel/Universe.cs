using Valrovel.Control;
using static Valrovel.View.NetMessages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Valrovel
{
    /// <summary>
    /// The universe object - contains all agencies, diplomacies and simulation state.
    /// </summary>
    [JsonObject]
    public class Universe
    {
        /// <summary>
        /// The scenario the universe is for. Changing this between multiple games will break the game (however, changing it once for the early builds process won't break the game).
        /// </summary>
        public Data.Scenario scenario;

        /// <summary>
        /// Any additional modifications we want to apply to the scenario.
        /// </summary>
        public Data.Scenario.Modification scenarioModification;

        /// <summary>
        /// The agencies in the universe.
        /// </summary>
        public List<Agency> agencies = new List<Agency>();

        /// <summary>
        /// Diplomacy between agencies.
        /// </summary>
        public List<Data.Diplomacy> diplomacies = new List<Data.Diplomacy>();

        /// <summary>
        /// The current events today.
        /// </summary>
        public List<EventOccurance> currentEvents = new List<EventOccurance>();

        /// <summary>
        /// All historical events.
        /// </summary>
        public List<EventOccurance> eventsHappened = new List<EventOccurance>();

        /// <summary>
        /// Keyed by a milestone id, listing the agencies that have completed that milestone.
        /// </summary>
        public Dictionary<string, List<Agency>> milestoneAgencyCompletion = new Dictionary<string, List<Agency>>();

        public Data.Event[] backgroundEvents = new Data.Event[0];
        public Data.Event[] foregroundEvents = new Data.Event[0];

        public HashSet<string> memorySwitches = new HashSet<string>();
        public Dictionary<string, float> memoryValues = new Dictionary<string, float>();
        public Dictionary<string, int> memoryExpiry = new Dictionary<string, int>();

        // Game Event System
        public List<GameEventLog.GameEvent> upcomingEvents = new List<GameEventLog.GameEvent>();
        public List<GameEventLog.GameEvent> expiredEvents = new List<GameEventLog.GameEvent>();

        private static Universe subscribedUniverse;

        public Universe()
        {
            // Each Universe subscribes to static events; the previously subscribed instance is
            // unsubscribed first, so only the newest one receives them.
            if (subscribedUniverse != null)
            {
                GameEventLog.OnEventsRefreshed -= subscribedUniverse.OnEventsRefreshed;
                GameEventLog.OnEventExpired -= subscribedUniverse.OnEventExpired;
            }
            subscribedUniverse = this;
            GameEventLog.OnEventsRefreshed += OnEventsRefreshed;
            GameEventLog.OnEventExpired += OnEventExpired;
        }

        private void OnEventsRefreshed(GameEventLog.GameEvent[] topEvents, GameEventLog.GameEvent[] allEvents)
        {
            // Every refresh replaces the whole upcoming list with allEvents; topEvents is not
            // used.
            upcomingEvents.Clear();
            upcomingEvents.AddRange(allEvents);
        }

        private void OnEventExpired(GameEventLog.GameEvent @event)
        {
            expiredEvents.Add(@event);
        }

        /// <summary>
        /// Drops expired events at least EventLogMaxMonths turns old. The loop runs backwards so
        /// RemoveAt does not skip entries.
        /// </summary>
        public void CleanupEventLog()
        {
            for (int i = expiredEvents.Count - 1; i >= 0; i--)
            {
                var expired = expiredEvents[i];
                // For example, at turn 20 an event from turn 8 or earlier is removed.
                if (expired.Turn <= turn - EventLogMaxMonths)
                {
                    expiredEvents.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Describe the universe.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Universe (turn {0} of {2}, {1} agencies)", turn, agencies.Count, scenario == null ? "[no scenario]" : scenario.id);
        }

        public enum EState { None, Started, Finished, Continued }

        [JsonIgnore]
        public bool IsActive { get { return state == EState.Started || state == EState.Continued; } }
        [JsonIgnore]
        public bool IsFinished { get { return state == EState.Finished; } }
        public EState state;

        // Current number of turns elapsed.
        public int turn;

        public const int EventLogMaxMonths = 12;

        /// <summary>
        /// The cache is not serialized; it is rebuilt lazily from eventsHappened on first use after
        /// loading.
        /// </summary>
        private Dictionary<string, bool> eventHappendCache;

        public void SetEventHappened(EventOccurance occurrence)
        {
            if (eventHappendCache == null)
            {
                CreateEventHappenCache();
            }

            eventsHappened.Add(occurrence);
            // The cache must be built before the add, or the new occurrence would be counted
            // twice.
            eventHappendCache[occurrence.@event.id] = true;
        }

        public bool EventHasHappened(Data.Event @event)
        {
            if (eventHappendCache == null)
            {
                CreateEventHappenCache();
            }

            // Matches by event id only, so a different event object with the same id counts as
            // having happened.
            return eventHappendCache.ContainsKey(@event.id);
        }

        private void CreateEventHappenCache()
        {
            eventHappendCache = new Dictionary<string, bool>();
            foreach (var happened in eventsHappened)
            {
                eventHappendCache[happened.@event.id] = true;
            }
        }
    }
}
