using UnityEngine;

namespace Valrovel.View.VehicleDesigner.Tooltips
{
    /// <summary>
    /// When a vehicle designer tooltip is shown: always, or only while the part it warns about
    /// is missing its research or launchpad.
    /// </summary>
    public enum ShowIf
    {
        None,
        UpperUnresearched,
        BoosterUnresearched,
        BoosterNoLaunchpad,
    }

    /// <summary>
    /// The checklist requirement a tooltip checks; when it fails, the invalid text is shown.
    /// </summary>
    public enum Validation
    {
        None,
        UpperCapacity,
        UpperDistance,
        AllUpper,
        BoosterCapacity,
        BoosterLaunchpad,
        AllBooster,
        UpgradePoints,
        AllRocket,
        ContractorAvailable,
    }

    /// <summary>
    /// One line of a vehicle designer tooltip: localisation tags for its header and text, and the
    /// text shown instead when its validation fails.
    /// </summary>
    [System.Serializable]
    public class VehicleDesignerTooltipItem
    {
        [Tooltip("The localisation tag of the line's header.")]
        public string tooltipHeader;

        [Tooltip("The localisation tag of the line's text.")]
        public string tooltip;

        [Tooltip("The localisation tag shown instead when the validation fails; empty keeps the normal text.")]
        public string invalidTooltip;

        public ShowIf showIf;

        public Validation validation;
    }
}
