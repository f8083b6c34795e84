/*
 * Plays a changing set of element tweens together in one looping DOTween sequence. Newly added
 * tweens are queued: if no sequence exists one is built at once, otherwise the set is marked dirty
 * and swapped in when the current loop completes. Reset stops the loop and returns every active
 * element to rest.
 */
using DG.Tweening;
using System.Collections.Generic;

namespace Valrovel.View.Elements.MissionGameplay
{
    public class TweenSynchroniser<T> where T : ITweenSync
    {
        private readonly List<T> activeTweens = new List<T>();
        private readonly List<T> queuedTweens = new List<T>();

        private Sequence sequence;
        private bool isDirty;

        /// <summary>
        /// Queued tweens replace the active set instead of adding to it. If A is playing and B is
        /// added, only B plays after the next loop completes.
        /// </summary>
        public void AddTweens(params T[] newTweens)
        {
            queuedTweens.AddRange(newTweens);
            if (sequence == null)
                CreateNewSequence();
            else
                isDirty = true;
        }

        public void Reset()
        {
            if (sequence != null)
            {
                // Clearing the loop callback and completing before dropping the reference stops the
                // loop; the element tweens are then reset to their rest state.
                sequence.onComplete = null;
                sequence.Complete();
                sequence = null;
            }

            foreach (var tween in activeTweens)
                tween.ResetTween();

            activeTweens.Clear();
            queuedTweens.Clear();
            isDirty = false;
        }

        /// <summary>
        /// Active elements are reset before being dropped, and the queued ones are joined so they
        /// all start together. On each completion the sequence is either rebuilt from the queue, if
        /// tweens arrived meanwhile, or restarted to loop.
        /// </summary>
        private void CreateNewSequence()
        {
            foreach (var tween in activeTweens)
                tween.ResetTween();

            activeTweens.Clear();
            activeTweens.AddRange(queuedTweens);
            queuedTweens.Clear();

            if (activeTweens != null)
            {
                sequence = DOTween.Sequence();
                foreach (var tween in activeTweens)
                    if (tween != null)
                        sequence.Join(tween.GetTween());
                sequence.onComplete += () =>
                {
                    if (isDirty)
                        CreateNewSequence();
                    else
                        sequence.Restart();
                };
                isDirty = false;
            }
            else
            {
                if (sequence != null)
                {
                    sequence.Complete();
                    sequence = null;
                }
            }
        }
    }
}
