/*
 * Base for a sidebar to-do button whose subclasses decide its state from the mission and react to
 * clicks. SetMission asks GetState for the state, rebinds the click listener, applies the state's
 * object mapping, and then calls OnSetState so the subclass can adjust its own display. Clicks
 * reach OnClick only when the button was in the Available state at the time SetMission ran.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public abstract class MissionSidebarToDoButton : ScreenElement<MissionSidebarScreen>
    {
        public enum EState
        {
            Locked,
            Available,
            Active,
            Hidden,
        }
        
        [Serializable]
        private struct StateMapping
        {
            public MissionSidebarToDoButton.EState state;
            public GameObject[] stateObjects;
        }
        
        [SerializeField] private MissionSidebarToDoButton.StateMapping[] stateMapper = new MissionSidebarToDoButton.StateMapping[0];
        [SerializeField] private TextSetter activeText;
        [SerializeField] private Button button;
        
        public void SetMission(Mission mission)
        {
            // The state is computed once and captured by the listener, so the click check uses the
            // state from the most recent SetMission call rather than a live value.
            MissionSidebarToDoButton.EState state = GetState(mission);
            if (button)
            {
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    if (state == MissionSidebarToDoButton.EState.Available)
                    {
                        OnClick(mission);
                    }
                });
            }

            SetState(state);
            OnSetState(mission, state);
        }

        private void SetState(MissionSidebarToDoButton.EState state)
        {
            // Hidden deactivates the whole button, and the mapping below is still applied to its
            // child objects.
            gameObject.SetActive(state != MissionSidebarToDoButton.EState.Hidden); 
            
            foreach (MissionSidebarToDoButton.StateMapping mapping in stateMapper)
            {
                // Objects mapped to other states are switched off. An object listed under several
                // states ends with whatever the last matching entry set.
                bool isActive = state == mapping.state;
                foreach (GameObject stateObject in mapping.stateObjects)
                {
                    stateObject.SetActive(isActive);
                }
            }
        }
        
        public void SetActiveText(string text)
        {
            if (activeText)
            {
                activeText.text = text;
            }
        }
        
        public abstract MissionSidebarToDoButton.EState GetState(Mission mission);
        public abstract void OnSetState(Mission mission, MissionSidebarToDoButton.EState state);
        public abstract void OnClick(Mission mission);
    }
}
