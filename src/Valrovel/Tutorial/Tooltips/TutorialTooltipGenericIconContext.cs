/*
 * Supplies a fixed sprite, chosen in the inspector through the lookup field, for tooltips whose
 * icon does not depend on bound data. No types are required and binding does nothing, so the
 * sprite depends only on lookup and on what ViewData returns for it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// Holds a generic icon context, useful when there is no dynamic requirements to require a new context to be created.
    /// </summary>
    public class TutorialTooltipGenericIconContext : TutorialTooltipIconContext
    {
        /// <summary>
        /// Unity stores enum fields by their integer value, so inserting or reordering members
        /// changes the icon that already-saved assets select. New members belong at the end and
        /// also need a case in GetSprite.
        /// </summary>
        public enum ELookup
        {
            Funds,
            Science,
            Support,
            Diplomacy,
            PayloadReliability,
            VehicleReliability,
            Mass,
            UpperCapacity,
            Destination,
            LiftCapacity,
            LaunchpadSize,
            Turns,
            UpgradePoints,

            // Launch Event 
            LaunchEventCritical,
            LaunchEventNegative,
            LaunchEventSuccess,
            LaunchEventPositive
        }

        public ELookup lookup;

        /// <summary>
        /// Returns the correct sprite based off the lookup option.
        /// </summary>
        public override Sprite GetSprite()
        {
            // Several members map to ViewData icons with different names: VehicleReliability to
            // LaunchReliabilityIcon, Mass to WeightIcon, UpperCapacity to PayloadCapacityIcon,
            // LaunchpadSize to SizeIcon and Turns to TurnIcon.
            switch (lookup)
            {
                case ELookup.Funds:
                    return ViewData.FundsIcon;
                case ELookup.Science:
                    return ViewData.ScienceIcon;
                case ELookup.Support:
                    return ViewData.SupportIcon;
                case ELookup.Diplomacy:
                    return ViewData.DiplomacyIcon;
                case ELookup.PayloadReliability:
                    return ViewData.PayloadReliabilityIcon;
                case ELookup.VehicleReliability:
                    return ViewData.LaunchReliabilityIcon;
                case ELookup.Mass:
                    return ViewData.WeightIcon;
                case ELookup.UpperCapacity:
                    return ViewData.PayloadCapacityIcon;
                case ELookup.Destination:
                    return ViewData.DestinationIcon;
                case ELookup.LiftCapacity:
                    return ViewData.LiftCapacityIcon;
                case ELookup.LaunchpadSize:
                    return ViewData.SizeIcon;
                case ELookup.Turns:
                    return ViewData.TurnIcon;
                case ELookup.UpgradePoints:
                    return ViewData.UpgradePointsIcon;
                case ELookup.LaunchEventCritical:
                    return ViewData.CriticalLaunchEventIcon;
                case ELookup.LaunchEventNegative:
                    return ViewData.NegativeLaunchEventIcon;
                case ELookup.LaunchEventSuccess:
                    return ViewData.SuccessLaunchEventIcon;
                case ELookup.LaunchEventPositive:
                    return ViewData.PositiveLaunchEventIcon;
                // Reached only by an integer outside the declared members.
                // TutorialTooltipIcon.SetContent returns early on a null sprite, leaving the icon
                // unset.
                default:
                    return null;
            }
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { };
        }

        public override void TryBindData(DataBinding binding)
        {
            return;
        }
    }
}
