/*
 * A tutorial objective holds a description localisation tag and a list of validators. It reports
 * completion by combining the validators' results with either AND or OR. Validators are created as
 * ScriptableObject instances of a given type and appended to the list.
 */
using System;
using System.Collections.Generic;
using Valrovel.Tutorial.Validation;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.Tutorial.Objectives
{
    [Serializable]
    public class TutorialObjective : ScriptableObject
    {
        [Header("Localisations"), Tooltip("The localisation tag to be used for the popup's description")]
        public string descriptionTag;

        [Header("Validation"), Tooltip("The validation required for this popup element")]
        public List<BaseTutorialValidation> validators = new List<BaseTutorialValidation>();
        
        [Tooltip("The kind of validation we want to perform on the list of validators")]
        public EValidation validation;

        public enum EValidation
        {
            AND,
            OR
        }
        
        /// <summary>
        /// Every validator is evaluated, with no early exit. With AND, the result starts true and
        /// stays true only if all pass. With OR, it starts false and turns true if any passes. For
        /// example, results true and false give false under AND and true under OR. An empty list
        /// gives true under AND and false under OR, and a null list returns true.
        /// </summary>
        public bool IsComplete(Agency agency, Simulation simulation, Mission mission = null)
        {
            if (validators != null)
            {
                bool complete = true;
                if (validation == EValidation.AND)
                {
                    foreach (var validator in validators)
                    {
                        complete &= validator.IsValid(agency, simulation, mission);
                    }
                }
                else
                {
                    complete = false;
                    foreach (var validator in validators)
                    {
                        complete |= validator.IsValid(agency, simulation, mission);
                    }
                }

                return complete;
            }

            return true;
        }

        public BaseTutorialValidation AddValidator(Type type)
        {
            // CreateInstance makes an in-memory instance of the given type; the `as` cast yields
            // null when that type is not a BaseTutorialValidation.
            BaseTutorialValidation validator = CreateInstance(type) as BaseTutorialValidation;
            validators.Add(validator);
            return validator;
        }

        public void RemoveValidator(BaseTutorialValidation validator)
        {
            // List.Remove drops only the first matching entry if the validator was added more than
            // once.
            if (validators.Contains(validator))
                validators.Remove(validator);
        }
    }
}
