/*
 * An abstract MonoBehaviour whose subclasses export and restore their state as IBaseData.
 */
using UnityEngine;

namespace Valrovel.View
{
    public abstract class BaseObject : MonoBehaviour
    {
        public abstract IBaseData GetData();

        public abstract void SetData(IBaseData data);
        public virtual void Initialise()
        {
        }
    }
}
