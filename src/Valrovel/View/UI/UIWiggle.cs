using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Rocks the object back and forth about z while active, to draw the eye.
    /// </summary>
    public class UIWiggle : MonoBehaviour
    {
        [SerializeField] private float angle = 5f;
        [SerializeField] private float speed = 20f;

        private bool active;

        public bool Active
        {
            get => active;
            set
            {
                active = value;
                if (!active)
                {
                    transform.localRotation = Quaternion.identity;
                }
            }
        }

        private void Update()
        {
            if (active)
            {
                transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(Time.unscaledTime * speed) * angle);
            }
        }
    }
}
