namespace Valrovel.View.Cinematics
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Animator float effect used for the mission end events. Uses the instantiate effect to get a reference to the model. Only plays for mission event references whose end reason is one of the valid types.
    /// </summary>
    public class CinematicAnimatorFloatEffect : CinematicEffect
    {
        /// <summary>
        /// The string key of the animator float.
        /// </summary>
        [SerializeField]
        private string animatorId;

        /// <summary>
        /// The animator float value.
        /// </summary>
        [SerializeField]
        private float animatorValue;

        /// <summary>
        /// The valid Mission.EndReason.Type results that should filter out playing this animation.
        /// </summary>
        [SerializeField]
        private Mission.EndReason.Type[] validTypesForMissionEndResult;

        /// <inheritdoc/>
        public override ETag Tag => ETag.AnimatorFloat;

        /// <inheritdoc/>
        public override bool IsLoading { get; protected set; }

        /// <inheritdoc />
        public override void Execute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false)
        {
            if (EventReference == CinematicValidator.TagToEventReference(CinematicValidator.ETag.Mission))
            {
                if (data.mission == null)
                {
                    Debug.LogError($"Mission is null");
                    return;
                }

                // Plays only when the mission's end reason type appears in the configured list; an
                // empty list means it never plays.
                if (Array.IndexOf(validTypesForMissionEndResult, data.mission.endReason.type) < 0)
                {
                    return;
                }

                if (TryGetInstantiateEffect(out var instantiateEffect))
                {
                    foreach (var model in instantiateEffect.GetInstances)
                    {
                        var animator = model.GetComponent<Animator>();
                        if (animator != null)
                        {
                            // wait for the model to be in position
                            this.Delay(3, () => animator.SetFloat(animatorId, animatorValue));
                        }
                    }
                }
            }
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            if (TryGetInstantiateEffect(out var instantiateEffect))
            {
                foreach (var model in instantiateEffect.GetInstances)
                {
                    var animator = model.GetComponent<Animator>();
                    if (animator != null)
                    {
                        // Resetting sets the float back to 0, so 0 must be the animator's resting
                        // value.
                        animator.SetFloat(animatorId, 0);
                    }
                }
            }
        }

        protected override IEnumerable<object> GetValidEventReferences()
        {
            yield return CinematicValidator.ETag.Mission;
        }

        private bool TryGetInstantiateEffect(out CinematicInstantiateEffect effect)
        {
            // The instantiate effect has to sit on the same GameObject; if it is missing, Execute
            // and Reset do nothing.
            effect = GetComponent<CinematicInstantiateEffect>();
            return effect != null;
        }
    }
}
