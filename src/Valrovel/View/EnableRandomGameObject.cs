/*
 * Shows one weather object to match the launch conditions: heavyRainObject for a Terrible state,
 * lightRainObject for Bad, and a random entry of nonRainObjects for any other state. Every object
 * is switched off before each choice and again when the component is disabled, so an earlier
 * choice does not stay visible. While isEnabled is false, condition changes are ignored and the
 * current objects stay as they are.
 */
using Valrovel.View.Launch;
using Valrovel.Model.LaunchConditions;
using UnityEngine;

namespace Valrovel.View
{
    public class EnableRandomGameObject : LaunchConditionListener
    {
        [SerializeField] private bool isEnabled = true;
        [SerializeField] private GameObject heavyRainObject;
        [SerializeField] private GameObject lightRainObject;
        [SerializeField] private GameObject[] nonRainObjects;

        public override void OnConditionsSet(Model.LaunchConditions.LaunchConditions.State state)
        {
            if (!isEnabled) return;

            DisableObjects();

            switch(state)
            {
                case Model.LaunchConditions.LaunchConditions.State.Terrible:
                    heavyRainObject.SetActive(true);
                    break;
                case Model.LaunchConditions.LaunchConditions.State.Bad:
                    lightRainObject.SetActive(true);
                    break;
                default:
                    // The int overload of Random.Range excludes its upper bound, so with three
                    // entries the index is 0, 1 or 2.
                    nonRainObjects[Random.Range(0, nonRainObjects.Length)].SetActive(true);
                    break;
            }
        }

        private void DisableObjects()
        {
            // Unity's bool conversion skips objects that are unassigned or destroyed.
            if(heavyRainObject)
            {
                heavyRainObject.SetActive(false);
            }

            if(lightRainObject)
            {
                lightRainObject.SetActive(false);
            }

            foreach(GameObject obj in nonRainObjects)
            {
                if(obj)
                {
                    obj.SetActive(false);
                }            
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            DisableObjects();
        }
    }
}
