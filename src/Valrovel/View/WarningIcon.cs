/*
 * Shows one icon for a vehicle designer checklist warning state, or hides itself when the state is
 * None. Set picks a WarningSettings entry and, when useTooltip is on, a tooltip for that state,
 * then applies the sprite, aspect and sizing rules to the Image. Awake must run before Set, since
 * it caches the icon's LayoutElement and clears the tooltip.
 */
using System;
using Valrovel.View.VehicleDesigner;
using Valrovel.Tutorial.Tooltips;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class WarningIcon : MonoBehaviour
    {
        [SerializeField] private Image icon = null;
        /// <summary>
        /// Each entry is a sprite plus sizing flags; general is the fallback for any state without
        /// its own case in Set.
        /// </summary>
        [SerializeField] private WarningSettings general;
        [SerializeField] private WarningSettings critical;
        [SerializeField] private WarningSettings researchRequired;
        [SerializeField] private WarningSettings buildingRequired;
        [SerializeField] private WarningSettings crewRequired;

        [Header("Tooltip Event")]
        [SerializeField] private bool useTooltip = false;
        [SerializeField] private TutorialTooltipEvent tooltipEvent = default;

        [Header("Tooltips")]
        [SerializeField] private TutorialTooltipData generalTooltip = null;
        [SerializeField] private TutorialTooltipData criticalTooltip = null;
        [SerializeField] private TutorialTooltipData researchRequiredTooltip = null;
        [SerializeField] private TutorialTooltipData buildingRequiredTooltip = null;
        [SerializeField] private TutorialTooltipData crewRequiredTooltip = null;

        private LayoutElement layoutElement;

        public void Awake()
        {
            // May be null when the icon has no LayoutElement, in which case
            // ApplyWarningIconSettings falls back to SetNativeSize.
            layoutElement = icon.GetComponent<LayoutElement>();
            tooltipEvent.SetTooltipData(null);
        }

        public void Set(VehicleDesignerChecklist.WarningState warning)
        {
            if (warning == VehicleDesignerChecklist.WarningState.None)
            {
                gameObject.SetActive(false);

                return;
            }

            gameObject.SetActive(true);

            // Defaults cover any state without a case below: general settings and no tooltip.
            // Critical takes its own settings but still no tooltip, while ResearchRequired and
            // BuildingRequired take both their own settings and their own tooltips.
            WarningSettings settings = general;
            TutorialTooltipData tooltipData = null;

            switch (warning)
            {
                case VehicleDesignerChecklist.WarningState.Critical:
                    settings = critical;
                    tooltipData = null;
                    break;
                case VehicleDesignerChecklist.WarningState.ResearchRequired:
                    settings = researchRequired;
                    tooltipData = researchRequiredTooltip;
                    break;
                case VehicleDesignerChecklist.WarningState.BuildingRequired:
                    settings = buildingRequired;
                    tooltipData = buildingRequiredTooltip;
                    break;
            }

            ApplyWarningIconSettings(settings);

            if (useTooltip)
            {
                SetTooltipData(tooltipData);
            }
        }

        private void ApplyWarningIconSettings(WarningSettings settings)
        {
            icon.sprite = settings.sprite;
            // Forced to Simple for every state, so no settings entry can choose another image
            // type.
            icon.type = Image.Type.Simple;
            icon.preserveAspect = settings.preserveAspect;

            if (settings.setNativeSize)
            {
                // With a layout element, the icon's preferred size is copied into both minimum and
                // preferred size so a layout group sizes it; without one, SetNativeSize resizes
                // the icon directly.
                if (layoutElement)
                {
                    layoutElement.minWidth = layoutElement.preferredWidth = icon.preferredWidth;
                    layoutElement.minHeight = layoutElement.preferredHeight = icon.preferredHeight;
                }
                else
                {
                    icon.SetNativeSize();
                }
            }
        }

        private void SetTooltipData(TutorialTooltipData tooltipData)
        {
            tooltipEvent.SetTooltipData(tooltipData);
        }

        /// <summary>
        /// Serialized per state in the inspector; setNativeSize sizes the icon from its sprite, and
        /// preserveAspect is passed straight to the Image.
        /// </summary>
        [Serializable]
        public struct WarningSettings
        {
            public Sprite sprite;
            public bool setNativeSize;
            public bool preserveAspect;
        }
    }
}
