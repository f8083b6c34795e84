using InControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// One row of the keybindings list: up to two keyboard keys (main and alt) shared by one or
    /// more UI actions, which must all carry identical bindings.
    /// </summary>
    public class OptionsScreenKeybinding : OptionsScreenInteractable
    {
        private enum EResponse
        {
            Waiting,
            Success,
            Reject
        }

        /// <summary>
        /// Every row that passed Setup, used to detect keys already bound elsewhere and to find the
        /// row that owns a conflicting key.
        /// </summary>
        private static HashSet<OptionsScreenKeybinding> activeKeybindings = new HashSet<OptionsScreenKeybinding>();

        [SerializeField]
        [Space]
        private OptionsScreenKeybindingToggle mainToggle;
        [SerializeField]
        private OptionsScreenKeybindingToggle altToggle;

        // Internal Runtime Data
        private OptionsScreen screen;
        private UIActionSet actionSet; // The set of actions this keybinding is from
        private Key[] keys; // The keys bound to this keybinding
        private UIAction[] actions; // The actions which use this keybinding

        // Rebind
        private EResponse response;

        /// <summary>
        /// Filter handed to the action set while listening for a new key; false makes the rebind go
        /// through the rejection path.
        /// </summary>
        public static bool IsKeybindingPermitted(BindingSource bindingSource)
        {
            // Only allow keyboard for now
            KeyBindingSource keyboardSource = bindingSource as KeyBindingSource;
            if (keyboardSource == null)
            {
                return false;
            }

            // Extract the key
            Key key = keyboardSource.Control.GetInclude(0);

            // If this is a hardcoded key always accept it, as it will always override any configurable ones
            if (Array.IndexOf(RebindableActionSets.NonRebindableKeys, key) >= 0)
            {
                return true;
            }

            // Otherwise, this is a rebindable key so only accept it if no existing keybindings are using it
            bool isBoundElsewhere = false;
            // Scans every active row, including this one, so pressing a key this row already holds
            // is also treated as bound elsewhere.
            foreach (var existingKeybinding in activeKeybindings)
            {
                foreach (var existingKey in existingKeybinding.keys)
                {
                    if (key == existingKey)
                    {
                        isBoundElsewhere = true;
                        break;
                    }
                }
            }

            return !isBoundElsewhere;
        }

        /// <summary>
        /// Rows whose actions fail CompareCombinedActions are hidden and never join
        /// activeKeybindings, so they take no part in conflict checks.
        /// </summary>
        public void Setup(OptionsScreen screen, ToggleGroup toggleGroup, UIActionSet actionSet, params UIAction[] actions)
        {
            this.screen = screen;
            this.actionSet = actionSet;
            this.actions = actions;

            if (actionSet == null)
            {
                Debug.LogError("No action set given", gameObject);
                gameObject.SetActive(false);
                return;
            }

            // CompareCombinedActions also fills keys, which InitialiseToggles and
            // RefreshKeybindingToggles read.
            if (!CompareCombinedActions())
            {
                gameObject.SetActive(false);
                return;
            }

            activeKeybindings.Add(this);
            InitialiseToggles(toggleGroup);
            RefreshKeybindingToggles();
        }

        private void InitialiseToggles(ToggleGroup toggleGroup)
        {
            mainToggle.Initialise(this, toggleGroup, 0);
            altToggle.Initialise(this, toggleGroup, 1);
        }

        /// <summary>
        /// keyIndex is 0 for the main toggle and 1 for the alt toggle; an empty slot adds a binding
        /// instead of replacing one.
        /// </summary>
        public void RebindKey(int keyIndex)
        {
            // Does this entry already have a binding?
            Key key = keys[keyIndex];
            // Reset before listening so exactly one of the accepted or rejected callbacks is acted
            // on for this attempt.
            response = EResponse.Waiting;
            if (key != Key.None)
            {
                actionSet.RebindButton(ActionsAsObjects(), key, OnBindingAccepted, OnBindingRejected, IsKeybindingPermitted);
            }
            else
            {
                actionSet.AddNewBinding(ActionsAsObjects(), OnBindingAccepted, OnBindingRejected, IsKeybindingPermitted);
            }
        }

        public void RemoveKeybinding(int keyIndex)
        {
            Key key = keys[keyIndex];
            RemoveKeybinding(key);
        }

        private void RemoveKeybinding(Key key)
        {
            actionSet.RemoveBinding(ActionsAsObjects(), key, BindingRefreshAndReserialise);
        }

        /// <summary>
        /// Cancels using the first action only; all actions in the row are expected to hold the
        /// same bindings.
        /// </summary>
        public void CancelRebind()
        {
            actionSet.CancelRebind(actions[0]);
        }

        /// <summary>
        /// A later accept after a reject means the two callbacks disagreed, so the row falls back
        /// to defaults instead of keeping a half-applied state.
        /// </summary>
        private void OnBindingAccepted(PlayerAction action, BindingSource source)
        {
            switch (response)
            {
                case EResponse.Reject:
                    RestoreDefault();
                    Debug.LogError("Mismatch on responses, bindings will not be correct");
                    break;
                case EResponse.Waiting:
                    response = EResponse.Success;
                    RefreshAfterRebind(action, source);
                    break;
                case EResponse.Success:
                    break;
                default:
                    Debug.LogError("Unsupported response state");
                    break;
            }
        }

        /// <summary>
        /// Mirror of OnBindingAccepted: a reject after a success restores defaults, and repeat
        /// rejects are ignored.
        /// </summary>
        private void OnBindingRejected(PlayerAction action, BindingSource source, BindingSourceRejectionType rej)
        {
            switch (response)
            {
                case EResponse.Success:
                    RestoreDefault();
                    Debug.LogError("Mismatch on responses, bindings will not be correct");
                    break;
                case EResponse.Waiting:
                    // Would have preferred this not to be a pop up, hhowever there was an issue with navigation where choosing the new
                    // keybinding which been rejected would get confused over which controller it should be with. This would happen when
                    // choosing a keybinding that this will now override, and double tapping the accept. The first tap would lose the focus
                    // on this options screen entry and get replaced, and the second tap would 'confirm' the new replaced selection
                    Debug.LogError($"Binding Rejected Due to: {rej}");
                    // Only a duplicate key offers to take the key from the row that holds it;
                    // other rejection types just end the rebind.
                    if (rej == BindingSourceRejectionType.DuplicateBindingOnActionSet)
                    {
                        KeyBindingSource keyboardSource = (KeyBindingSource)source;
                        Key key = keyboardSource.Control.GetInclude(0);
                        OptionsScreenKeybinding duplicate = activeKeybindings.FirstOrDefault(kb => kb.HasKey(key));
                        // The toggles are still on at this point, so the one that is on says which
                        // slot receives the key; they are switched off afterwards.
                        if (duplicate != null)
                        {
                            ShowOverwriteConfirmationPopup(mainToggle.IsOn ? 0 : 1, source, duplicate);
                        }
                    }

                    response = EResponse.Reject;

                    // Toggle off both of these, such that the glyphs are unselected
                    mainToggle.IsOn = false;
                    altToggle.IsOn = false;
                    break;
                case EResponse.Reject:
                    break;
                default:
                    Debug.LogError("Unsupported response state");
                    break;
            }
        }

        private bool HasKey(Key otherKey)
        {
            return keys.Any(key => key == otherKey);
        }

        /// <summary>
        /// Confirming moves the pressed key from the row in current to this row's slot keyIndex.
        /// </summary>
        private void ShowOverwriteConfirmationPopup(int keyIndex, BindingSource source, OptionsScreenKeybinding current)
        {
            var popup = screen.ShowConfirmationPopup("Options_Keybindings_Conflict_Title",
                                                     "Options_Keybindings_Conflict_Description",
                                                     "Options_Keybindings_Conflict_Option_Cancel",
                                                     "Options_Keybindings_Conflict_Option_Accept",
                                                     () =>
                                                     {
                                                         OverwriteBinding(keyIndex, source, current);
                                                     });

            // Glyph lookup tags take the form "KBAM_" plus the key name, matching
            // OptionsScreenKeybindingToggle.Refresh.
            string nameTag = $"KBAM_{UIActionSet.CachedToString(source.Name)}";
            string tmpKey = ScriptableObjectSingleton<InputNameToGlyphMapping>.instance.GetTMPGlyph(nameTag);

            string tmpGlyph = $"<sprite name=\"{tmpKey}\">";

            popup.variables.Set("key", tmpGlyph, "action", ScriptableObjectSingleton<Localisation>.instance.Localise(current.textOptionName.tag));
        }

        /// <summary>
        /// The old owner drops the key first so the replacement does not collide with it; both rows
        /// then re-read and save their keys.
        /// </summary>
        private void OverwriteBinding(int keyIndex, BindingSource source, OptionsScreenKeybinding current)
        {
            KeyBindingSource keyboardSource = source as KeyBindingSource;
            if (keyboardSource == null)
            {
                return;
            }

            // Extract the key
            Key key = keyboardSource.Control.GetInclude(0);

            // Remove the binding from the action set which had previously been using it			
            current.RemoveKeybinding(key);

            // Now replace it with the new binding
            actionSet.ReplaceBinding(ActionsAsObjects(), keys[keyIndex], key, (action) => { current.BindingRefreshAndReserialise(); BindingRefreshAndReserialise(action); });
        }

        private void RefreshAfterRebind(PlayerAction action, BindingSource source)
        {
            if (source is KeyBindingSource)
            {
                BindingRefreshAndReserialise(action);
            }
            else
            {
                Debug.LogError("Unsupported binding source type, only keyboard supported");
                RestoreDefault();
            }
        }

        /// <summary>
        /// Overload for removal callbacks that pass no action; it reads back the first action's
        /// entry instead.
        /// </summary>
        private void BindingRefreshAndReserialise()
        {
            UIActionSet.ButtonEntry buttonAction = actionSet.GetButtonAction(actions[0].ToString());
            keys = GetComparerArray(buttonAction);
            RefreshKeybindingToggles();

            // Custom keybindings are saved under the action names joined by ';', for example "A;B"
            // for two actions.
            string combinedActionsKey = GetCombinedActionsKey();
            Controller.Instance.settings.UpdateCustomKeybindings(combinedActionsKey, keys);

            // Untoggle these toggles to clean up visuals
            mainToggle.IsOn = false;
            altToggle.IsOn = false;
        }

        /// <summary>
        /// Keys are re-read from the action set rather than taken from the callback so the display
        /// and saved settings match what is actually bound.
        /// </summary>
        private void BindingRefreshAndReserialise(PlayerAction action)
        {
            UIActionSet.ButtonEntry buttonAction = actionSet.GetButtonAction(action.Name);
            keys = GetComparerArray(buttonAction);

            RefreshKeybindingToggles();

            string combinedActionsKey = GetCombinedActionsKey();
            Controller.Instance.settings.UpdateCustomKeybindings(combinedActionsKey, keys);

            // Untoggle these toggles to clean up visuals
            mainToggle.IsOn = false;
            altToggle.IsOn = false;
        }

        private string GetCombinedActionsKey()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0, c = actions.Length; i < c; ++i)
            {
                if (i > 0)
                {
                    sb.Append(";");
                }
                sb.Append(actions[i]);
            }

            return sb.ToString();
        }

        public Key GetKey(int keyIndex)
        {
            return keys[keyIndex];
        }

        private void RefreshKeybindingToggles()
        {
            mainToggle.Refresh();
            altToggle.Refresh();
        }

        /// <summary>
        /// Builds the comparer array for the first action in this keybinding,
        /// and then validates that all remaining actions in this keybinding match
        /// that comparer. Returns true if all are the same, false otherwise.
        /// </summary>
        private bool CompareCombinedActions()
        {
            keys = null;
            for (int i = 0, c = actions.Length; i < c; ++i)
            {
                UIActionSet.ButtonEntry buttonEntry = actionSet.GetButtonAction(actions[i].ToString());

                // Create the comparer with the first action as the reference, and then check the
                // remaining actions against that reference.
                if (keys == null)
                {
                    keys = GetComparerArray(buttonEntry);
                }
                else
                {
                    Key[] comparer = GetComparerArray(buttonEntry);

                    // If the keys aren't the same, like all bindings for this are not the same, then we can't configure this keybinding.
                    if (!keys.SequenceEqual(comparer))
                    {
                        Debug.LogError($"Action mismatch for action {actions[i]}", gameObject);
                        gameObject.SetActive(false);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Always returns two slots, main then alt, padded with Key.None; stops with an error once
        /// a third slot would be needed.
        /// </summary>
        private Key[] GetComparerArray(UIActionSet.ButtonEntry buttonAction)
        {
            Key[] keysArray = new Key[2];
            int numActions = buttonAction.keys.Length;

            for (int i = 0, nonStandardKeys = 0; i < numActions; i++)
            {
                // Handle a non-standard number of actions
                if (nonStandardKeys > 1)
                {
                    Debug.LogError($"Unsupported number of actions for {buttonAction.action}", gameObject);
                    break;
                }

                // Non-rebindable keys are meant to be left out so only configurable keys take the
                // two slots.
                int indexOf = Array.IndexOf(RebindableActionSets.NonRebindableKeys, keysArray[i]);
                if (indexOf < 0)
                {
                    keysArray[nonStandardKeys] = buttonAction.keys[i];
                    nonStandardKeys++;
                }
            }

            return keysArray;
        }

        /// <summary>
        /// Copies the default key arrays into every action in the row, then saves the resulting
        /// keys as the custom binding.
        /// </summary>
        public override void RestoreDefault()
        {
            UIActionSet defaultActionSet = screen.controller.RebindableActionSets.defaultActionSet;

            PlayerAction action = null;
            for (int i = 0, c = actions.Length; i < c; ++i)
            {
                // Get the action from the default action set
                string keyString = actions[i].ToString();
                UIActionSet.ButtonEntry defaultAction = defaultActionSet.GetButtonAction(keyString);
                UIActionSet.ButtonEntry buttonAction = actionSet.GetButtonAction(keyString);

                if (action == null)
                {
                    action = defaultAction.playerAction;
                }

                // Overwrite it in the provided action set
                buttonAction.playerAction.ResetBindings();
                buttonAction.keys = defaultAction.keys;
            }

            BindingRefreshAndReserialise(action);
        }

        /// <summary>
        /// Key changes are saved at once, so there is nothing to record, revert or report as
        /// changed.
        /// </summary>
        public override void RecordPrevious() { }

        public override void RestorePrevious() { }

        public override bool HasChanged()
        {
            return false;
        }

        /// <summary>
        /// Converts the actions to object[] for the action-set calls that take object arguments.
        /// </summary>
        private object[] ActionsAsObjects()
        {
            int numActions = actions.Length;
            object[] objActions = new object[numActions];
            for (int i = 0; i < numActions; i++)
            {
                objActions[i] = actions[i];
            }

            return objActions;
        }
    }
}
