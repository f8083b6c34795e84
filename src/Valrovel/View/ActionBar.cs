/*
 * Shows a bar of the actions relevant to the current UI view state, one pooled ActionBarAction per
 * action. Start builds the pool from the prefab, hides the prefab and subscribes Refresh to the
 * controller's state-change event. Refresh drops actions whose names are in the hidden set and
 * then marks each active item locked or not from the locked set. SetHidden and SetLocked replace
 * their sets wholesale and refresh at once, so callers pass the full list each time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    public class ActionBar : MonoBehaviour
    {
        [SerializeField] private UIViewElement element;
        [SerializeField] private ActionBarAction actionPrefab;
        [SerializeField] private RectTransform actionParent;

        /// <summary>
        /// Created in Start, so it is null until then and Refresh returns early if called sooner.
        /// </summary>
        private MonoBehaviourPooler<UIViewState.RelevantAction, ActionBarAction> actions;

        /// <summary>
        /// Both sets hold action names as strings, matched against RelevantAction.action.
        /// </summary>
        private HashSet<string> locked = new HashSet<string>();
        private HashSet<string> hidden = new HashSet<string>();

        private void Start()
        {
            this.actions = new MonoBehaviourPooler<UIViewState.RelevantAction, ActionBarAction>(
                actionPrefab,
                actionParent,
                (a, p) => p.SetAction(a)
            );
            // The prefab sits under actionParent as a template and is hidden so it never shows as
            // a bar entry.
            this.actionPrefab.gameObject.SetActive(false);

            if (this.element != null)
            {
                this.element.controller.OnStateChanging += (UIViewState state) => this.Refresh();
            }

            // Fills the bar once at start, since the state-change event only fires on later
            // changes.
            Refresh();
        }

        public void Refresh()
        {
            if (this.element == null || this.element.controller == null || this.element.controller.state == null || this.actions == null)
            {
                return;
            }

            // Hidden actions are filtered out before pooling, so they get no item at all instead
            // of a hidden one.
            this.actions.SetActive(
                this.element.controller.state.relevantActions.Where(a => !this.hidden.Contains(a.action)),
                false
            );

            // Lock state is applied after activation so that every item now in use is updated.
            this.actions.MapActive(this.RefreshAction);
        }

        private void RefreshAction(UIViewState.RelevantAction relevantAction, ActionBarAction actionBarAction)
        {
            // Skips items that are pooled but not shown in the hierarchy.
            if (!actionBarAction.gameObject.activeInHierarchy)
            {
                return;
            }

            actionBarAction.locked = this.locked.Contains(relevantAction.action);
        }

        /// <summary>
        /// Each argument is turned into a string with ToString, so enum values match by their
        /// member name. Calling it with no arguments clears the set and shows every relevant
        /// action.
        /// </summary>
        public void SetHidden(params object[] actions)
        {
            this.hidden.Clear();
            this.hidden.UnionWith(actions.Select(a => a.ToString()));
            this.Refresh();
        }

        /// <summary>
        /// Same replace-then-refresh pattern as SetHidden. A locked action stays visible but its
        /// animator gets Disabled set.
        /// </summary>
        public void SetLocked(params object[] actions)
        {
            this.locked.Clear();
            this.locked.UnionWith(actions.Select(a => a.ToString()));
            this.Refresh();
        }
    }
}
