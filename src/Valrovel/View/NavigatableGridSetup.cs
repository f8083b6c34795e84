/*
 * Turns inspector settings into a NavigatableGrid: Finalise builds the grid with the requested
 * shortcut and instance types from the serialized fields. It forwards the grid's navigate and
 * confirm events to this component's UnityEvents and stores the grid's movement methods. Up, Down,
 * Left, Right and Confirm can then be wired to UI events or input. Finalise must run before those
 * methods, because they call the stored delegates.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;
using System;

namespace Valrovel.View
{
    public class NavigatableGridSetup : MonoBehaviour
    {
        /// <summary>
        /// Serializable subclass so the events can be assigned in the inspector.
        /// </summary>
        [Serializable]
        public class Event : UnityEvent { }

        [SerializeField] GameObject prefab;
        [SerializeField] Transform parent;
        [Space]
        [SerializeField] GridLayoutGroup layoutGroup;
        [SerializeField] bool looping;
        [SerializeField] bool autoSelectFirst = true;

        [Header("Auto-Scrolling")]
        [SerializeField] ScrollRect scrollRect;
        [SerializeField] ScrollRectTweener scrollRectTweener;


        [Space]
        public Event onNavigate;
        public Event onConfirm;

        Action NavigateUp;
        Action NavigateDown;
        Action NavigateLeft;
        Action NavigateRight;
        Action NavigateConfirm;

        public NavigatableGrid<TShortcut, TInstance> Finalise<TShortcut, TInstance>() where TInstance : MonoBehaviour
        {
            var grid = new NavigatableGrid<TShortcut, TInstance>();
            // The prefab must carry a TInstance component. The caller still has to call Initialise
            // on the returned grid before filling it.
            grid.Setup(
                prefab.GetComponent<TInstance>(),
                parent,
                layoutGroup,
                scrollRect,
                scrollRectTweener,
                looping,
                autoSelectFirst);

            // These subscriptions also give the grid's onNavigate and onConfirm the handler they
            // need before Select or Confirm run.
            grid.onNavigate += () => onNavigate.Invoke();
            grid.onConfirm += () => onConfirm.Invoke();

            NavigateUp = grid.Up;
            NavigateDown = grid.Down;
            NavigateLeft = grid.Left;
            NavigateRight = grid.Right;
            // Calling Finalise again points these buttons at the newest grid.
            NavigateConfirm = grid.Confirm;

            return grid;
        }

        public void Up()
        {
            NavigateUp();
        }

        public void Down()
        {
            NavigateDown();
        }

        public void Left()
        {
            NavigateLeft();
        }

        public void Right()
        {
            NavigateRight();
        }

        public void Confirm()
        {
            NavigateConfirm();
        }
    }
}
