/*
 * Plays the agency's liftoff countdown clip once, when the tracked transform rises above a height
 * chosen by the size of the launch cinematic. A latch stops replays. Enabling clears it, and
 * disabling stops the clip and clears it, so each enable can trigger once.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class LaunchLiftoffAudioTrigger : MonoBehaviour
    {
        public Transform targetTransform;

        /// <summary>
        /// World-space Y heights that the target must exceed, one per cinematic size.
        /// </summary>
        public float minHeightForSmall = 20f;
        public float minHeightForMedium = 20f;
        public float minHeightForLarge = 64f;


        private Agency.Type agencyType;
        private CinematicBinding.Type cinematicBindingType;

        /// <summary>
        /// Set once the clip starts, so Update plays it only once per enable or Setup.
        /// </summary>
        private bool triggered;

        public void Setup(Agency agency, CinematicBinding.Type cinematicBindingType)
        {
            // A null agency only sets the type to None and returns. The cinematic type and latch
            // keep earlier values, but with no clip Update never plays and OnDisable stops
            // nothing.
            if (agency == null)
            {
                agencyType = Agency.Type.None;
                return;
            }
            agencyType = agency.type;
            this.cinematicBindingType = cinematicBindingType;
            this.triggered = false;
        }

        public void Update()
        {
            if (targetTransform == null || triggered) return;

            float minHeight = GetMinHeight();
            AudioClipId clipId = GetClipId();

            // Example: a Medium cinematic with the target at y = 25 plays, since 25 > 20. A Large
            // one waits until y > 64. The check is strict, so exactly 64 does not play.
            if (targetTransform.position.y > minHeight && clipId != AudioClipId.None)
            {
                AudioManager.Instance.PlayIfNotPlaying(clipId, 0f, false);
                triggered = true;
            }
        }

        private float GetMinHeight()
        {
            switch (cinematicBindingType)
            {
                case CinematicBinding.Type.Earth_Launch_Success_Small:
                case CinematicBinding.Type.Earth_Launch_Failure_Small:
                case CinematicBinding.Type.Earth_Launch_Intro_Small:
                    return minHeightForSmall;

                case CinematicBinding.Type.Earth_Launch_Success_Medium:
                case CinematicBinding.Type.Earth_Launch_Failure_Medium:
                case CinematicBinding.Type.Earth_Launch_Intro_Medium:
                    return minHeightForMedium;

                case CinematicBinding.Type.Earth_Launch_Success_Large:
                case CinematicBinding.Type.Earth_Launch_Failure_Large:
                case CinematicBinding.Type.Earth_Launch_Intro_Large:
                    return minHeightForLarge;
                // Cinematic types not listed here use the large threshold.
                default:
                    return minHeightForLarge;
            }
        }

        private AudioClipId GetClipId()
        {
            switch (agencyType)
            {
                case Agency.Type.None:      return AudioClipId.None;
                case Agency.Type.USA:       return AudioClipId.Countdown_USA_Liftoff;
                case Agency.Type.Russia:    return AudioClipId.Countdown_RUS_Liftoff;
                case Agency.Type.Europe:    return AudioClipId.Countdown_ESA_Liftoff;
                case Agency.Type.China:     return AudioClipId.Countdown_CNA_Liftoff;
                case Agency.Type.Japan:     return AudioClipId.Countdown_JAP_Liftoff;
            }
            // Agency types with no case here get no clip.
            return AudioClipId.None;
        }

        public void OnEnable()
        {
            // Reset trigger state when re-enabled
            triggered = false;
        }

        public void OnDisable()
        {
            // With no agency clip there is nothing to stop, and the latch stays as it is.
            if (GetClipId() == AudioClipId.None)
            {
                return;
            }

            AudioManager.Instance.Stop(GetClipId(), 0f);
            triggered = false;
        }
    }
}
