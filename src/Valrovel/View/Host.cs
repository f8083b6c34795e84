/*
 * Runs a game session by building a Simulation, either fresh from game data and a scenario or from
 * save data, and keeping one Client per Agency. Every state change goes through Canonise, which
 * enqueues a message on the simulation's history stream. Listeners on that stream create clients
 * as agencies are created, advance the turn once every agency has committed, and show AI
 * victories. The static onBeforeHistory and onAfterHistory hooks bracket setup, so outside code
 * can attach to the history before any setup messages are enqueued.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Messages;
using static Valrovel.View.NetMessages;

namespace Valrovel.View
{
    public class Host
    {
        private Controller controller;
        private Coroutine coroutine;

        public readonly Simulation simulation;

        /// <summary>
        /// Static, so it is shared by every Host. It is true while history is being re-run, which
        /// stops the AgencyEndTurn listener from enqueueing an extra turn advance.
        /// </summary>
        public static bool isReplayingHistory
        {
            get;
            private set;
        }
        /// <summary>
        /// Enumerable.All returns true on an empty agency list, so a universe with no agencies also
        /// counts as an AI game.
        /// </summary>
        public bool isAIGame {
            get {
                if (simulation != null) {
                    return simulation.universe.agencies.All (x => x.isAI);
                }
                return false;
            }
        }

        /// <summary>
        /// Filled by the AgencyCreate listener or by the load constructor; Dictionary.Add throws if
        /// the same agency is registered twice.
        /// </summary>
        private Dictionary<Agency, Client> clientLookup = new Dictionary<Agency, Client>();
        public delegate void OnBeforeHistory (EventStream<NetMessages.Message> eventStream);
        public static OnBeforeHistory onBeforeHistory = (s) => {};
        public delegate void OnAfterHistory ();
        public static OnAfterHistory onAfterHistory = () => {};

        /// <summary>
        /// SetupListeners runs before NewUniverse so that the agency-creation messages enqueued
        /// there reach the listeners.
        /// </summary>
        public Host(Controller controller, Data gamedata, Data.Scenario scenario, Data.Scenario.Modification scenarioModification = null) {
            this.controller = controller;
            controller.SetHost(this);

            gamedata.version = controller.version;
            GameStats.Initialise();

            simulation = new Simulation(gamedata, null, LocalLogger.Create("logs/events/host-simulation.txt", true, "host"));
            SetupListeners();
            onBeforeHistory(simulation.history);

            if (scenarioModification != null && scenarioModification.tutorialEnabled) {
                GameStats.Set("Tutorial", "Tutorial_Active");
            }

            NewUniverse(gamedata, scenario, scenarioModification);
            onAfterHistory();
        }
        /// <summary>
        /// Builds clients straight from the saved agencies before attaching listeners, then runs
        /// OnLoad with isReplayingHistory set so committed turns do not trigger a new advance.
        /// </summary>
        public Host(Controller controller,SaveData save) {
            this.controller = controller;
            controller.SetHost(this);

            GameStats.Load(save.gameStats);
            simulation = new Simulation(controller.GameData, save.universe, LocalLogger.Create("logs/events/host-simulation.txt", true, "host"));
            foreach (Agency agency in simulation.universe.agencies) {
                Client client = new Client(simulation.gamedata, simulation, agency.type.ToString(), agency);
                if (!agency.isAI) {
                    controller.clientViewer.SetClient(client);
                }
                clientLookup.Add(agency, client);
            }
            SetupListeners();
            onBeforeHistory(simulation.history);

            isReplayingHistory = true;
            simulation.OnLoad();
            isReplayingHistory = false;

            onAfterHistory();
        }

        public void NewUniverse(Data gamedata, Data.Scenario scenario, Data.Scenario.Modification scenarioModification) {
            Universe universe = new Universe();
            Canonise(new UniverseCreate() { universe = universe, scenario = scenario, modification = scenarioModification});

            //Create client if needed
            for (int i = 0; i < universe.scenario.agencies.Length; ++i) {
                if (universe.scenario.agencies[i].isActive) {
                    Agency.Type type = universe.scenario.agencies[i].type;
                    // With no modification every agency is human-controlled; with a modification,
                    // only the agency whose type matches humanAgencyType is human and every other
                    // active agency is AI.
                    bool aiControlled = scenarioModification != null
                                        && scenarioModification.humanAgencyType != type;
                    Data.Scenario.AgencySetup.CustomData playerAgencyCustomData = !aiControlled && scenarioModification != null ? scenarioModification.playerAgencyCustomData : null;
                    Agency newAgency = new Agency() {universe = universe};
                    var toCanon = simulation.AgencySetup(newAgency, type, aiControlled , playerAgencyCustomData);
                    foreach (NetMessages.Message message in toCanon) {
                        Client client;
                        // The lookup is queried anew for each message, so a client registered
                        // while an earlier message was enqueued is used as the sender of later
                        // ones.
                        if (TryGetAgencyClient(newAgency, out client)) {
                            message.sender = client;
                        }

                        Canonise(message);
                    }
                }
            }
        }

        public void ReplayUniverse(NetMessages.Message[] history) {
            isReplayingHistory = true;
            for (int i = 0; i < history.Length; ++i) {
                // Clears each sender so that replayed messages are not attributed to any current
                // client.
                history[i].sender = null;
                Canonise(history[i]);
            }
            isReplayingHistory = false;
        }

        public bool TryGetAgencyClient(Agency agency, out Client client) {
            return clientLookup.TryGetValue(agency, out client);
        }

        void SetupListeners() {
            //Set up client creation on agency creation
            simulation.history.Listen<AgencyCreate>(message => {
                Client client = new Client(simulation.gamedata, simulation, message.type.ToString(), message.agency);
                if (!message.isAI) {
                    controller.clientViewer.SetClient(client);
                }
                clientLookup.Add(message.agency, client);
            });

            //If we're not replaying, and all agencies are committed, advance
            simulation.history.Listen<AgencyEndTurn>(message => {
                // AND-accumulates the flags, so a single uncommitted agency blocks the advance;
                // for example, with three agencies and two committed, canAdvance ends false.
                bool canAdvance = true;
                for (int i = 0; i < simulation.universe.agencies.Count; ++i) {
                    canAdvance &= simulation.universe.agencies[i].committedTurn;
                }
                if (canAdvance && !isReplayingHistory) {
                    // Passes flush false because this enqueue happens from inside a history
                    // listener.
                    Canonise(new UniverseAdvanceTurn() { universe = simulation.universe }, false);
                }
            });

            simulation.history.Listen<GameFinish>(message => {
                Agency agency = message.agency;
                if (agency.isAI) {
                    // Find returns null when no mission has that guid, and then nothing is shown.
                    Mission mission = agency.missions.Find(x => x.guid == message.missionGuid);
                    if (mission != null) {
                        controller.clientViewer.SetAIVictoryMission(mission);
                    }
                }
            });
        }

        public void Canonise(NetMessages.Message message, bool flush=true) {
            simulation.history.Enqueue(message, flush);
        }

        /// <summary>
        /// Resets the replay flag and stops each AI controller before stopping its client. It then
        /// empties the lookup so a new session can register the same agencies again.
        /// </summary>
        public void Clear() {
            isReplayingHistory = false;
            foreach (Client client in clientLookup.Values) {
                if (client.isAI) {
                    client.aiController.Stop();
                }
                client.Stop();
            }
            clientLookup.Clear();
            controller.clientViewer.SetClient(null);
        }
    }
}
