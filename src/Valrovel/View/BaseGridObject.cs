/*
 * Places objects on an integer grid. The transform's local x and z map to integer coordinates, and
 * its local y euler angle maps to a rotation; the setters write these values back into the
 * transform. OnValidate snaps the transform to these values, comparing them against last-seen
 * values that are serialized but hidden in the inspector. It runs only when a scene can be
 * resolved.
 */
using Valrovel.Common.Utilities;
using UnityEngine;

using System.Collections.Generic;

namespace Valrovel.View
{
    public abstract class BaseGridObject : BaseObject
    {
        [SerializeField,HideInInspector]
        private IntVector2 lastCoordinates = default;
        [SerializeField,HideInInspector]
        private int lastAngle = default;
        [SerializeField, HideInInspector]
        private Vector3 lastPosition = default;
        [SerializeField, HideInInspector]
        private Vector3 lastRotation = default;

        /// <summary>
        /// Caches the FindObjectOfType result. It is used only when no screen is available.
        /// </summary>
        private BaseScene scene;

        public abstract IEnumerable<IntVector2> Cells { get; }

        public BaseScene Scene
        {
            get
            {
                // The screen's scene takes priority. The lookup is repeated whenever the cached
                // object is missing or has been destroyed.
                if (Screen)
                    return Screen.Scene;

                if (!scene)
                    scene = FindObjectOfType<BaseScene>();

                return scene;
            }
        }

        public BaseScreen Screen
        {
            get
            {
                // Without a Controller instance this returns null, so Scene falls back to
                // searching the loaded objects.
                if (Controller.Instance)
                    return ClientViewer.GetViewElement<BaseScreen>();

                return null;
            }
        }

        public virtual IntVector2 Coordinates
        {
            get
            {
                Vector3 current = transform.localPosition;
                return new IntVector2(MathUtility.RoundToInt(current.x), MathUtility.RoundToInt(current.z));
            }
            set
            {
                // Only x and z are replaced; the current height is kept.
                transform.localPosition = new Vector3(value.x, transform.localPosition.y, value.y);
            }
        }

        public virtual int Rotation
        {
            get
            {
                return MathUtility.RoundToNearestInt(transform.localEulerAngles.y, 90);
            }
            set
            {
                // Only the y angle changes, and x and z are preserved.
                transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, MathUtility.Modulo(value, 360), transform.localEulerAngles.z);
            }
        }

        public virtual void OnValidate()
        {
            if (!Scene)
                return;

            // Coordinates are rounded from the transform, so any difference from the last
            // validation writes the rounded values back and snaps x and z.
            if (Coordinates != lastCoordinates)
            {
                transform.localPosition = new Vector3(Coordinates.x, transform.localPosition.y, Coordinates.y);
            }

            if (Rotation != lastAngle)
            {
                transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, Rotation, transform.localEulerAngles.z);
            }

            // A moved position since the last validation is re-snapped through the Coordinates
            // setter.
            if (Vector3.Distance(transform.localPosition, lastPosition) > Mathf.Epsilon)
            {
                Coordinates = new IntVector2(MathUtility.RoundToInt(transform.localPosition.x), MathUtility.RoundToInt(transform.localPosition.z));
            }

            if (Vector3.Distance(transform.localEulerAngles, lastRotation) > Mathf.Epsilon)
            {
                Rotation = MathUtility.RoundToNearestInt(transform.localEulerAngles.y, 90);
            }

            // The snapped values are recorded only after every adjustment, so the next validation
            // reacts only to new edits.
            lastCoordinates = Coordinates;
            lastAngle = Rotation;
            lastRotation = transform.localEulerAngles;
            lastPosition = transform.localPosition;
        }
    }
}
