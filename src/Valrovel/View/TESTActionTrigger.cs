/*
 * Sends its configured UIAction to the given controller whenever Trigger is called.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class TESTActionTrigger : MonoBehaviour
    {
        public UIStateController controller;
        public UIAction action;

        public void Trigger()
        {
            this.controller.TriggerAction(this.action);
        }
    }
}
