/*
 * Keeps two pieces of game-side state. GameStats is a process-wide store of named, typed values
 * held in one static instance. It must be created by Initialise, Load or FromJson before Set calls
 * persist anything. AIEvents plays events for an AI agency: each Update it picks a random option
 * once per new occurrence and sends the choice. It also logs the echoed background and option
 * messages that belong to its own agency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Valrovel.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace Valrovel {
[JsonObject(MemberSerialization.OptIn)]
public class GameStats {
	/// <summary>
	/// Null until Initialise, Load or FromJson assigns it; while null, setters do nothing, HasEntry
	/// and RemoveEntry return false, getters return their defaults and ToJson and ToBinary return
	/// null.
	/// </summary>
	static GameStats instance;

	public static void Initialise() {
		instance = new GameStats();
	}

	public static void Load(GameStats gameStats) {
		instance = gameStats;
	}

	public static void FromJson(string json) {
		instance = JSON.Deserialize<GameStats>(json);
	}

	public static string ToJson() {
		if (instance != null)
			return JSON.Serialize(instance);
		else
			return null;
	}

	public static byte[] ToBinary() {
		if (instance != null)
			return BinarySerializer.SerializeRoot(instance);
		else
			return null;
	}
	
	public static void Set(string context, string id) {
		SetEntry(new Entry { context = context, id = id, type = Entry.EType.None });
	}

	public static void SetString(string context, string id, string value) {
		SetEntry(new Entry { context = context, id = id, type = Entry.EType.String, stringValue = value });
	}

	public static void SetInt(string context, string id, int value) {
		SetEntry(new Entry { context = context, id = id, type = Entry.EType.Int, intValue = value });
	}
	
	public static void SetFloat(string context, string id, float value) {
		SetEntry(new Entry { context = context, id = id, type = Entry.EType.Float, floatValue = value });
	}

	public static void SetBool(string context, string id, bool value) {
		SetEntry(new Entry { context = context, id = id, type = Entry.EType.Bool, boolValue = value });
	}

	/// <summary>
	/// The key is context and id joined with no separator, so ("ab","c") and ("a","bc") address the
	/// same entry. A later set replaces the earlier entry whatever its type.
	/// </summary>
	static void SetEntry(Entry entry) {
		if (instance != null) instance.entriesLookup[entry.context + entry.id] = entry;
	}

	public static bool HasEntry(string context, string id) {
		return instance != null && instance.entriesLookup.ContainsKey(context + id);
	}

	public static bool RemoveEntry(string context, string id) {
		return instance != null && instance.entriesLookup.Remove(context + id);
	}
	
	/// <summary>
	/// Getters read their field without checking the entry's type: after SetInt, GetString returns
	/// the entry's null stringValue, not defaultValue.
	/// </summary>
	public static string GetString(string context, string id, string defaultValue = null) {
		if (HasEntry(context, id)) return GetEntry(context, id).stringValue;
		return defaultValue;
	}

	public static int GetInt(string context, string id, int defaultValue = 0) {
		if (HasEntry(context, id)) return GetEntry(context, id).intValue;
		return defaultValue;
	}
	
	public static float GetFloat(string context, string id, float defaultValue = 0) {
		if (HasEntry(context, id)) return GetEntry(context, id).floatValue;
		return defaultValue;
	}

	public static bool GetBool(string context, string id, bool defaultValue = false) {
		if (HasEntry(context, id)) return GetEntry(context, id).boolValue;
		return defaultValue;
	}
	
	static Entry GetEntry(string context, string id) {
		if (instance != null && instance.entriesLookup.TryGetValue(context + id, out Entry entry)) {
			return entry;
		}
		return null;
	}

	[Serializable]
	public class Entry {
		public enum EType { None, String, Int, Float, Bool }

		public string context;
		public string id;
		public EType type;

		public string stringValue;
		public int intValue;
		public float floatValue;
		public bool boolValue;

		public override string ToString() {
			return $"Game Stat '{id}'";
		}
	}
	
	/// <summary>
	/// Because of opt-in serialization this dictionary is the only member written to JSON.
	/// </summary>
	[JsonProperty]
	public Dictionary<string, Entry> entriesLookup = new Dictionary<string, Entry>();
}

public class AIEvents {
    Valrovel.View.Client client;

    Agency agency => client.agency;
    Valrovel.View.Simulation simulation => client.simulation;

    int currentTurn => simulation.universe.turn;
    /// <summary>
    /// Occurrences already handled, so each one triggers at most one send from this object.
    /// </summary>
    HashSet<Valrovel.View.NetMessages.EventOccurance> doneEvents = new HashSet<Valrovel.View.NetMessages.EventOccurance>();

    public AIEvents(Valrovel.View.Client client) {
        this.client = client;
        doneEvents.Clear();

        Valrovel.View.Controller.Instance.clientStream.Listen<Valrovel.View.NetMessages.EventBackground>(message => {
			GenerateBackgroundMessage(message);
		}, null);
        Valrovel.View.Controller.Instance.clientStream.Listen<Valrovel.View.NetMessages.EventOptionChosen>(message => {
			GenerateOptionSelectedMessage(message);
		}, null);
    }
    public void Update() {
        // Iterates a copy, so the loop never enumerates the live currentEvents list directly.
        var events = new List<Valrovel.View.NetMessages.EventOccurance>(simulation.universe.currentEvents);
        foreach (var @event in events) {
            if (@event.@event.isAI && !doneEvents.Contains(@event)) {
                doneEvents.Add(@event);
                // A background event is only announced; the option branch below requires
                // background to be false, so it is never also answered.
                if (@event.@event.background) {
                    Debug.Log("**** " + @event.@event.backgroundEffects[0].type);
                    client.Send(new Valrovel.View.NetMessages.EventBackground {
                        @event = @event.@event,
                        context = @event.context
                    }, true);
                }
                if (!@event.@event.background && @event.@event.options.Count > 0) {
                    // Returning here abandons every remaining event in this Update, not only the
                    // current one.
                    if (agency.universe.IsFinished) return;
                    // The int overload excludes the upper bound, so with 3 options the result is
                    // 0, 1 or 2.
                    int option = UnityEngine.Random.Range(0, @event.@event.options.Count);

                    ChooseEventOption(@event, option);
                }
            }
        }
    }

    void ChooseEventOption(Valrovel.View.NetMessages.EventOccurance @event, int option) {
        List<Data.Event.Effect> effects = @event.@event.options[option].effects;
        List<int> guaranteedEffects = new List<int>();

        for (int i = 0; i < effects.Count; ++i) {
            var effect = effects[i];

            // An effect is kept when the roll is at or below its probability: 0.3 is kept on
            // roughly 30% of rolls, 1 always and 0 only on an exact 0 roll. The chosen indices are
            // sent, not the effects.
            if (UnityEngine.Random.value <= effect.probability) {
                guaranteedEffects.Add(i);
            }
        }

        client.Send(new Valrovel.View.NetMessages.EventOptionChosen {
            @event = @event.@event,
            context = @event.context,
            option = option,
            effects = guaranteedEffects.ToArray()
        }, true);
    }
    void GenerateBackgroundMessage(Valrovel.View.NetMessages.EventBackground message) {
        // Ignores non-AI events, non-AI agencies, messages from another agency (compared by
        // localised name) and events without background effects; sender-less messages pass.
        if (!message.@event.isAI || !agency.isAI || (message.sender != null && message.sender.agency.NameLocalised != agency.NameLocalised) || message.@event.backgroundEffects.Count == 0) { return; }
        Debug.Log($"*** {agency} {message.@event.backgroundEffects[0].type} ***");
    }

    void GenerateOptionSelectedMessage(Valrovel.View.NetMessages.EventOptionChosen message) {
        if (!message.@event.isAI || !agency.isAI || (message.sender != null && message.sender.agency.NameLocalised != agency.NameLocalised)) { return; }
        Debug.Log($"*** {agency} {message.@event.options[message.option].description} ***");
    }
}
}
