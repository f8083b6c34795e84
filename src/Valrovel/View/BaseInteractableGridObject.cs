/*
 * Grid objects that broadcast changes through a single static event. Refresh passes the instance
 * itself to all subscribers, and Reset reruns validation.
 */
using UnityEngine;

namespace Valrovel.View
{
    public abstract class BaseInteractableGridObject : BaseGridObject
    {
        public delegate void OnBaseObjectUpdate(BaseInteractableGridObject baseObject);
        public static event OnBaseObjectUpdate onBaseInteractableUpdated = null;

        public static void RemoveAllListeners()
        {
            // Because the event is static, this removes subscribers registered through any
            // instance.
            onBaseInteractableUpdated = null;
        }

        public void Refresh()
        {
            if (onBaseInteractableUpdated != null)
                onBaseInteractableUpdated(this);
        }

        public virtual void Reset()
        {
            OnValidate();
        }
    }
}
