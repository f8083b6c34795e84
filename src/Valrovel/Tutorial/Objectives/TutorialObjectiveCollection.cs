/*
 * Tracks which tutorial objective sets the player still has to finish, using GameStats entries
 * under "TutorialObjective", keyed by set id, as the lasting completion record. EnsureInitialised
 * must run first: it fills the pending list from the serialised sets and skips finished ones.
 * GetActiveObjectiveSet then walks that list on each query, marks sets complete as they finish,
 * and returns the first valid unfinished one. The static OnObjectivesCompleted event fires
 * whenever a check finds every set recorded. ResetState empties the pending list so the next
 * EnsureInitialised rebuilds it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Tutorial.Objectives
{
    [Serializable]
    [CreateAssetMenu(fileName = "New Tutorial Objective Collection", menuName = "Tutorial/Tutorial Objective Collection")]
    public class TutorialObjectiveCollection : ScriptableObject
    {
        public delegate void ObjectivesCompleted(TutorialObjectiveSet[] objectiveSets);
        public static event ObjectivesCompleted OnObjectivesCompleted;
        
        [Header("Objectives Data")]
        [SerializeField] private TutorialObjectiveSet[] objectiveSets;

        private readonly List<TutorialObjectiveSet> playerObjectives = new List<TutorialObjectiveSet>();
        
        /// <summary>
        /// Guards EnsureInitialised so the pending list is built only once between resets.
        /// </summary>
        private bool initialised;

        public int SetCount => objectiveSets.Length;

        /// <summary>
        /// Returns true only on the call that builds the list; later calls return false until
        /// ResetState. If every set already has an entry, or there are no sets, the event fires
        /// immediately.
        /// </summary>
        public bool EnsureInitialised()
        {
            if (initialised)
                return false;

            bool allComplete = true;
            foreach (TutorialObjectiveSet objectiveSet in objectiveSets)
            {
                if(GameStats.HasEntry("TutorialObjective", objectiveSet.id))
                    continue;
                
                allComplete = false;
                
                playerObjectives.Add(objectiveSet);
            }

            if (allComplete)
                OnObjectivesCompleted?.Invoke(objectiveSets);
            
            initialised = true;
            return true;
        }

        /// <summary>
        /// A valid set that is already complete is marked and skipped, so one call can finish
        /// several sets in a row; the loop stops at the first valid but incomplete set. Marked sets
        /// stay in playerObjectives, but their IsValid now returns false, so later calls pass over
        /// them.
        /// </summary>
        public TutorialObjectiveSet GetActiveObjectiveSet(Agency agency, View.Simulation sim)
        {
            TutorialObjectiveSet result = null;
            
            foreach (var objectiveSet in playerObjectives)
            {
                if (objectiveSet.IsValid(agency, sim))
                {
                    result = objectiveSet;
                    if (result.IsComplete(agency, sim))
                    {
                        result.MarkAsComplete();
                        result = null;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // With no active set, every serialised set is rechecked. The event fires on each such
            // call while all sets are recorded, not just the first.
            if (result == null)
            {
                bool allComplete = true;
                foreach (TutorialObjectiveSet objectiveSet in objectiveSets)
                {
                    if (!GameStats.HasEntry("TutorialObjective", objectiveSet.id))
                        allComplete = false;
                }
                if (allComplete)
                    OnObjectivesCompleted?.Invoke(objectiveSets);
            }
            return result;
        }

        /// <summary>
        /// Does not touch GameStats, so sets finished before the reset are still skipped when the
        /// list is rebuilt.
        /// </summary>
        public void ResetState()
        {
            playerObjectives.Clear();
            initialised = false;
        }
    }
}
