/*
 * Shows one mission module: its icon and name, a pooled list of action elements, and a reliability
 * bar split into critical, neutral and positive spans. SetupModule stores the module, refills the
 * action pooler and wires each action element's click and hover events. Those handlers queue
 * actions on MissionGameplayScreen, drive this module's animator and redraw the reliability bar.
 * Disabled states are written by coroutines started on the screen's controller, each waiting until
 * its action's animator is initialised. SetSelected drives the same hover handlers from code, so
 * it only works for actions passed to the latest SetupModule.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using static Valrovel.Data.Payload;


namespace Valrovel.View
{
    using static Valrovel.Data;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using Valrovel.Tutorial.Tooltips;
    using Model = Valrovel.Model;

    public class MissionGameplayModuleElement : MonoBehaviour, IDataBinding<Module>
    {
        [Header("Animator")]
        [SerializeField] Animator animator;

        [Header("Module Type")]
        [SerializeField] private Image moduleIcon;
        [SerializeField] private Image moduleBlurBackground;
        [SerializeField] private Image moduleBackground;
        [SerializeField] private AutoLocalise moduleName;
        
        [Header("Actions")] 
        [SerializeField] private MissionGameplayActionElement actionTemplate;
        [SerializeField] private Transform actionsParent;

        [Header("Reliability")] 
        [SerializeField] private Image fillImage;
        [SerializeField] private TextSetter percentageTextSetter;

        [SerializeField] private TextSetter positivePercentageText;
        [SerializeField] private TextSetter criticalPercentageText;

        [SerializeField] private RectTransform NeutralMarker;
        [SerializeField] private RectTransform PositiveMarker;

        [Header("Blocked Action Message")] [SerializeField]
        private AutoLocalise blockedMessageText;

        [Header("Dark Mode")]
        [SerializeField] private UIDarkMode reliabilityDarkMode;

        /// <summary>
        /// True while one of this module's actions is hovered; the hover handlers set and clear it.
        /// </summary>
        [HideInInspector] public bool SelectedHighlight = false;

        Module module;
        string missionBackgroundId;

        /// <summary>
        /// Backing value for ReliabilityPercentage, a fraction where 1 means 100%.
        /// </summary>
        float _ReliabilityPercentage;

        public Sprite Icon 
        { 
            set 
            {
                moduleIcon.sprite = value;
            } 
        }

        public Sprite IconBackgroundSprite
        {
            set { moduleBackground.sprite = value; }
        }

        public string NameModule 
        { 
            set 
            {
                moduleName.tag = value;
            } 
        }

        public bool Highlighted
        {
            set { animator.SetBool("Highlighted", value); }
        }
        public bool DisabledAction
        {
            set { animator.SetBool("DisabledAction", value); }
        }

        /// <summary>
        /// Formats as a whole percent, e.g. 0.87 shows 87%. The text is written before the stored
        /// value changes.
        /// </summary>
        public float ReliabilityPercentage
        {
            get { return _ReliabilityPercentage; }
            set
            {
                percentageTextSetter.text = $"{value:0%}";
                _ReliabilityPercentage = value;
            }
        }

        private MissionGameplayScreen screen => ClientViewer.GetViewElement<MissionGameplayScreen>();

        MonoBehaviourPooler<MissionAction, MissionGameplayActionElement> actionsPooler;

        public void SetupModule(Module module, MissionAction[] actions)
        {
            this.module = module;
            // Passes ActionsCleanup to the pooler as its cleanup, which clears each action
            // element's resource poolers.
            actionsPooler = actionsPooler ?? new MonoBehaviourPooler<MissionAction, MissionGameplayActionElement>(actionTemplate, actionsParent, cleanup: ActionsCleanup);
            actionsPooler.Clear();
            actionTemplate.gameObject.SetActive(false);

            // Each action gets one element, which the pooler later finds by action for
            // SetSelected.
            actionsPooler.SetActive(actions);
            actionsPooler.MapActive(SetupActions);

            reliabilityDarkMode.SetDarkMode(screen.EnableDarkMode());
        }

        /// <summary>
        /// Re-evaluates only the disabled state of each active action; listeners and resources stay
        /// as they were set up.
        /// </summary>
        public void RefreshActions()
        {
            actionsPooler.MapActive(RefreshAction);
        }
        
        private void RefreshAction(MissionAction action, MissionGameplayActionElement element)
        {
            // Runs on the screen's controller, so that component owns the coroutine rather than
            // this element.
            screen.controller.StartCoroutine(SetDisabledState(action, element));
        }

        /// <summary>
        /// Invokes the same handlers as pointer hover, so highlight, sound and the reliability
        /// refresh all happen. action must be one passed to the latest SetupModule.
        /// </summary>
        public void SetSelected(MissionAction action, bool highlight)
        {
            MissionGameplayActionElement element = actionsPooler.Get(action);

            if(highlight)
            {
                element.onClicks.onHover.Invoke();
            }
            else
            {
                element.onClicks.onUnhover.Invoke();
            }
        }

        private void SetupActions(MissionAction action, MissionGameplayActionElement element)
        {
            // SetupActionResources, called right after, sets the label tag again from action.name,
            // and that later value is the one kept.
            element.Name = "Action: " + action.name;
            element.SetupActionResources(action);
            
            // Read once here and captured by the hover handler, so a later change is only seen
            // after the next SetupModule.
            bool disabledByEvent = screen.MissionSim.IsActionDisabledDueToLaunchEvent(action);

            // The module has one blocked message, so every qualifying action writes it and the
            // last one set up wins. The turns variable is always 1.
            if (disabledByEvent && screen.MissionSim.TryGetActiveLaunchEvent(out var @event) && @event.eventDatas != null && @event.eventDatas.Count > 0)
            {
                blockedMessageText.tag = @event.isFirstTurnOnly ? "Mission_Gameplay_Module_Disabled_Action_Turns" : "Mission_Gameplay_Module_Disabled_Action_Task";
                blockedMessageText.variables.Set("turns", 1, "event", ScriptableObjectSingleton<Localisation>.instance.Localise(@event.id));
            }
            
            // Pooled elements are reused across setups, so old listeners are removed before new
            // ones are added. Otherwise one click would queue the action several times.
            element.onClicks.onRepeatClick.RemoveAllListeners();
            element.onClicks.onRepeatClick.AddListener(() =>
            {
                // Checked at click time rather than at setup, so the outcome follows the current
                // queue.
                if (screen.CanQueueAction(action, false))
                {
                    screen.AddAction(action);
                    AudioManager.Instance.Play(AudioClipId.SFX_ActionSuccess);
                }
                else
                {
                    AudioManager.Instance.Play(AudioClipId.SFX_GenericError);
                }
            });

            element.onClicks.onHover.RemoveAllListeners();
            element.onClicks.onHover.AddListener(() =>
            {
                AudioManager.Instance.Play(AudioClipId.UI_SFX_Highlight);
                element.highlighted = true;
                // Shows the module's disabled-action look only when the launch event blocks this
                // action.
                DisabledAction = disabledByEvent;
                Highlighted = true;
                SelectedHighlight = true;

                SetReliabilityBar();
            });

            element.onClicks.onUnhover.RemoveAllListeners();
            element.onClicks.onUnhover.AddListener(() =>
            {
                element.highlighted = false;
                DisabledAction = false;
                Highlighted = false;
                SelectedHighlight = false;
            });

            element.DarkMode = screen.EnableDarkMode();

            // The disabled flag is deferred to a coroutine, so it is written only once the
            // element's animator is ready for it.
            screen.controller.StartCoroutine(SetDisabledState(action, element));
        }

        /// <summary>
        /// Polls once per frame until the animator is ready, then marks the element disabled when
        /// the screen refuses to queue the action. With an animator that never initialises, it
        /// keeps waiting.
        /// </summary>
        IEnumerator SetDisabledState(MissionAction action, MissionGameplayActionElement element)
        {
            while (!element.isAnimatorInitialised)
            {
                yield return null;
            }

            element.disabled = !screen.CanQueueAction(action, true);
        }

        public void ClearPooler()
        {
            actionsPooler?.Clear();
        }
        
        /// <summary>
        /// Pooler cleanup hook that clears the element's in and out resource icons.
        /// </summary>
        private void ActionsCleanup(MissionAction action, MissionGameplayActionElement element)
        {
            element.ClearPooler();
        }

        /// <summary>
        /// Lays out the reliability bar from two fractions. calcDrop is the rule's base
        /// positive-event chance plus agency trait values plus each PositiveEvents astronaut trait
        /// divided by 100, and percentage is one minus that, clamped. calcCritical is one minus
        /// payload reliability over 100. For example, base 0.1 and one astronaut trait of 20 give
        /// calcDrop 0.3 and percentage 0.7, and reliability 80 gives calcCritical 0.2.
        /// </summary>
        public void SetReliabilityBar()
        {
            percentageTextSetter.text = $"{ReliabilityPercentage:0%}";

            float calcDrop = Data.instance.rules.missionGameplayRules.positiveEventOccurrence;
            foreach (var trait in screen.agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.PositiveMissionEventChance))
            {
                calcDrop += trait.value;
            }

            foreach (var astronaut in screen.Mission.astronauts)
            {
                if (astronaut.Trait.Type == Model.AstronautTraits.AstronautTrait.EffectType.PositiveEvents)
                {
                    calcDrop += (astronaut.Trait.Value / 100f);
                }
            }

            float percentage = Mathf.Clamp01(1 - calcDrop);

            float calcCritical = Mathf.Clamp01(1 - screen.MissionSim.GetPayloadReliability() / 100f);

            // When the critical span reaches past the positive boundary, the positive share
            // shrinks to what is left. For example, reliability 20 gives calcCritical 0.8, above
            // 0.7, so calcDrop becomes 0.2.
            if (calcCritical > percentage)
            {
                calcDrop = 1 - calcCritical;
                Debug.Log($"_{calcDrop}");
            }

            // Equal min and max x with the pivot at zero puts each marker's left edge at that
            // fraction of the bar width, anchored over the full height. In the first example, the
            // neutral marker sits at 0.2 and the positive marker at 0.7.
            Vector2 NeutralMarkerAnchorMin = new Vector2(calcCritical, 0);
            Vector2 NeutralMarkerAnchorMax = new Vector2(calcCritical, 1);
            NeutralMarker.anchorMin = NeutralMarkerAnchorMin; NeutralMarker.anchorMax = NeutralMarkerAnchorMax;
            NeutralMarker.pivot = new Vector2(0, 0);

            // Max keeps the positive marker at or to the right of the neutral one.
            Vector2 PositiveMarkerAnchorMin = new Vector2(Mathf.Max(percentage, calcCritical), 0);
            Vector2 PositiveMarkerAnchorMax = new Vector2(Mathf.Max(percentage, calcCritical), 1);
            PositiveMarker.anchorMin = PositiveMarkerAnchorMin; PositiveMarker.anchorMax = PositiveMarkerAnchorMax;
            PositiveMarker.pivot = new Vector2(0, 0);


            // The fill material gets the same two boundaries as the markers.
            fillImage.material.SetFloat("_Range2", calcCritical);
            fillImage.material.SetFloat("_Range3", Mathf.Max(percentage, calcCritical));

            // The first example shows 30% and 20%; the second shows 20% and 80%.
            positivePercentageText.text = $"{Mathf.Clamp01(calcDrop):0%}";
            criticalPercentageText.text = $"{Mathf.Clamp01(calcCritical):0%}";
        }

        ///////// IDATABINDING IMPLEMENTATION
        Module IDataBinding<Module>.GetBinding()
        {
            // Null until SetupModule has run.
            return this.module;
        }
    }
}
