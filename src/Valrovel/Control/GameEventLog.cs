/*
 * Keeps a queue of upcoming game events ordered by turn, plus a list of occurred events, and
 * reports changes through static C# events that every log instance shares. New upcoming events go
 * in at their sorted position. A turn change on an existing event re-sorts the queue.
 * RefreshEvents takes every due event off the front of both lists, raises OnEventExpired for each
 * one that is not bypassed, and then broadcasts the queue. The broadcast carries the first five
 * upcoming events and the full upcoming list. Both lists depend on each event's Icon being set by
 * RefreshIcon when the event is added.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Valrovel.Control
{
    public class GameEventLog
    {
        /// <summary>
        /// Serialized record of one log entry. Icon is not serialized, so a loaded event has no
        /// icon until RefreshIcon runs, which both add methods call.
        /// </summary>
        [JsonObject]
        public class GameEvent
        {
            public enum EType
            {
                AI,
                Building,
                Funding_Review,
                Vehicle,
                Mission_Launch,
                Mission_Phase,
                Research,
                Astronaut,
                Request_Mission_Generation,
                Era_Advanced,
                Diplomatic_Status,
                Mars_Readiness_Threshold,
                Payload,
                Milestone_Challenge,
            }

            [JsonProperty] public Agency Agency { get; set; }
            [JsonProperty] public EType Type;
            [JsonProperty] public string Id;
            [JsonProperty] public int Turn;
            [JsonProperty] public string Tag;
            [JsonProperty] public bool Important;
            [JsonProperty] public bool BypassOccurred;
            [JsonProperty] public bool AffectsPlayerMilestoneMission;
            [JsonProperty] public string MissionIdRankLookup;
            [JsonProperty] public object[] Values { get; set; }
            [JsonIgnore] public Sprite Icon { get; set; }

            /// <summary>
            /// Only the agency, type, id, turn and tag are required. Values stays null unless
            /// given.
            /// </summary>
            public GameEvent(Agency agency, EType type, string id, int turn, string tag, bool important = false,
                bool bypassOccurred = false, object[] values = null, bool affectsPlayerMilestone = false, string missionIdRankLookup = null)
            {
                Agency = agency;
                Type = type;
                Id = id;
                Turn = turn;
                Tag = tag;
                Important = important;
                BypassOccurred = bypassOccurred;
                Values = values;
                AffectsPlayerMilestoneMission = affectsPlayerMilestone;
                MissionIdRankLookup = missionIdRankLookup;

            }
            
            /// <summary>
            /// Public parameterless constructor that Newtonsoft can use when deserializing.
            /// </summary>
            public GameEvent() {}


            /// <summary>
            /// AI events show their agency's own sprite, which needs a non-null Agency. Every other
            /// type takes a shared icon looked up by type.
            /// </summary>
            public void RefreshIcon()
            {
                if (Type == EType.AI)
                {
                    Agency.TryGetSprite(out Sprite sprite);
                    Icon = sprite;
                }
                else Icon = ViewData.GetGameEventLogIcon(Type);
            }
        }

        /// <summary>
        /// Orders events by ascending Turn and places nulls after all events. Equal turns compare
        /// as 0, so their relative order is not fixed.
        /// </summary>
        private class GameEventTurnComparer : IComparer<GameEvent>
        {
            public int Compare(GameEvent x, GameEvent y)
            {
                if (x == null && y == null) return 0;
                if (x == null) return 1;
                if (y == null) return -1;
                return x.Turn.CompareTo(y.Turn);
            }
        }

        public delegate void EventLogCreated();

        public delegate void EventExpired(GameEvent @event);

        /// <summary>
        /// topEvents is the front of the queue, capped at MaxUpcomingTake; allEvents is the whole
        /// upcoming queue.
        /// </summary>
        public delegate void EventsRefreshed(GameEvent[] topEvents, GameEvent[] allEvents);


        private const int MaxUpcomingTake = 5;
        private readonly List<GameEvent> upcoming;
        private readonly List<GameEvent> occurred;
        private readonly GameEventTurnComparer getc;

        /// <summary>
        /// These events are static, so subscribers hear from every GameEventLog instance.
        /// </summary>
        public static event EventLogCreated OnEventLogCreated;
        public static event EventExpired OnEventExpired;
        public static event EventsRefreshed OnEventsRefreshed;

        public GameEventLog()
        {
            upcoming = new List<GameEvent>();
            occurred = new List<GameEvent>();
            getc = new GameEventTurnComparer();
            // Raised at the end of construction, so handlers see a log whose lists already exist.
            OnEventLogCreated?.Invoke();
        }

        /// <summary>
        /// The string values are stored as the object[] Values. The milestone flag and rank lookup
        /// keep their defaults.
        /// </summary>
        public void AddUpcoming(Agency agency, GameEvent.EType type, string id, int turn, string tag, bool important = false,
            bool bypassOccurred = false, params string[] values)
        {
            AddUpcoming(new GameEvent(agency, type, id, turn, tag, important, bypassOccurred, values));

        }

        public void AddUpcoming(GameEvent @event)
        {
            @event.RefreshIcon();
            // With no equal turn, BinarySearch returns the complement of the insertion point. For
            // turns [2,5,9] and a new turn of 6 it returns ~2, which gives index 2 and the queue
            // [2,5,6,9]. No broadcast happens here; listeners learn of the event at the next
            // refresh or change.
            int index = upcoming.BinarySearch(@event, getc);
            if (index < 0) index = ~index;
            upcoming.Insert(index, @event);
        }

        public bool AdjustUpcomingTurn(string id, int adjust)
        {
            // Only the first event with this id is changed. Returns false when no event matches.
            var e = upcoming.Find(up => up.Id == id);
            if (e != null) {
                e.Turn += adjust;
                // Re-sorting restores the ordering that BinarySearch and RefreshEvents depend on.
                // Events with equal turns may swap places.
                upcoming.Sort(getc);
                NotifyEventsChanged();
                return true;
            } return false;
        }

        public bool SetUpcomingTurn(string id, int turn)
        {
            var e = upcoming.Find(up => up.Id == id);
            if (e != null) {
                e.Turn = turn;
                upcoming.Sort(getc);
                NotifyEventsChanged();
                return true;
            } return false;
        }

        /// <summary>
        /// An unknown id does nothing and raises no broadcast.
        /// </summary>
        public void RemoveUpcoming(string id)
        {
            var found = upcoming.Find(up => up.Id == id);
            if (found != null) {
                upcoming.Remove(found);
                NotifyEventsChanged();
            }
        }

        public void RefreshEvents(int turn, bool playAudio = true)
        {
            // Because the queue is sorted, the loop stops at the first future event. At turn 4
            // with turns [3,4,7], it fires 3 and 4 and leaves 7.
            while (upcoming.Count > 0 && upcoming[0].Turn <= turn)
            {
                NotifyEventOccurred(upcoming[0], playAudio);
                upcoming.RemoveAt(0);
            }

            // The occurred list keeps insertion order, so this scan stops at the first entry whose
            // turn is still ahead.
            while (occurred.Count > 0 && occurred[0].Turn <= turn)
            {
                NotifyEventOccurred(occurred[0], playAudio);
                occurred.RemoveAt(0);
            }

            // Broadcasts even when nothing was due.
            NotifyEventsChanged();
        }

        private void NotifyEventsChanged()
        {
            // The arrays are only built when someone is listening.
            if (OnEventsRefreshed != null)
            {
                // The count is clamped, so a queue of three gives three top events rather than an
                // out-of-range error.
                List<GameEvent> topEvents = upcoming.GetRange(0, Mathf.Min(upcoming.Count, MaxUpcomingTake));
                OnEventsRefreshed(topEvents.ToArray(), upcoming.ToArray());
            }
        }

        /// <summary>
        /// Appended without sorting and without a broadcast.
        /// </summary>
        public void AddOccurred(GameEvent @event)
        {
            @event.RefreshIcon();
            occurred.Add(@event);
        }

        private void NotifyEventOccurred(GameEvent @event, bool playAudio)
        {
            // Bypassed events are still removed by RefreshEvents, but they make no sound and raise
            // no expiry event.
            if (@event.BypassOccurred) return;
            if (playAudio) AudioManager.Instance.PlayIfNotPlaying(AudioClipId.SFX_NotificationSmall);
            OnEventExpired?.Invoke(@event);
        }
    }
}
