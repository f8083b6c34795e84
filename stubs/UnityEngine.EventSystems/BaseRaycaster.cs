// Stand-in for the Unity engine (UnityEngine.EventSystems): the base of the components that find what a pointer is over.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Raycasters.Contains(this))
                s_Raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }

        public abstract Camera eventCamera { get; }

        public virtual int sortOrderPriority { get { return int.MinValue; } }

        public virtual int renderOrderPriority { get { return int.MinValue; } }

        // The raycaster of the outermost canvas above this one, or this one.
        public BaseRaycaster rootRaycaster
        {
            get
            {
                BaseRaycaster root = this;
                Transform parent = transform.parent;
                while (parent != null)
                {
                    BaseRaycaster found = parent.GetComponent<BaseRaycaster>();
                    if (found != null)
                        root = found;
                    parent = parent.parent;
                }
                return root;
            }
        }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
