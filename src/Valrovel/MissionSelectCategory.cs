/*
 * Mission select category holding its animator, mission holder and filter flags.
 */
using UnityEngine;

namespace Valrovel
{
    public class MissionSelectCategory : MonoBehaviour
    {
        public Animator animator;

        [SerializeField]
        private int era;

        public bool requestMissions;
        public bool diplomaticMissions;
        public bool isEmpty;

        public int Era
        {
            // Era is exposed zero-based, so a serialized era of 1 reads as 0.
            get { return era - 1; }
        }

        public Transform missionHolder;

    }
}
