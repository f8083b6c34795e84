/*
 * Ties an audio clip to this object's active state: enabling starts the clip with a fade-in unless
 * it is already playing, and disabling stops it with a fade-out.
 */
using Valrovel.Common;
using UnityEngine;

namespace Valrovel.Common
{
    public class PlayAudioClipOnEnable : MonoBehaviour
    {
        public AudioClipId clip;
        public float fadeIn = 2f;
        public float fadeOut = 2f;

        private void OnEnable()
        {
            AudioManager.Instance.PlayIfNotPlaying(
                clip, fadeIn, false);
        }

        private void OnDisable()
        {
            AudioManager.Instance.Stop(
                clip, fadeOut);
        }
    }
}
