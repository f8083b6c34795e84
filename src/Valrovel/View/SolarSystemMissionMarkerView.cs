/*
 * A screen-space marker for missions on a planetary body. Setters forward to an animator, a
 * localised name label, a mission count text and a UIFollowTransform. The background can be
 * rotated about z. SetState shows each mapped group of objects only when its mission state
 * matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class SolarSystemMissionMarkerView : MonoBehaviour
    {
        [System.Serializable]
        private struct MissionStateMapper
        {
            public SolarSystemScene.PlanetaryBodyData.MissionState missionState;
            public GameObject[] activeObjects;
        }
        [SerializeField] private Animator animator = null;
        [SerializeField] private AutoLocalise nameAutoLocalise = null;
        [SerializeField] private UIFollowTransform uiFollowTransform = null;
        // marker
        [SerializeField] private Transform markerBackgroundParent = null;
        [SerializeField] private Image markerMissionIcon = null;
        [SerializeField] private TextSetter multipleMissionsText = null;
        [Space]
        [SerializeField] private MissionStateMapper[] missionStateMappers = default;

        private Dictionary<SolarSystemScene.PlanetaryBodyData.MissionState, Sprite> iconLookup;

        public bool isAnimatorInitialised => animator.isInitialized;

        /// <summary>
        /// These setters write straight through to the referenced components.
        /// </summary>
        public string nameTag { set => nameAutoLocalise.tag = value; }
        public int numberOfMissionsText { set => multipleMissionsText.text = value.ToString(); }
        public bool numberOfMissionsTextActive { set => multipleMissionsText.gameObject.SetActive(value); }
        public Transform target { get => uiFollowTransform.target; set => uiFollowTransform.target = value; }
        public bool followTransformActive { get => uiFollowTransform.enabled; set => uiFollowTransform.enabled = value; }
        public UIFollowTransform followTransform => uiFollowTransform;
        /// <summary>
        /// Angle in degrees, positive rotates the image counterclockwise. 
        /// </summary>
        /// <param name="rotation">The reference rotation as euler angles.</param>
        public void SetImageRotation(float rotation)
        {
            // Changes only the world z euler angle; x and y are kept.
            var rotationAngles = markerBackgroundParent.eulerAngles;
            rotationAngles.z = rotation;
            markerBackgroundParent.eulerAngles = rotationAngles;
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void SetState(SolarSystemScene.PlanetaryBodyData.MissionState missionState)
        {
            // While the marker is inactive, SetState does nothing, so a state set during that time
            // is not applied.
            if (gameObject.activeSelf)
            {
                foreach (var mapper in missionStateMappers)
                {
                    foreach (var go in mapper.activeObjects)
                    {
                        // An object listed under several states ends with the value set by the
                        // last mapper in the array.
                        go.SetActive(missionState == mapper.missionState);
                    }
                }
            }
        }
    }
}
