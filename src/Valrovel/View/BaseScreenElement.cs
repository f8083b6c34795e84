/*
 * Gives base-screen UI elements the BaseScreen, looked up on each access, the client's simulation,
 * and an overridable SetActive that toggles the GameObject.
 */
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.View
{
    public class BaseScreenElement : ScreenElement
    {
        protected BaseScreen Screen { get { return ClientViewer.GetViewElement<BaseScreen>(); } }
        protected Simulation Simulation { get { return client.simulation; } }


        public virtual void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
    }
}
