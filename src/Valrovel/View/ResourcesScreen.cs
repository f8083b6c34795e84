/*
 * Shows a tabbed resources screen in which each TabViewBinding pairs a tab Toggle with a
 * ResourcesScreenView. AstroInitialise wires every binding and the controller actions, and must
 * run before Setup, which selects the first tab. The tab toggles' listeners show and hide the
 * views. Whenever a view is shown or rechecked, the static LastIndex and CurrentViewScrollable are
 * updated and OnGlyphUpdateRequired is raised with them. Static helpers format fund and science
 * amounts with sprite tags for the tab views.
 */
using Valrovel.Common;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class ResourcesScreen : AstroViewElement, IHeaderData, IFooterData
    {
        public delegate void TabSelected(int index, bool scrollable);

        /// <summary>
        /// Being static, this event is shared by every ResourcesScreen instance, and its
        /// subscribers receive the shown tab index and whether that view scrolls.
        /// </summary>
        public static event TabSelected OnGlyphUpdateRequired;

        [Serializable]
        public class TabViewBinding
        {
            [SerializeField] private Toggle tab;
            [SerializeField] private ResourcesScreenView view;

            public Toggle Tab { get { return tab; } }
            public ResourcesScreenView View { get { return view; } }

            /// <summary>
            /// Repeats the turned-on branch of the Bind listener for a tab that is already on,
            /// because setting a Unity Toggle's isOn to its current value raises no onValueChanged
            /// event.
            /// </summary>
            public void ForceRefresh(ResourcesScreen screen, int index)
            {
                view.Show(screen);
                LastIndex = index;
                CurrentViewScrollable = view.IsScrollable();
                OnGlyphUpdateRequired?.Invoke(index, CurrentViewScrollable);
            }

            /// <summary>
            /// Each view starts hidden, and the captured index is the binding's position in the
            /// bindings array.
            /// </summary>
            public void Bind(ResourcesScreen screen, int index)
            {
                view.Initialise(screen);
                view.Hide(screen);

                tab.onValueChanged.AddListener((bool isOn) =>
                {
                    if (isOn)
                    {
                        view.Show(screen);
                        LastIndex = index;
                        // LastIndex is set before scrollability is read, so NotifyScrollableChange
                        // later checks the same tab.
                        CurrentViewScrollable = view.IsScrollable();
                        OnGlyphUpdateRequired?.Invoke(index, CurrentViewScrollable);
                    }
                    else
                    {
                        view.Hide(screen);
                    }
                });
            }
        }

        [Header("Bindings")]
        [SerializeField] private TabViewBinding[] bindings = null;

        [Header("Buttons")]
        [SerializeField] private Button exitButton = null;

        private System.Action onBack = null;

        private int currentTabIndex = 0;

        public enum Mode
        {
            Finances,
            Funding,
            Science
        }

        /// <summary>
        /// Defaults to 0, and NotifyScrollableChange uses it to index bindings.
        /// </summary>
        public static int LastIndex { get; private set; }

        public static bool CurrentViewScrollable { get; private set; }

        public Simulation Sim => astroController.simulation; 

        public UIActionSet ActionSet => astroController.gameUI.actionSet;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            for (int i = 0; i < bindings.Length; i++)
            {
                bindings[i].Bind(this, i);
            }

            exitButton.onClick.AddListener(ExitContext);

            // Cancel goes through the exit button rather than calling ExitContext directly, and it
            // is registered for all three modes.
            SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(exitButton), Mode.Finances, Mode.Funding, Mode.Science);

            // Tab navigation stops at either end and does not wrap.
            SetAction(UIAction.Navigate_Tab_Prev, GoToPreviousTab, Mode.Finances, Mode.Funding, Mode.Science);
            SetAction(UIAction.Navigate_Tab_Next, GoToNextTab, Mode.Finances, Mode.Funding, Mode.Science);
        }

        /// <summary>
        /// Hides the solar system name tags, then always opens tab 0.
        /// </summary>
        public void Setup(System.Action onBack = null)
        {
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(false);
            SetTabActive(0);
        }

        private void GoToPreviousTab()
        {
            // The user can click tabs directly, leaving currentTabIndex stale, so it is resynced
            // from the toggles first.
            ValidateTabIndex();

            if (currentTabIndex > 0)
            {
                SetTabActive(currentTabIndex - 1);
            }
        }

        private void GoToNextTab()
        {
            ValidateTabIndex();

            if (currentTabIndex < bindings.Length - 1)
            {
                SetTabActive(currentTabIndex + 1);
            }
        }

        /// <summary>
        /// If no tab is on, currentTabIndex keeps its previous value.
        /// </summary>
        private void ValidateTabIndex()
        {
            for (int i = 0; i < bindings.Length; i++)
            {
                if (bindings[i].Tab.isOn)
                {
                    currentTabIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// The target tab is either refreshed, if it is already on, or switched on so that its
        /// listener shows the view. Every other tab is switched off, which hides its view through
        /// its listener.
        /// </summary>
        private void SetTabActive(int index)
        {
            currentTabIndex = index;

            for (int i = 0; i < bindings.Length; i++)
            {
                TabViewBinding binding = bindings[i];

                if (i == currentTabIndex)
                {
                    if (binding.Tab.isOn)
                    {
                        binding.ForceRefresh(this, i);
                    }
                    else
                    {
                        binding.Tab.SelectAndSetOn();
                    }
                }
                else
                {
                    binding.Tab.isOn = false;
                }
            }
        }

        /// <summary>
        /// Rereads the scrollability of the tab recorded in LastIndex, for use after that view's
        /// content changes.
        /// </summary>
        public void NotifyScrollableChange()
        {
            CurrentViewScrollable = bindings[LastIndex].View.IsScrollable();
            OnGlyphUpdateRequired?.Invoke(LastIndex, CurrentViewScrollable);
        }

        private void ExitContext()
        {
            clientViewer.EnterDefaultContext();
        }

        /// <summary>
        /// A sign is added only when cost is above zero: "+" if positive, "-" otherwise. The
        /// magnitude is always shown unsigned, with group separators and a K suffix. Example: cost
        /// 1500 with positive false gives "-1,500K" followed by the Funds sprite, while cost 0
        /// gives "0K" with no sign.
        /// </summary>
        public static void FormatCost(TextSetter text, int cost, bool positive, bool smallSpriteIcon = false)
        {
            var symbol = string.Empty;

            if (positive)
            {
                if (cost > 0)
                {
                    symbol = "+";
                }
            }
            else
            {
                if (cost > 0)
                {
                    symbol = "-";
                }
            }

            if (smallSpriteIcon)
            {
                text.text = string.Format("{0}{1:N0}K <sprite name=\"FundsSmall\">", symbol, Mathf.Abs(cost));
            }
            else
            {
                text.text = string.Format("{0}{1:N0}K <sprite name=\"Funds\">", symbol, Mathf.Abs(cost));
            }
        }

        public static string FormatScienceIncome(int value)
        {
            // No sign or digit grouping is added, unlike FormatCost.
            return string.Format("{0} <sprite name=\"Science\">", value);
        }

        public Action BackAction()
        {
            // Builds a new delegate on each call.
            return new Action(ExitContext);
        }

        public IFooterActionData ContinueAction()
        {
            // For this interface return type, default is null.
            return default;
        }

        string IHeaderData.GetTitle(out bool localise)
        {
            // The returned title is a localisation key, and localise tells the caller to translate
            // it.
            localise = true;
            return "Title_ResourcesScreen";
        }

        bool IHeaderData.ShowResources()
        {
            return true;
        }
    }
}
