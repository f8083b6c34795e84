/*
 * Builds and updates a two-row bar of resource elements for a mission. One row holds the current
 * task's target resources; the other holds starting resources that some action of an active
 * payload module reads or writes. Initialise must run before Setup. Setup clears both poolers,
 * sorts each list, drops "Heat" and "Drift" from the rows while still recording them in
 * ActiveResources, and fills the poolers with values from the simulation's current resources.
 * Refresh, the Set methods and IncrementResourceValue later change those existing elements in
 * place. Element screen positions are captured after a delay, and highlighted elements are handed
 * to a shared TweenSynchroniser so they animate as one.
 */
using Valrovel.Tutorial.Tooltips;
using static Valrovel.Data;
using static Valrovel.Data.Payload;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Valrovel.Data.MissionResourceModifier;

namespace Valrovel.View.Elements.MissionGameplay
{
    public class MissionGameplayResourcesBar : MonoBehaviour, IDataBinding<MissionGameplaySimulation>, IDataBinding<Agency>, IDataBinding<Mission>
    {
        [SerializeField] private Transform taskResourcesParent = default;
        [SerializeField] private Transform additionalResourcesParent = default;
        private MissionGameplayScreen screen;

        /// <summary>
        /// Each pooler maps a MissionResource key to the element built for it from the screen's
        /// template; the target row and the additional row each get their own parent transform.
        /// </summary>
        private MonoBehaviourPooler<MissionResource, MissionGameplayResourceElement> taskResourcesPooler;
        private MonoBehaviourPooler<MissionResource, MissionGameplayResourceElement> additionalResourcesPooler;

        /// <summary>
        /// Stays null until the first delayed callback from PopulateResourceTaskbarPositions has
        /// run, and is replaced by a new dictionary on each later call.
        /// </summary>
        private Dictionary<string, Vector3> resourcePositions;
        private TweenSynchroniser<MissionGameplayResourceElement> synchroniser;

        public List<MissionResource> TargetResources => taskResourcesPooler.Shortcuts;
        public List<MissionResource> AdditionalResources => additionalResourcesPooler.Shortcuts;
        /// <summary>
        /// Names recorded during Setup: every shown element's resource plus any "Heat" or "Drift"
        /// resource that was taken out of the rows.
        /// </summary>
        public List<string> ActiveResources { get; private set; }

        #region Initialisation

        public void Initialise(MissionGameplayScreen screen)
        {
            this.screen = screen;
            taskResourcesPooler = new MonoBehaviourPooler<MissionResource, MissionGameplayResourceElement>(screen.ResourceTemplate, taskResourcesParent);
            additionalResourcesPooler = new MonoBehaviourPooler<MissionResource, MissionGameplayResourceElement>(screen.ResourceTemplate, additionalResourcesParent);
            ActiveResources = new List<string>();
            synchroniser = new TweenSynchroniser<MissionGameplayResourceElement>();
        }

        /// <summary>
        /// Requires Initialise first. The old potential-highlight loop is stopped here so no tween
        /// keeps running on elements that the poolers are about to reuse.
        /// </summary>
        public void Setup()
        {
            taskResourcesPooler.Clear();
            additionalResourcesPooler.Clear();
            ActiveResources.Clear();
            ResetResourcePotentialAnimation();

            List<string> allActionResources = GetAllActionResources();

            //Setup targets
            List<MissionResource> targetResources = screen.MissionSim.GetActiveTargetResources()
                .OrderBy(r => string.Equals(r.Name, "crew", System.StringComparison.InvariantCultureIgnoreCase)).ThenBy(r => r.Name)
                .ToList();
            // "Heat" and "Drift" (exact, case-sensitive match) get no element but are still
            // recorded as active; the index steps back after RemoveAt so the entry that slid into
            // this slot is not skipped.
            for (int i = 0; i < targetResources.Count; ++i)
            {
                var resourceName = targetResources[i].Name;
                if (resourceName == "Heat" || resourceName == "Drift")
                {
                    ActiveResources.Add(resourceName);
                    targetResources.RemoveAt(i);
                    --i;
                }
            }
            taskResourcesPooler.SetActive(targetResources);
            taskResourcesPooler.MapActive((r, i) =>
            {
                ActiveResources.Add(r.name);
                i.Setup(GetResourceElementState(r, true), screen.MissionSim, this, r, GetCurrentResourceValue(r.Name));
                i.UpdateResourceColours(screen.MissionSim);
            });

            //Setup additionals
            List<MissionResource> additionalResources = screen.MissionSim.GetInitialResources()
                .OrderBy(r => string.Equals(r.Name, "crew", System.StringComparison.InvariantCultureIgnoreCase)).ThenBy(r => r.Name)
                .ToList();
            // An initial resource survives only if some module action uses it and it is not
            // already a target. For example, with targets [Fuel] and action resources [Fuel, Air],
            // an initial "Fuel" is removed and "Air" is kept.
            for (int i = 0; i < additionalResources.Count; ++i)
            {
                var resourceName = additionalResources[i].name;
                if (allActionResources.Any(x => x == resourceName) && targetResources.All(x => x.name != resourceName))
                {
                    if (resourceName == "Heat" || resourceName == "Drift")
                    {
                        ActiveResources.Add(resourceName);
                        additionalResources.RemoveAt(i);
                        --i;

                    }
                }
                else
                {
                    additionalResources.RemoveAt(i);
                    --i;
                }
            }
            additionalResourcesPooler.SetActive(additionalResources);
            additionalResourcesPooler.MapActive((r, i) =>
            {
                ActiveResources.Add(r.name);
                i.Setup(GetResourceElementState(r, false), screen.MissionSim, this, r, GetCurrentResourceValue(r.Name));
                i.UpdateResourceColours(screen.MissionSim);
            });

            // Positions can only be read once the freshly activated elements have been laid out,
            // so this runs last.
            PopulateResourceTaskbarPositions();
        }

        public void Refresh()
        {
            //Target Resources
            taskResourcesPooler.MapActive((r, i) =>
            {
                i.CurrentValue = GetCurrentResourceValue(r.Name);
                i.UpdateResourceColours(screen.MissionSim);
            });

            //Additional Resources
            additionalResourcesPooler.MapActive((r, i) =>
            {
                i.CurrentValue = GetCurrentResourceValue(r.Name);
                i.UpdateResourceColours(screen.MissionSim);
            });
        }

        /// <summary>
        /// Collects the names used by the actions of every active payload module, both inputs and
        /// outputs, keeping each name only once and in first-seen order.
        /// </summary>
        private List<string> GetAllActionResources()
        {
            List<string> resources = new List<string>();
            foreach (Module module in screen.MissionSim.GetActivePayloadModules())
            {
                foreach (MissionAction action in module.actions)
                {
                    foreach (var resourceFrom in action.resourcesFrom)
                        if (resources.All(x => x != resourceFrom.name))
                            resources.Add(resourceFrom.name);
                    foreach (var resourceTo in action.resourcesTo)
                        if (resources.All(x => x != resourceTo.name))
                            resources.Add(resourceTo.name);
                }
            }
            return resources;
        }

        /// <summary>
        /// For a target, Precision is checked before PrecisionRange, so a modifier holding both
        /// gives Exactly; a resource with no matching rule, or with neither type, gives Standard.
        /// Non-targets named "crew" or "radiation" (any case) get their own states, and everything
        /// else is NoTotal.
        /// </summary>
        private MissionGameplayResourceElement.State GetResourceElementState(MissionResource resource, bool isTarget)
        {
            if (isTarget)
            {
                if (UsedInMissionRule(resource, out MissionResourceModifier modifier))
                {
                    if (modifier.modifiers.Any(m => m.type == MissionResourceModifier.Modifier.EType.Precision))
                        return MissionGameplayResourceElement.State.Exactly;
                    if (modifier.modifiers.Any(m => m.type == MissionResourceModifier.Modifier.EType.PrecisionRange))
                        return MissionGameplayResourceElement.State.Range;
                }
                return MissionGameplayResourceElement.State.Standard;
            }
            else
            {
                if (string.Equals(resource.Name, "crew", System.StringComparison.OrdinalIgnoreCase))
                    return MissionGameplayResourceElement.State.Crew;
                if (string.Equals(resource.Name, "radiation", System.StringComparison.OrdinalIgnoreCase))
                    return MissionGameplayResourceElement.State.Radiation;
            }
            return MissionGameplayResourceElement.State.NoTotal;
        }

        /// <summary>
        /// Searches the current task's rules in order and returns the first modifier whose
        /// resourceName exactly matches; modifier stays null when the method returns false.
        /// </summary>
        public bool UsedInMissionRule(MissionResource resource, out MissionResourceModifier modifier)
        {
            modifier = null;
            foreach (MissionRule rule in screen.Mission.currentTask.GetMissionRules(screen.Mission))
                foreach (MissionResourceModifier resourceModifier in rule.resourceModifiers)
                    if (resourceModifier.resourceName == resource.Name)
                    {
                        modifier = resourceModifier;
                        return true;
                    }
            return false;
        }
        #endregion

        /// <summary>
        /// Rebuilds the name-to-position map from both rows after a delay of 1 on the coroutine
        /// singleton. Until that callback runs, lookups still see the previous map.
        /// </summary>
        public void PopulateResourceTaskbarPositions()
        {
            //Delay so it has time to pop up in the scene
            DelayExtension.Delay(CoroutineSingleton.instance, 1, () =>
            {
                resourcePositions = new Dictionary<string, Vector3>();

                //Targets
                foreach (MissionResource resource in taskResourcesPooler.Shortcuts)
                {
                    Vector3 resourcePosition = taskResourcesPooler.Get(resource).transform.position;
                    resourcePositions.Add(resource.name, resourcePosition);
                }
                //Additional
                foreach (MissionResource resource in additionalResourcesPooler.Shortcuts)
                {
                    Vector3 resourcePosition = additionalResourcesPooler.Get(resource).transform.position;
                    resourcePositions.Add(resource.name, resourcePosition);
                }
            });
        }

        /// <summary>
        /// Scans the map by name. When nothing matches it logs an error and returns false, with the
        /// position left at the zero vector.
        /// </summary>
        public bool TryGetResourceTaskPosition(MissionResource resourceFrom, out Vector3 resourcePosition)
        {
            resourcePosition = default;
            foreach (KeyValuePair<string, Vector3> pair in resourcePositions)
                if (pair.Key == resourceFrom.name)
                {
                    resourcePosition = pair.Value;
                    return true;
                }
            Debug.LogErrorFormat("[Mission Gameplay] Failed to find resource position for resource {0}", resourceFrom.name);
            return false;
        }

        /// <summary>
        /// Reads from GetCurrentResources(false); a resource that is not present reads as 0 rather
        /// than failing.
        /// </summary>
        public int GetCurrentResourceValue(string resourceName)
        {
            foreach (MissionResource resource in screen.MissionSim.GetCurrentResources(false))
                if (resource.Name == resourceName)
                    return resource.amount;
            return 0;
        }

        /// <summary>
        /// Unlike GetCurrentResourceValue this reads GetCurrentResources(true) and yields the
        /// type's default when no name matches.
        /// </summary>
        public MissionResource GetCurrentResource(string resourceName)
        {
            return screen.MissionSim.GetCurrentResources(true).FirstOrDefault(resource => resource.Name == resourceName);
        }

        /// <summary>
        /// For each name, the target row is searched first and the additional row only if nothing
        /// was found there, so a name is matched to at most one element. Unknown names are skipped,
        /// and a name listed twice adds its element twice. All matches go to the synchroniser in
        /// one call so they join a single sequence.
        /// </summary>
        public void SetResourceTextPotentialActive(List<string> resourceNames)
        {
            List<MissionGameplayResourceElement> tweenToActivate = new List<MissionGameplayResourceElement>();

            foreach (string actionResourceName in resourceNames)
            {
                bool found = false;
                //search task resources
                foreach (MissionResource resource in taskResourcesPooler.Shortcuts)
                {
                    if (resource.name == actionResourceName)
                    {
                        tweenToActivate.Add(taskResourcesPooler.Get(resource));
                        found = true;
                        break;
                    }

                }
                if (!found)
                {
                    //search additional resources
                    foreach (MissionResource resource in additionalResourcesPooler.Shortcuts)
                    {
                        if (resource.name == actionResourceName)
                        {
                            tweenToActivate.Add(additionalResourcesPooler.Get(resource));
                            found = true;
                            break;
                        }

                    }
                }
            }

            synchroniser.AddTweens(tweenToActivate.ToArray());
        }

        public void ResetResourcePotentialAnimation()
        {
            synchroniser.Reset();
        }

        /// <summary>
        /// Only the first matching element is bumped and recoloured, with target elements taking
        /// priority; a name found in neither row changes nothing.
        /// </summary>
        public void IncrementResourceValue(string resourceName)
        {
            //search task resources
            foreach (var resource in taskResourcesPooler.Shortcuts)
                if (resource.name == resourceName)
                {
                    var r = taskResourcesPooler.Get(resource);
                    r.IncrementCurrentValue();
                    r.UpdateResourceColours(screen.MissionSim);
                    return;
                }

            //search additional resources
            foreach (var resource in additionalResourcesPooler.Shortcuts)
                if (resource.name == resourceName)
                {
                    var r = additionalResourcesPooler.Get(resource);
                    r.IncrementCurrentValue();
                    r.UpdateResourceColours(screen.MissionSim);
                    return;
                }
        }

        /// <summary>
        /// Each target element takes the amount of the first same-named entry in the array. Array
        /// entries with no element are ignored, and elements with no entry keep their current
        /// value.
        /// </summary>
        public void SetTargetResources(MissionResource[] resources)
        {
            foreach (var resource in taskResourcesPooler.Shortcuts)
                foreach (var r in resources)
                    if (r.name == resource.name)
                    {
                        var resourceElement = taskResourcesPooler.Get(resource);
                        resourceElement.CurrentValue = r.amount;
                        resourceElement.UpdateResourceColours(screen.MissionSim);
                        break;
                    }
        }

        public void SetAdditionalResources(MissionResource[] resources)
        {
            foreach (var resource in additionalResourcesPooler.Shortcuts)
                foreach (var r in resources)
                    if (r.name == resource.name)
                    {
                        var resourceElement = additionalResourcesPooler.Get(resource);
                        resourceElement.CurrentValue = r.amount;
                        resourceElement.UpdateResourceColours(screen.MissionSim);
                        break;
                    }
        }

        /// <summary>
        /// Pulses only the target row, and appends each target name to ActiveResources again on
        /// every call.
        /// </summary>
        public void FinalTurnPulse(bool isResolutionPhase = false)
        {
            taskResourcesPooler.MapActive((r, i) =>
            {
                ActiveResources.Add(r.name);
                i.PulseResource(screen.MissionSim, isResolutionPhase);
            });
        }

        #region IDataBinding
        /// <summary>
        /// These bindings hand the screen's simulation, agency and mission to bound views; they
        /// depend on Initialise having stored the screen.
        /// </summary>
        MissionGameplaySimulation IDataBinding<MissionGameplaySimulation>.GetBinding() => screen.MissionSim;
        Agency IDataBinding<Agency>.GetBinding() => screen.agency;
        Mission IDataBinding<Mission>.GetBinding() => screen.Mission;
        #endregion
    }
}
