using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View.Launch
{
    public abstract class LaunchConditionListener : MonoBehaviour
    {
        /// <summary>
        /// Shared by every listener, so one Set call updates all enabled instances.
        /// </summary>
        private static readonly HashSet<LaunchConditionListener> listeners = new HashSet<LaunchConditionListener>();
        
        // Launch conditions state is not kept on hand by default, so this will cache the state being shown
        private static Model.LaunchConditions.LaunchConditions.State lastState;

        // This should be implemented as just UI enable/disable. Any complex things should be handled elsewhere.
        public abstract void OnConditionsSet(Model.LaunchConditions.LaunchConditions.State state);

        public static void Set(Model.LaunchConditions.LaunchConditions.State state)
        {
            foreach (var listener in listeners)
            {
                listener.OnConditionsSet(state);
            }

            // Cached after notifying, so listeners enabled later start from the most recent state.
            lastState = state;
        }
        
        protected virtual void OnEnable()
        {
            listeners.Add(this);
            // Shows the cached state at once on enable; before any Set it is the default value of
            // State.
            OnConditionsSet(lastState);
        }

        protected virtual void OnDisable()
        {
            listeners.Remove(this);
        }
    }
}
