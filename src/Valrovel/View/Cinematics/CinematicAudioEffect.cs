namespace Valrovel.View.Cinematics
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Base effect class for supporting audio clips.
    /// </summary>
    public class CinematicAudioEffect : CinematicEffect
    {
        /// <summary>
        /// An array of looping audio clip ids for the effect.
        /// </summary>
        [SerializeField]
        private AudioClipId[] audioClipIds;

        /// <summary>
        /// Instances owned by this effect.
        /// </summary>
        private List<GameObject> instances = new List<GameObject>();

        /// <summary>
        /// Audio clip ids that are currently playing.
        /// </summary>
        private HashSet<AudioClipId> audioClipIdsActive = new HashSet<AudioClipId>();

        /// <inheritdoc/>
        public override ETag Tag => ETag.Audio;

        /// <inheritdoc/>
        protected override IEnumerable<object> GetValidEventReferences()
        {
            yield return NoneTag;
            yield return CinematicBindingTag;
            yield return CinematicValidator.ETag.Payload;
            yield return CinematicValidator.ETag.Vehicle;
            yield return CinematicValidator.ETag.Planet;
        }

        /// <inheritdoc/>
        public override bool IsLoading { get; protected set; }

        /// <inheritdoc/>
        public override void Reset()
        {
            if (audioClipIds != null)
            {
                foreach (var audioClipId in audioClipIds)
                {
                    // Only clips this effect started are stopped, with a fade of 2, which leaves
                    // clips started elsewhere playing.
                    if (audioClipIdsActive.Contains(audioClipId))
                    {
                        AudioManager.Instance.Stop(audioClipId, 2F);
                        audioClipIdsActive.Remove(audioClipId);
                    }
                }
            }
        }

        /// <inheritdoc/>
        public override void Execute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false)
        {
            // Each Execute plays every clip again; the set is a HashSet, so one Reset stops each
            // clip id once.
            foreach (var audioClipId in audioClipIds)
            {
                AudioManager.Instance.Play(audioClipId);
                audioClipIdsActive.Add(audioClipId);
            }
        }
    }
}
