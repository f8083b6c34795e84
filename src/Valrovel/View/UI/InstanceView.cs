using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// A view of one item: SetConfig(item) keeps the item in config and redraws the view from it.
    /// </summary>
    public abstract class InstanceView<T> : MonoBehaviour
    {
        protected T config;

        public void SetConfig(T config)
        {
            this.config = config;
            Configure();
        }

        protected abstract void Configure();
    }
}
