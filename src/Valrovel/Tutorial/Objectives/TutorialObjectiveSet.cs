/*
 * A tutorial objective set groups objectives with gating validators under an id that is also its
 * GameStats completion key. IsValid decides whether the set may show: it must not yet be recorded
 * and every validator must pass. IsComplete needs every objective complete and counts how many
 * are. MarkAsComplete writes the record, which makes IsValid false from then on. Add and Remove
 * helpers edit the objective and validator lists in place.
 */
using System;
using System.Collections.Generic;
using Valrovel.Tutorial.Validation;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.Tutorial.Objectives
{
    [Serializable]
    [CreateAssetMenu(fileName = "New Tutorial Objective Set", menuName = "Tutorial/Tutorial Objective Set")]
    public class TutorialObjectiveSet : ScriptableObject
    {
        [Header("Meta"), Tooltip("A unique id for the tutorial popup")]
        public string id;

        [Header("Localisations"), Tooltip("The localisation for the objective set")]
        public string headerTag;

        [Header("Objectives"), Tooltip("The objectives that are required to be completed for this set")]
        public List<TutorialObjective> objectives = new List<TutorialObjective>();

        [Header("Validation"), Tooltip("The validation required for this popup element")]
        public List<BaseTutorialValidation> validators = new List<BaseTutorialValidation>();

        /// <summary>
        /// Validators here get a null mission. The first failing validator ends the check, and a
        /// null or empty validator list passes.
        /// </summary>
        public bool IsValid(Agency agency, Simulation simulation)
        {
            if (GameStats.HasEntry("TutorialObjective", id)) //Only show each tutorial once, it won't change state again
                return false;
            
            if (validators != null)
            {
                foreach (var validator in validators)
                {
                    if (!validator.IsValid(agency, simulation, null))
                        return false;
                }
            }

            return true;
        }

        public bool IsComplete(Agency agency, Simulation simulation)
        {
            return IsComplete(agency, simulation, out _);
        }

        /// <summary>
        /// Every objective is evaluated even after one fails, so `completed` counts all finished
        /// objectives. For example, results true, false, true give completed = 2 and return false.
        /// A null or empty list returns true with completed = 0. Objectives are checked with their
        /// default null mission.
        /// </summary>
        public bool IsComplete(Agency agency, Simulation simulation, out int completed)
        {
            bool complete = true;
            completed = 0;
            if (objectives != null)
            {
                foreach (TutorialObjective objective in objectives)
                {
                    bool isComplete = objective.IsComplete(agency, simulation);
                    if (isComplete)
                        completed += 1;
                    complete &= isComplete;
                }
            }
            return complete;
        }

        /// <summary>
        /// The guard skips the write when the id is already recorded, so repeat calls leave
        /// GameStats unchanged.
        /// </summary>
        public void MarkAsComplete()
        {
            if (GameStats.HasEntry("TutorialObjective", id))
                return;
            
            GameStats.Set("TutorialObjective", id);
        }
        
        public TutorialObjective AddObjective()
        {
            // Creates an in-memory objective and appends it.
            TutorialObjective objective = CreateInstance(typeof(TutorialObjective)) as TutorialObjective;
            objectives.Add(objective);
            return objective;
        }

        public void RemoveObjective(TutorialObjective objective)
        {
            if (objectives.Contains(objective))
                objectives.Remove(objective);
        }
        
        public BaseTutorialValidation AddValidator(Type type)
        {
            BaseTutorialValidation validator = CreateInstance(type) as BaseTutorialValidation;
            validators.Add(validator);
            return validator;
        }

        public void RemoveValidator(BaseTutorialValidation validator)
        {
            if (validators.Contains(validator))
                validators.Remove(validator);
        }
    }
}
