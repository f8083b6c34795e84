/*
 * Builds a row of pooled phase stages for a mission, with a dash between neighbours, and tracks
 * which stage is selected. Stages call UpdateActiveInstance when their toggle turns on, which
 * stores CurrentIndex and raises OnActiveInstanceUpdate. IncrementActive and DecrementActive move
 * the selection by turning on a neighbouring stage's toggle, which reaches CurrentIndex through
 * that same callback. Set must run first so the stage array exists.
 */
using DG.Tweening.Plugins;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;


namespace Valrovel.View
{
    public class MissionScheduleView : MonoBehaviour
    {
        public delegate void ActiveInstanceUpdate(int activeInstance);
        public event ActiveInstanceUpdate OnActiveInstanceUpdate;


        [Header("Templates")]
        [SerializeField] RectTransform parent;
        [SerializeField] MissionScheduleViewStage phaseTemplate;
        [SerializeField] Image lineTemplate;
        [SerializeField] Image dashTemplate;
        
        public int CurrentIndex { get; private set; }

        readonly List<MonoBehaviour> pooledObjects = new List<MonoBehaviour>();

        MissionScheduleViewStage[] phaseElements;
        int phaseCount;
        bool initialised;

        /// <summary>
        /// The templates are hidden once so the originals never appear among the pooled copies.
        /// </summary>
        void Initialise()
        {
            if (initialised)
                return;

            phaseTemplate.gameObject.SetActive(false);
            lineTemplate.gameObject.SetActive(false);
            dashTemplate.gameObject.SetActive(false);
            initialised = true;
        }

        public void Set(Mission mission)
        {
            // Resetting to an empty array before the early returns means a hidden view leaves
            // Increment and Decrement with nothing to select.
            phaseCount = 0;
            CurrentIndex = 0;
            phaseElements = new MissionScheduleViewStage[phaseCount];
            
            if (mission == null)
            {
                gameObject.SetActive(false);
                return;
            }

            phaseCount = mission.template.phases.Length;
            phaseElements = new MissionScheduleViewStage[phaseCount];

            if (phaseCount == 0)
            {
                gameObject.SetActive(false);
                return;
            }


            Initialise();
            ReleaseAll();
            // A dash comes before every stage except the first, so three phases give stage, dash,
            // stage, dash, stage.
            for (int i = 0; i < phaseCount; ++i)
            {
                if (i > 0)
                    Get(dashTemplate);

                var phaseElement = Get(phaseTemplate);
                phaseElements[i] = phaseElement;
                // A phase counts as complete when the mission has moved past it or has succeeded,
                // e.g. current phase 2 marks phases 0 and 1 complete.
                phaseElement.Set(this, i, mission.currentPhaseIndex > i || mission.IsSuccess);
            }

            CurrentIndex = 0;

            // A single-phase mission hides the schedule.
            if (phaseElements.Length > 1)
                gameObject.SetActive(true);
            else
                gameObject.SetActive(false);

            if (gameObject.activeSelf)
            {
                // The first stage is turned on after a delay through the coroutine helper; turning
                // it on reports index 0 back through the stage callback, which raises the update
                // event.
                MonoBehaviourSingleton<CoroutineSingleton>.instance
                        .Delay(1, () =>
                        {
                            phaseElements[CurrentIndex].SetToggle(true);
                        });
            }

        }



        public void UpdateActiveInstance(int index)
        {
            CurrentIndex = index;
            OnActiveInstanceUpdate?.Invoke(index);
        }

        public void IncrementActive()
        {
            var newIndex = CurrentIndex + 1;

            // Nothing happens past the last stage; the highlight sound plays only when the last
            // input was not the mouse.
            if (newIndex < phaseElements.Length)
            {
                phaseElements[newIndex].SetToggle(true);

                if(!ActiveInputDeviceTracker.LastSourceWasMouse)
                    AudioManager.Instance.Play(AudioClipId.UI_SFX_Highlight);
            }
        }

        public void DecrementActive()
        {
            var newIndex = CurrentIndex - 1;


            if (newIndex >= 0)
            {
                phaseElements[newIndex].SetToggle(true);

                if (!ActiveInputDeviceTracker.LastSourceWasMouse)
                    AudioManager.Instance.Play(AudioClipId.UI_SFX_Highlight);
            }
        }

        /// <summary>
        /// Each instance is recorded so ReleaseAll can return it to the shared pooler on the next
        /// Set.
        /// </summary>
        T Get<T>(T template) where T : MonoBehaviour
        {
            var instance = Singleton<Pooler>.instance.Get(template, parent);
            pooledObjects.Add(instance);
            return instance;
        }

        void ReleaseAll()
        {
            foreach (var pooledObject in pooledObjects)
                Singleton<Pooler>.instance.Free(pooledObject);
            
            pooledObjects.Clear();
        }
    }
}
