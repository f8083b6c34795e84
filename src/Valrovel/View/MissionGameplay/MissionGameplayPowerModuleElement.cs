/*
 * Drives a mission screen's power generation button. It builds an action that yields one unit of
 * Power for each recharge entry named power. When the button is clicked, it queues that action on
 * the screen, and it passes the hover and disabled states to an animator. Initialise must run
 * before RefreshAction or any click, because both use the screen and the action it sets.
 */
using System.Collections;
using System.Linq;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.View.MissionGameplay
{
    public class MissionGameplayPowerModuleElement : MonoBehaviour
    {
        [Header("Animator")]
        [SerializeField] private Animator animator;

        [Header("Actions")]
        [SerializeField] private MissionGameplayActionElement powerAction;

        private MissionGameplayScreen screen;

        private MissionAction action;
        private bool initialised;

        private static readonly int disabledAction = Animator.StringToHash("DisabledAction");
        private static readonly int highlighted = Animator.StringToHash("Highlighted");

        private bool Highlighted
        {
            set => animator.SetBool(highlighted, value);
        }

        private bool DisabledAction
        {
            set => animator.SetBool(disabledAction, value);
        }

        public void Initialise(MissionGameplayScreen screen)
        {
            // Listeners are attached only on the first call, so repeated initialisation does not
            // stack them. They read the screen and action fields, so they always use the latest
            // values.
            if (!initialised)
            {
                SetupAction();
                initialised = true;
            }

            this.screen = screen;

            var charge = screen.MissionSim.GetRechargeActionAmount();
            // Counts recharge entries whose name equals power, ignoring case; two such entries
            // give an action that produces 2 Power.
            var power = charge.Count(x => string.Equals(x.name, "power", System.StringComparison.OrdinalIgnoreCase));


            action = new MissionAction
            {
                name = "Power_Generation",
                resourcesFrom = new MissionResource[] { },
                resourcesTo = new MissionResource[] { new MissionResource("Power", power) },
                customEvents = new MissionEvent[] { }
            };

            powerAction.SetupActionResources(action);
            powerAction.gameObject.SetActive(true);
        }

        private void SetupAction()
        {
            powerAction.onClicks.onRepeatClick.AddListener(() =>
            {
                // A click queues the action only if the screen accepts it, and plays a success or
                // an error sound either way.
                if (screen.CanQueueAction(action))
                {
                    screen.AddAction(action);
                    AudioManager.Instance.Play(AudioClipId.SFX_ActionSuccess);
                }
                else
                {
                    AudioManager.Instance.Play(AudioClipId.SFX_GenericError);
                }
            });

            powerAction.onClicks.onHover.AddListener(() =>
            {
                AudioManager.Instance.Play(AudioClipId.UI_SFX_Highlight);
                powerAction.highlighted = true;
                Highlighted = true;
            });

            powerAction.onClicks.onUnhover.AddListener(() =>
            {
                powerAction.highlighted = false;
                // Leaving the button also clears the animator's disabled-action flag.
                DisabledAction = false;
                Highlighted = false;
            });
        }

        public void RefreshAction()
        {
            // The coroutine runs on the screen's controller, not on this component.
            screen.controller.StartCoroutine(SetDisabledState(action));
        }

        private IEnumerator SetDisabledState(MissionAction action)
        {
            while (!powerAction.isAnimatorInitialised) yield return null;
            powerAction.disabled = !screen.CanQueueAction(action, true);
        }
    }
}
