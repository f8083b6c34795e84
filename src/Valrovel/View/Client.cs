/*
 * Represents one participant in a shared simulation, bound to an agency, and submits that
 * participant's messages into simulation history. For AI agencies, the constructor looks up the
 * scenario behaviour, starts an AI controller and announces the AI status through the normal send
 * path. Send stamps the sender, validates, then enqueues and steps history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Valrovel.View.NetMessages;

namespace Valrovel.View
{
    public class Client
    {
        public string name;
        public readonly Simulation simulation;
        public readonly MissionGameplaySimulation missionSimulation;
        public Agency agency { get; private set; }
        public AIController aiController { get; set; }
        public bool isAI { get { return agency != null && agency.isAI; } }
        /// <summary>
        /// True only while a universe exists, an agency is bound and Stop has not been called.
        /// </summary>
        public bool playing { get { return simulation.universe != null && agency != null && isActive; } }
        public IEnumerable<Message> history => simulation.history.history.OfType<Message>().Where(m => !m._meta);

        private bool isActive;

        public Client(Data gamedata, Simulation simulation, string name, Agency agency)
        {
            this.name = name;
            this.simulation = simulation;
            this.agency = agency;
            this.isActive = true;
            

            if (this.agency.isAI)
            {
                // Agency type values are offset by one from scenario agency indices, so type value
                // 1 reads agencies[0].
                int agencyIndex = (int) agency.type - 1;
                Data.AgencyBehaviour behaviour = simulation.universe.scenario.agencies[agencyIndex].behaviour;
                this.aiController = new AIController(this);
                this.aiController.Start(behaviour);
                this.agency.aiStrategy = this.aiController.Strategy;

                // The integer Random.Range excludes its upper bound, so the chosen path index runs
                // from 0 to milestoneTargets.Length - 1.
                Send(new AgencySetAI()
                {
                    agency = this.agency,
                    isAI = true,
                    milestoneTargetsPathIndex = UnityEngine.Random.Range(0, behaviour.milestoneTargets.Length)
                }, true);
            }
        }
        
        public bool Send(Message message, bool warning = true)
        {
            // While history replays, new sends are refused and reported as not sent.
            if (Host.isReplayingHistory)
            {
                return false;
            }
            // The sender is set before Validate so validation can check it.
            message.sender = this;
            if (!simulation.Validate(message))
            {
                if(warning)
                {
                    Debug.LogErrorFormat("{0} refuses to send invalid message {1} ({2})",
                        name,
                        message,
                        string.Join("\n", message.errors.ToArray()));
                }
                return false;
            }
            // Clears errors kept from validation before the message enters history.
            message.ClearErrors();
            simulation.history.Enqueue(message, true);
            simulation.history.Step();
            return true;
        }

        public void Stop()
        {
            isActive = false;
        }

        public override string ToString()
        {
            return $"CLIENT : '{name}'";
        }
    }
}
