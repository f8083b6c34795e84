namespace Valrovel.View.VehicleDesigner.Tooltips
{
    using Valrovel.View.Utility;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Controller for the vehicle designer tooltips.
    /// </summary>
    public class VehicleDesignerTooltipManager : MonoBehaviour
    {
        #region Private variables
        /// <summary>
        /// Singleton instance of this controller.
        /// </summary>
        private static VehicleDesignerTooltipManager instance;

        [Header("Tooltips")]

        /// <summary>
        /// Header component of the tooltip component.
        /// </summary>
        [SerializeField] private AutoLocalise tooltipHeader;

        /// <summary>
        /// Normal tooltip template component.
        /// </summary>
        [SerializeField] private VehicleDesignerTooltip tooltipTemplate;

        /// <summary>
        /// Warning tooltip template component.
        /// </summary>
        [SerializeField] private VehicleDesignerTooltip warningTooltipTemplate;

        /// <summary>
        /// Parent transform of got tooltips.
        /// </summary>
        [SerializeField] private RectTransform tooltipParent;

        /// <summary>
        /// Animation time for tween fade.
        /// </summary>
        [SerializeField] private float tweenTime = TweenAnimations.Average;

        /// <summary>
        /// Animation style for tween fade.
        /// </summary>
        [SerializeField] private Ease tweenEase = Ease.InOutQuad;

        [Header("Animation")]

        /// <summary>
        /// Canvas group controller for fading.
        /// </summary>
        [SerializeField] private CanvasGroup canvasGroup;

        /// <summary>
        /// Vehicle designer state for validation.
        /// </summary>
        private VehicleDesignerState state;

        /// <summary>
        /// Object pooler of normal tooltips.
        /// </summary>
        private SimplePooler<VehicleDesignerTooltip> tooltipPooler;

        /// <summary>
        /// Ojbect pooler of warning tooltips.
        /// </summary>
        private SimplePooler<VehicleDesignerTooltip> warningTooltipPooler;

        /// <summary>
        /// Tooltip data being used.
        /// </summary>
        private VehicleDesignerTooltipData data;

        /// <summary>
        /// Current tween of the component.
        /// </summary>
        private Tween tween;
        #endregion

        #region Public methods
        /// <summary>
        /// Set and show the tooltips with the given data.
        /// </summary>
        /// <param name="data">Data to set the tooltips with.</param>
        public static void Show(VehicleDesignerTooltipData data)
        {
            // Show and Hide are static so callers need no reference; before Awake has run, or when
            // no manager exists, both calls are silently ignored.
            if (instance == null)
            {
                return;
            }

            // Set runs before Display so the contents are rebuilt before the fade-in starts.
            instance.Set(data);
            instance.Display(true);
        }

        /// <summary>
        /// Hide all tooltips.
        /// </summary>
        public static void Hide()
        {
            if (instance == null)
            {
                return;
            }

            instance.Display(false);
        }

        /// <summary>
        /// Set the vehicle designer state for validation.
        /// </summary>
        /// <param name="state">Vehicle designer state.</param>
        public void SetState(VehicleDesignerState state)
        {
            this.state = state;
            // Rebuilds with the last shown data whenever the vehicle changes, so shown tooltips
            // follow the live checklist. Set ignores null, so an update before any Show does
            // nothing. Each call adds another handler and none is ever removed.
            state.OnVehicleUpdated += _ => Set(data);
        }
        #endregion

        #region Boilerplate
        /// <summary>
        /// Inherited from MonoBehaviour.
        /// </summary>
        public void Awake()
        {
            if (instance == null)
            {
                // The first manager to wake becomes the single instance; a later one logs an error
                // and returns early, so it never builds its poolers.
                instance = this;
            }
            else
            {
                Debug.LogError("[Vehicle Designer Tooltip Manager] An instance of the tooltip manager already exists,please ensure that there is only one tooltip manager instance at a time.", gameObject);
                return;
            }

            tooltipPooler = new SimplePooler<VehicleDesignerTooltip>(tooltipTemplate, tooltipParent);
            // The warning pool is built with an extra argument of 1, unlike the normal pool.
            warningTooltipPooler = new SimplePooler<VehicleDesignerTooltip>(warningTooltipTemplate, tooltipParent, 1);

            // Starts fully hidden with no visible fade, since instant sets the tween time to zero.
            Display(false, true);
        }
        #endregion

        #region Utility
        /// <summary>
        /// Set the tooltips with the given tooltip data.
        /// </summary>
        /// <param name="data">The data to set with.</param>
        private void Set(VehicleDesignerTooltipData data)
        {
            // Null data leaves the current tooltips and the stored data as they were.
            if (data == null)
            {
                return;
            }

            this.data = data;
            // The checklist is read once per rebuild, and every tooltip below is judged against
            // that same snapshot.
            var checklist = state.GetChecklist();

            // Setting tooltip header.
            tooltipHeader.tag = data.header;
            // The header is hidden when no header key is given.
            tooltipHeader.gameObject.SetActive(!string.IsNullOrEmpty(data.header));

            // Freeing all tooltips.
            tooltipPooler.FreeAll();
            // Both pools are freed before the loop, so each rebuild starts from no shown tooltips.
            warningTooltipPooler.FreeAll();

            foreach (var tooltip in data.tooltips)
            {
                if (ShouldShow(checklist, tooltip.showIf) == false)
                {
                    continue;
                }

                var valid = Validate(checklist, tooltip.validation);
                // The invalid text is used only when it is set and validation failed; otherwise
                // the normal text is shown.
                var localise = string.IsNullOrEmpty(tooltip.invalidTooltip) || valid ? tooltip.tooltip : tooltip.invalidTooltip;

                // If the tooltip is a normal tooltip get it, otherwise get a warning one.
                if (tooltip.showIf == ShowIf.None)
                {
                    // Tooltips with no show condition always use the normal template.
                    tooltipPooler.Get().Set(tooltip.tooltipHeader, localise, valid);
                    continue;
                }

                if (tooltip.showIf == ShowIf.UpperUnresearched)
                {
                    warningTooltipPooler.Get().Set(checklist.GetUpperWarningState(), tooltip.tooltipHeader, localise, valid);
                    continue;
                }

                // Every remaining showIf value is treated as a booster warning.
                var warningState = checklist.GetBoosterWarningState();

                // A combined building-and-research state is narrowed to the part this tooltip is
                // about, so the no-launchpad tooltip reports only the building and the research
                // tooltip only the research.
                if (tooltip.showIf == ShowIf.BoosterNoLaunchpad && warningState == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired)
                {
                    warningState = VehicleDesignerChecklist.WarningState.BuildingRequired;
                }
                else if (tooltip.showIf == ShowIf.BoosterUnresearched && warningState == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired)
                {
                    warningState = VehicleDesignerChecklist.WarningState.ResearchRequired;
                }

                warningTooltipPooler.Get().Set(warningState, tooltip.tooltipHeader, localise, valid);
            }
        }

        /// <summary>
        /// Returns whether a tooltip's show condition holds for the current checklist. ShowIf.None
        /// and any value not tested here always show.
        /// </summary>
        private bool ShouldShow(VehicleDesignerChecklist checklist, ShowIf showIf)
        {
            var upperWarningState = checklist.GetUpperWarningState();
            var boosterWarningState = checklist.GetBoosterWarningState();

            if (showIf == ShowIf.UpperUnresearched)
            {
                return upperWarningState == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ||
                       upperWarningState == VehicleDesignerChecklist.WarningState.ResearchRequired;
            }

            // Two choices of booster warning state, only show booster research if needed.
            if (showIf == ShowIf.BoosterUnresearched)
            {
                return boosterWarningState == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ||
                       boosterWarningState == VehicleDesignerChecklist.WarningState.ResearchRequired;
            }

            // Two choices of booster warning state, only show booster no launchpad if needed.
            return showIf != ShowIf.BoosterNoLaunchpad || (boosterWarningState == VehicleDesignerChecklist.WarningState.BuildingRequired ||
                                                           boosterWarningState == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired);
        }

        private bool Validate(VehicleDesignerChecklist checklist, Validation validation)
        {
            // Without a state every validation passes, so tooltips still show their normal text
            // and never the invalid one.
            if (state == null)
            {
                Debug.LogError("[Vehicle Designer Tooltip Manager] The vehicle designer state has not been given to themanager and all validation will return true.");
                return true;
            }

            switch (validation)
            {
                case Validation.None: return true;
                case Validation.UpperCapacity: return checklist.UpperCapacityReq;
                case Validation.UpperDistance: return checklist.UpperDistanceReq;
                case Validation.AllUpper: return checklist.UpperReq;
                case Validation.BoosterCapacity: return checklist.BoosterCapacityReq;
                case Validation.BoosterLaunchpad: return checklist.BoosterLaunchpadReq;
                case Validation.AllBooster: return checklist.BoosterReq;
                case Validation.UpgradePoints: return checklist.UpgradeEligible;
                case Validation.AllRocket: return checklist.ValidRocketSetup();
                case Validation.ContractorAvailable: return checklist.ContractorAvailable;
            }

            // Enum values not listed in the switch count as valid.
            return true;
        }

        /// <summary>
        /// Fade the tooltip component in and out.
        /// </summary>
        /// <param name="show">True to show, false to hide.</param>
        /// <param name="instant">True to instantly change the values.</param>
        private void Display(bool show, bool instant = false)
        {
            // The running fade is killed first, so a quick show and hide cannot leave two tweens
            // fighting over the alpha.
            if (tween != null)
            {
                tween.Kill();
            }

            float to = show ? 1F : 0F;
            float time = instant ? 0F : tweenTime;
            // The fade always starts from the current alpha, so a fade stopped halfway carries on
            // from where it stopped.
            tween = canvasGroup.DOFade(to, time).SetEase(tweenEase);
        }
        #endregion
    }
}
