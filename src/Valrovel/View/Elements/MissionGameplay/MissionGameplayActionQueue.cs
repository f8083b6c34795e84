/*
 * Drives the on-screen action queue for one mission turn: a recharge counter with its divider,
 * pooled elements for queued actions, placeholder slots for unused and recharge actions, and
 * pooled elements for special resource modifiers after their own divider. All pooled elements
 * share queuedActionsParent, so sibling order sets the layout. Initialise must run first to build
 * the poolers. Setup hooks the simulation's resource-modifier callback, then runs PrepareForTurn
 * and, given saved data, Refresh. Refresh rebuilds the queue from an action history, and
 * MoveActionToCurrentAction builds the tween for each action as it is resolved, counting calls
 * until the next PrepareForTurn.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

using static Valrovel.Data;
using static Valrovel.Data.Payload;
using TMPro;

namespace Valrovel.View.Elements.MissionGameplay
{
    /// <summary>
    /// Lays out and animates the queue; every public method except Initialise relies on the poolers
    /// and screen that Initialise sets.
    /// </summary>
    public class MissionGameplayActionQueue : MonoBehaviour
    {
        [Header("Recharge")]
        [SerializeField] private CanvasGroup rechargeCg;
        [SerializeField] private TextSetter rechargeText;
        /// <summary>
        /// Its parent object is the divider that PrepareForTurn places directly after the recharge
        /// counter.
        /// </summary>
        [SerializeField] private Image rechargeDiv;
        [Header("Main Queue")]
        [SerializeField] private MissionGameplayQueuedActionElement queuedActionTemplate;
        /// <summary>
        /// Serves both empty action slots and the recharge placeholders, told apart by the first
        /// argument to SetResource.
        /// </summary>
        [SerializeField] private MissionGameplayQueuedActionElement unusedActionTemplate;
        [SerializeField] private RectTransform queuedActionsParent;
        [SerializeField] private MissionGameplayActionContainer actionContainer;
        [Header("Preview")]
        [SerializeField] private MissionGameplayActionElement queuedActionPreview;
        [SerializeField] private CanvasGroup actionPreviewCg;
        [SerializeField] private float previewTweenTime = 0.2f;
        [SerializeField] private Ease previewTweenEase = Ease.InOutQuad;
        [Header("Special Actions")]
        [FormerlySerializedAs("div")]
        [SerializeField] private Image specialDiv;
        [SerializeField] private MissionGameplayQueuedActionElement specialActionTemplate;

        /// <summary>
        /// All three poolers create elements under queuedActionsParent, so moving siblings reorders
        /// the visible queue.
        /// </summary>
        private SimplePooler<MissionGameplayQueuedActionElement> queuedActionsPooler;
        private SimplePooler<MissionGameplayQueuedActionElement> unusedActionsPooler;
        private MonoBehaviourPooler<MissionResourceModifier, MissionGameplayQueuedActionElement> specialActionsPooler;
        /// <summary>
        /// The element for the action being resolved; freed back to the global Pooler by
        /// ClearCurrentAction.
        /// </summary>
        private MissionGameplayQueuedActionElement current;
        private MissionGameplayScreen screen;
        private Tween previewTween;
        /// <summary>
        /// Last shown recharge number, used both to decide the scale bump and as the start of the
        /// count-down.
        /// </summary>
        private int rechargeValue;
        /// <summary>
        /// Sum of Power_Generation amounts from the latest Refresh.
        /// </summary>
        private int rechargeAmount;
        /// <summary>
        /// Counts MoveActionToCurrentAction calls since PrepareForTurn, which sets it back to zero.
        /// </summary>
        private int actionsProcessed = 0;

        public struct QueuedAction
        {
            public MissionAction action;
            /// <summary>
            /// Position of the action in the history list passed to Refresh.
            /// </summary>
            public int queueIndex;
        }

        public Vector3 CurrentActionPosition => actionContainer.CurrentActionPosition;
        /// <summary>
        /// Set only by Refresh.
        /// </summary>
        public List<QueuedAction> QueuedActions { get; private set; }
        public List<MissionResourceModifier> SpecialActions => specialActionsPooler.Shortcuts;
        public Dictionary<string, int> ModifiedResources { get; private set; }

        /// <summary>
        /// Each template is hidden after its pooler is built from it.
        /// </summary>
        public void Initialise(MissionGameplayScreen screen)
        {
            this.screen = screen;

            queuedActionsPooler = new SimplePooler<MissionGameplayQueuedActionElement>(queuedActionTemplate, queuedActionsParent);
            queuedActionTemplate.gameObject.SetActive(false);

            unusedActionsPooler = new SimplePooler<MissionGameplayQueuedActionElement>(unusedActionTemplate, queuedActionsParent);
            unusedActionTemplate.gameObject.SetActive(false);

            specialActionsPooler = new MonoBehaviourPooler<MissionResourceModifier, MissionGameplayQueuedActionElement>(specialActionTemplate, queuedActionsParent);
            specialActionTemplate.gameObject.SetActive(false);

            ModifiedResources = new Dictionary<string, int>();
        }

        public void Setup(MissionGameplaySimulation.GameplayData gameplayData = null)
        {
            // Assignment replaces any handler set by an earlier Setup call instead of adding a
            // second one.
            screen.MissionSim.onResourceModifierApplied = (type, resource, change) =>
            {
                if (type == MissionResourceModifier.Modifier.EType.Generating
                    || type == MissionResourceModifier.Modifier.EType.Decaying
                    || type == MissionResourceModifier.Modifier.EType.Ephemeral
                    || type == MissionResourceModifier.Modifier.EType.Fluctuating)
                {
                    // A second change to the same resource in one turn is added to the first.
                    // PrepareForTurn clears the dictionary at the start of each turn.
                    ModifiedResources[resource] = ModifiedResources.TryGetValue(resource, out int previous) ? previous + change : change;
                }
            };

            ClearCurrentAction();
            PrepareForTurn();
            // Without saved data the queue keeps only the unused slots and recharge counter set by
            // PrepareForTurn.
            if (gameplayData != null)
            {
                Refresh(gameplayData.actionsHistory.ToList());
            }
        }

        /// <summary>
        /// Resets per-turn state and lays the queue out as recharge counter, recharge divider,
        /// unused slots, then the special divider and special actions.
        /// </summary>
        public void PrepareForTurn()
        {
            actionsProcessed = 0;
            ModifiedResources.Clear();
            queuedActionsPooler.FreeAll();
            unusedActionsPooler.FreeAll();
            RefreshUnusedActions(0);

            // Special actions
            Transform specialDivRoot = specialDiv.transform.parent;
            // The divider may have been reparented into the current-action target by
            // MoveActionToCurrentAction, so it is brought back here.
            specialDivRoot.SetParent(queuedActionsParent);
            specialDivRoot.SetAsLastSibling();
            specialActionsPooler.Clear();
            // Special actions are rebuilt only when more than one turn remains.
            if (screen.MissionSim.TurnRemaining > 1)
            {
                RefreshSpecialActions();
            }
            // A zero-length fade sets alpha back to full at once, undoing the fade-out in
            // MoveActionToCurrentAction.
            specialDiv.DOFade(1f, 0f);
            // The special divider shows only if at least one special element was created.
            specialDiv.transform.parent.gameObject.SetActive(specialActionsPooler.Instances.Count > 0);

            // Recharge
            rechargeCg.gameObject.SetActive(true);
            rechargeCg.transform.SetParent(queuedActionsParent);
            // The counter goes first and its divider right after it, so the unused slots created
            // above sit after both.
            rechargeCg.transform.SetAsFirstSibling();

            Transform rechargeDivRoot = rechargeDiv.transform.parent;
            rechargeDivRoot.SetParent(queuedActionsParent);
            rechargeDivRoot.SetSiblingIndex(rechargeCg.transform.GetSiblingIndex() + 1);
            rechargeDivRoot.gameObject.SetActive(true);
            // Restores full alpha after a fade-out in MoveActionToCurrentAction or Refresh.
            rechargeDiv.DOFade(1f, 0f);

            SetRechargeValue(0);
        }

        /// <summary>
        /// Keeps one modifier per resource name, the first met across the current task's rules that
        /// has a Generating, Decaying, Ephemeral or Fluctuating entry; later modifiers for the same
        /// resource are skipped.
        /// </summary>
        private void RefreshSpecialActions()
        {
            Dictionary<string, MissionResourceModifier> generatingModifiers = new Dictionary<string, MissionResourceModifier>();
            foreach (MissionRule rule in screen.Mission.currentTask.GetMissionRules(screen.Mission))
            {
                foreach (MissionResourceModifier modifier in rule.resourceModifiers)
                {
                    if ((modifier.modifiers.Any(m => m.type == MissionResourceModifier.Modifier.EType.Generating
                        || m.type == MissionResourceModifier.Modifier.EType.Decaying
                        || m.type == MissionResourceModifier.Modifier.EType.Ephemeral
                        || m.type == MissionResourceModifier.Modifier.EType.Fluctuating))
                        && !generatingModifiers.ContainsKey(modifier.resourceName))
                    {
                        MissionResourceModifier.Modifier ephemeralModifier = Array.Find<MissionResourceModifier.Modifier>(modifier.modifiers, m => m.type == MissionResourceModifier.Modifier.EType.Ephemeral);
                        if (ephemeralModifier != null)
                        {
                            // The Ephemeral entry's amount is set to zero on the modifier object
                            // found in the rule before it is shown.
                            ephemeralModifier.amount = 0;
                        }
                        generatingModifiers.Add(modifier.resourceName, modifier);
                    }
                }
            }
            specialActionsPooler.SetActive(generatingModifiers.Values, false);
            // Each active special element is given the agency, the simulation and its modifier.
            specialActionsPooler.MapActive((mod, instance) => instance.SetResource(screen.agency, screen.MissionSim, mod));
        }

        /// <summary>
        /// Rebuilds the queue from an action history and sets the recharge total; in
        /// ActionResolution mode the first entry is the action being resolved.
        /// </summary>
        public void Refresh(List<MissionAction> actionHistory)
        {
            MissionGameplayScreen.Mode mode = screen.GetMode<MissionGameplayScreen.Mode>();

            ClearCurrentAction();
            unusedActionsPooler.FreeAll();
            queuedActionsPooler.FreeAll();

            QueuedActions = new List<QueuedAction>();
            rechargeAmount = 0;

            for (int i = 0; i < actionHistory.Count; i++)
            {
                // The first entry in ActionResolution goes to the current-action slot under
                // actionContainer.QueueParent, or only adds to the recharge total if it is
                // Power_Generation.
                if (mode == MissionGameplayScreen.Mode.ActionResolution && i == 0)
                {
                    if (actionHistory[i].name != "Power_Generation")
                    {
                        current = Pooler.instance.Get<MissionGameplayQueuedActionElement>(queuedActionTemplate, actionContainer.QueueParent, true, false);
                        SetQueuedAction(new QueuedAction { queueIndex = i, action = actionHistory[i] }, current);
                    }
                    else
                    {
                        rechargeAmount += actionHistory[i].resourcesTo[0].amount;
                    }
                }
                else
                {
                    QueuedAction queuedAction = new QueuedAction { queueIndex = i, action = actionHistory[i] };
                    if (actionHistory[i].name == "Power_Generation")
                    {
                        // Power_Generation entries become queue items only in ActionSelect mode,
                        // but always add their first resource amount to the recharge total.
                        if (mode == MissionGameplayScreen.Mode.ActionSelect)
                        {
                            QueuedActions.Insert(QueuedActions.Count, queuedAction);
                        }
                        rechargeAmount += actionHistory[i].resourcesTo[0].amount;
                    }
                    else
                    {
                        int lastRechargeIndex = QueuedActions.FindIndex(item => item.action.name == "Power_Generation");
                        // FindIndex returns at most Count - 1, so Mathf.Max always yields Count
                        // and the action is appended.
                        QueuedActions.Insert(Mathf.Max(QueuedActions.Count, lastRechargeIndex), queuedAction);
                    }
                }
            }

            // Example in ActionSelect with history A, Power_Generation giving 3, B: A and B fill
            // slots 0 and 1, queueSlot becomes 2, one recharge placeholder is added and the
            // counter shows x3.
            List<QueuedAction> rechargeActions = new List<QueuedAction>();
            int queueSlot = 0;

            // Move the real actions to the queue first
            foreach (QueuedAction queuedAction in QueuedActions)
            {
                if (queuedAction.action.name == "Power_Generation")
                {
                    rechargeActions.Add(queuedAction);
                }
                else
                {
                    MissionGameplayQueuedActionElement temp = queuedActionsPooler.Get();
                    SetQueuedAction(queuedAction, temp);
                    queueSlot++;
                }
            }

            if (mode == MissionGameplayScreen.Mode.ActionSelect)
            {
                // queueSlot is passed but not advanced, so the recharge placeholders below are
                // numbered from the same slot.
                RefreshUnusedActions(queueSlot);
            }
            else if (QueuedActions.Count == 0)
            {
                // With an empty queue outside ActionSelect, the special divider is hidden, and the
                // recharge divider too when no special elements exist.
                specialDiv.transform.parent.gameObject.SetActive(false);
                if (specialActionsPooler.Instances.Count == 0)
                {
                    rechargeDiv.DOFade(0f, 0f);
                }
            }

            // Put the recharge actions in their place
            foreach (QueuedAction queuedAction in rechargeActions)
            {
                unusedActionsPooler.Get().SetResource(true, queueSlot);
                queueSlot++;
            }

            // Moving the special divider and then each special element last keeps them after every
            // queued and recharge element.
            specialDiv.transform.parent.SetAsLastSibling();

            foreach (MissionGameplayQueuedActionElement specialInstance in specialActionsPooler.Instances)
            {
                specialInstance.transform.SetAsLastSibling();
            }

            SetRechargeValue(rechargeAmount);

            // Finalise action positions
            actionContainer.RefreshChildPositions();
            // Positions are refreshed only after all sibling moves above are done.
            screen.RefreshEndTurnInteraction();
        }

        /// <summary>
        /// Hides only the first special element; it stays in specialActionsPooler, and current is
        /// null afterwards either way.
        /// </summary>
        public void ClearCurrentSpecialAction()
        {
            current = specialActionsPooler.Instances.FirstOrDefault();
            if (current != null)
            {
                current.gameObject.SetActive(false);
                current = null;
            }
        }

        public void HideRecharge()
        {
            if (rechargeCg.gameObject.activeSelf)
            {
                // The counter is deactivated only once its fade has finished.
                rechargeCg.DOFade(0f, 0.1f).onComplete += () => rechargeCg.gameObject.SetActive(false);
            }
        }

        private void ClearCurrentAction()
        {
            if (current != null)
            {
                // current comes from the global Pooler, not queuedActionsPooler, so it is returned
                // there.
                Pooler.instance.Free(current, false, false);
                current = null;
            }
        }

        public void SetCurrentActionToFailing()
        {
            if (current != null)
            {
                current.IsFailing = true;
            }
        }

        /// <summary>
        /// Needs QueuedActions from an earlier Refresh; valid actions have their failing flag
        /// cleared and invalid ones set.
        /// </summary>
        public void RefreshQueuedActionStates()
        {
            queuedActionsPooler.ForEach((instance, index) =>
            {
                // The pooled index is used as an index into QueuedActions without the recharges,
                // because recharges get no instance in queuedActionsPooler.
                instance.IsFailing = !screen.IsActionValid(QueuedActions.Where(q => q.action.name != "Power_Generation").ElementAt(index).action);
            });
        }

        /// <summary>
        /// Example: going from 3 to 2 sets the text to x2, fades to full alpha and scales up to
        /// 1.05 then back to 1; setting the same value again skips the bump.
        /// </summary>
        private void SetRechargeValue(int value)
        {
            rechargeText.text = string.Format("x{0}", value);
            Sequence seq = DOTween.Sequence();
            seq.Join(rechargeCg.DOFade(value > 0 ? 1f : 0.5f, 0.1f));
            if (rechargeValue != value)
            {
                seq.Join(rechargeCg.transform.DOScale(1.05f, 0.1f));
                seq.Append(rechargeCg.transform.DOScale(1f, 0.1f));
            }
            rechargeValue = value;
        }

        public void DecrementRechargeValue()
        {
            StartCoroutine(DecrementRoutine());
        }

        /// <summary>
        /// The tick is 0.3 seconds divided by the start value, so the whole count-down lasts about
        /// 0.3 seconds; from 3 each step waits 0.1 seconds. At zero the float division gives
        /// infinity and the loop does not run.
        /// </summary>
        private IEnumerator DecrementRoutine()
        {
            float tick = 0.3f / rechargeValue;
            while (rechargeValue > 0)
            {
                SetRechargeValue((rechargeValue - 1));
                for (float timer = 0f; timer < tick; timer += Time.deltaTime)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Builds one sequence that clears dividers and hands the next action to actionContainer;
        /// returns null when the recharge divider is already hidden but the recharge total is above
        /// zero, so callers must check for null.
        /// </summary>
        public Tween MoveActionToCurrentAction()
        {
            Sequence seq = DOTween.Sequence();

            if (rechargeDiv.transform.parent.gameObject.activeSelf)
            {
                // The divider is reparented with world position kept, so it fades out in place
                // inside the current-action target.
                rechargeDiv.transform.parent.SetParent(actionContainer.CurrentActionTarget, true);

                Tweener rechargeDivFade = rechargeDiv.DOFade(0f, 0.1f);
                rechargeDivFade.onComplete += () => rechargeDiv.transform.parent.gameObject.SetActive(false);
                seq.Join(rechargeDivFade);
            }
            else if (rechargeAmount > 0)
            {
                return null;
            }

            // The special divider leaves the queue only when no unused or queued pooled elements
            // remain.
            if (unusedActionsPooler.Count + queuedActionsPooler.Count == 0
                && specialDiv.transform.parent.gameObject.activeSelf)
            {
                specialDiv.transform.parent.SetParent(actionContainer.CurrentActionTarget, true);

                Tweener specialFade = specialDiv.DOFade(0f, 0.1f);
                specialFade.onComplete += () => specialDiv.transform.parent.gameObject.SetActive(false);
                seq.Join(specialFade);
            }

            // On the first call of a turn with no recharge total the counter is faded out and the
            // container move is given 2 instead of 0.
            if (rechargeAmount == 0 && rechargeCg.gameObject.activeSelf && actionsProcessed == 0)
            {
                Tweener rechargeFade = rechargeCg.DOFade(0f, 0.1f);
                rechargeFade.onComplete += () => rechargeCg.gameObject.SetActive(false);
                seq.Join(rechargeFade);

                seq.Append(actionContainer.DOActionToCurrentAction(0f, 2));
            }
            else
            {
                // On later calls the counter is faded out if it is still visible.
                if (rechargeCg.gameObject.activeSelf && actionsProcessed > 0)
                {
                    Tweener rechargeFade = rechargeCg.DOFade(0f, 0.1f);
                    rechargeFade.onComplete += () => rechargeCg.gameObject.SetActive(false);
                    seq.Join(rechargeFade);
                }

                seq.Append(actionContainer.DOActionToCurrentAction(0f, 0));
            }

            actionsProcessed++;

            return seq;
        }

        public void RefreshQueuePositions()
        {
            actionContainer.RefreshChildPositions();
        }

        /// <summary>
        /// Fills a pooled element with its module's icon, background and hover preview; listeners
        /// are cleared first because pooled elements are reused and old handlers would otherwise
        /// pile up.
        /// </summary>
        private void SetQueuedAction(QueuedAction queuedAction, MissionGameplayQueuedActionElement element)
        {
            Module module = screen.MissionSim.Mission.GetModuleFromAction(queuedAction.action);

            // Set the module type icon and background
            if (ViewData.TryGetModuleTypeSprite(module.type, out Sprite moduleTypeSprite))
            {
                element.Icon = moduleTypeSprite;
            }
            else
            {
                Debug.LogWarning("[Mission Gameplay Screen] Module Type sprite not found!");
            }

            if (ViewData.TryGetModuleTypeBackgroundSprite(module.type, out Sprite moduleTypeBackgroundSprite))
            {
                element.IconBackgroundSprite = moduleTypeBackgroundSprite;
            }
            else
            {
                Debug.LogWarning("[Mission Gameplay Screen] Module Background sprite not found!");
            }

            element.onClicks.onHover.RemoveAllListeners();
            element.onClicks.onHover.AddListener(() =>
            {
                element.Highlighted = true;

                // moduleTypeSprite is the value captured when this element was set up.
                queuedActionPreview.ModuleIcon = moduleTypeSprite;
                if (ViewData.TryGetModuleTypeBackgroundColor(module.type, out Color moduleTypeColor))
                {
                    queuedActionPreview.ModuleIconBackgroundColor = moduleTypeColor;
                }
                else
                {
                    Debug.LogWarning("[Mission Gameplay Screen] Module Background color not found!");
                }
                queuedActionPreview.SetupActionResources(queuedAction.action, null, false);

                ShowActionPreview();
            });

            element.onClicks.onUnhover.RemoveAllListeners();
            element.onClicks.onUnhover.AddListener(() =>
            {
                element.Highlighted = false;

                HideActionPreview();
            });

            // Reused elements may carry a failing flag from an earlier action.
            element.IsFailing = false;
        }

        private void ShowActionPreview()
        {
            // Killing the running fade keeps quick hover changes from leaving two fades fighting
            // over alpha.
            previewTween?.Kill();
            previewTween = actionPreviewCg.DOFade(1f, previewTweenTime).SetEase(previewTweenEase);
        }

        public void HideActionPreview()
        {
            previewTween?.Kill();
            previewTween = actionPreviewCg.DOFade(0f, previewTweenTime).SetEase(previewTweenEase);
        }

        /// <summary>
        /// In ActionSelect the unused count is reset to the full action count first; in
        /// ActionResolution slot 0 is skipped because that action is the current one, and in other
        /// modes no slots are made.
        /// </summary>
        private void RefreshUnusedActions(int queued)
        {
            if (screen.GetMode<MissionGameplayScreen.Mode>() == MissionGameplayScreen.Mode.ActionSelect)
            {
                screen.MissionSim.CurrentUnusedActions = screen.MissionSim.CurrentActionCount;
            }

            List<QueuedAction> unusedActions = new List<QueuedAction>();
            for (int i = 0; i < screen.MissionSim.CurrentUnusedActions; i++)
            {
                if (screen.GetMode<MissionGameplayScreen.Mode>() == MissionGameplayScreen.Mode.ActionSelect
                    || screen.GetMode<MissionGameplayScreen.Mode>() == MissionGameplayScreen.Mode.ActionResolution && i > 0)
                {
                    unusedActions.Add(new QueuedAction { queueIndex = i });
                }
            }

            for (int i = 0; i < unusedActions.Count; i++)
            {
                // Slots are numbered after the queued ones; example: 4 unused with 2 queued gives
                // slots 2 to 5.
                unusedActionsPooler.Get().SetResource(false, i + queued);
            }
        }
    }
}
