/*
 * Content contexts for tutorial tooltips. Each one declares the types it needs from a DataBinding
 * and copies those values into runtime-only fields in TryBindData. Common contexts also build the
 * header, subheader and description tags that the tooltip sections display. Most TryBindData
 * overrides return early when the binding is missing and leave any earlier values in place. Some
 * contexts override IsValid, which the tooltip element uses to skip them.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// Base for every context that fills the vertical content section of the tooltip.
    /// </summary>
    public abstract class TutorialTooltipContentContext : BaseTutorialTooltipContext
    {

    }

    public class TutorialTooltipContentDividerContext : TutorialTooltipContentContext
    {
        /// <summary>
        /// The header tag of the divider
        /// </summary>
        public string headerTag;

        /// <summary>
        /// A divider needs no bound data, so it lists no types and ignores the binding.
        /// </summary>
        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { };
        }

        public override void TryBindData(DataBinding binding)
        {

        }
    }

    public class TutorialTooltipContentFundingContext : TutorialTooltipContentContext
    {
        [NonSerialized]
        public Agency agency;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Agency) };
        }

        public override void TryBindData(DataBinding binding)
        {
            // Fields are not cleared on this early return, so values from an earlier binding
            // remain.
            if (!binding)
            {
                return;
            }

            agency = binding.TryGetValue<Agency>();
        }
    }

    public class TutorialTooltipContentResearchContext : TutorialTooltipContentContext
    {
        [NonSerialized]
        public Agency agency;
        [NonSerialized]
        public Data.Research research;

        public bool showResearchIcon = true;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            // Both the agency and the research are read from the same binding; either can come
            // back unset if the binding lacks it.
            return new Type[] { typeof(Agency), typeof(Data.Research) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (!binding)
            {
                return;
            }

            agency = binding.TryGetValue<Agency>();
            research = binding.TryGetValue<Data.Research>();
        }
    }

    public class TutorialTooltipContentVehiclePartLevelContext : TutorialTooltipContentContext
    {
        /// <summary>
        /// Serialized options set on the asset, unlike the state and part values that are bound at
        /// runtime.
        /// </summary>
        public bool invertPolarity;

        public bool showLevelIcon = true;

        [NonSerialized]
        public View.VehicleDesigner.VehicleDesignerState state;
        [NonSerialized]
        public Data.VehiclePart part;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(View.VehicleDesigner.VehicleDesignerState), typeof(Data.VehiclePart) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (!binding)
            {
                return;
            }

            state = binding.TryGetValue<View.VehicleDesigner.VehicleDesignerState>();
            part = binding.TryGetValue<Data.VehiclePart>();
        }
    }

    public class TutorialTooltipContractorCommonContext : TutorialTooltipCommonContext
    {
        [NonSerialized]
        private Agency agency;
        [NonSerialized]
        private Data.Contractor contractor;

        /// <summary>
        /// The contractor's name comes already localised for the agency, so localise is false. An
        /// unbound contractor gives an empty header.
        /// </summary>
        public override string GetHeaderTag(out bool localise, out object[] args)
        {
            args = null;
            localise = false;
            return contractor != null ? contractor.NameLocalised(agency) : string.Empty;
        }

        public override string GetSubheaderTag()
        {
            return "Contractor";
        }

        public override string GetDescriptionTag(out object[] args)
        {
            args = null;
            // The tag is built from the contractor id; id 7 gives "Description_7". An unbound
            // contractor gives an empty tag.
            return contractor != null ? string.Format("Description_{0}", contractor.id) : string.Empty;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Agency), typeof(Data.Contractor) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (!binding)
            {
                return;
            }

            agency = binding.TryGetValue<Agency>();
            contractor = binding.TryGetValue<Data.Contractor>();
        }
    }

    public class TutorialTooltipContractorEffectsContext : TutorialTooltipContentContext
    {
        [NonSerialized]
        public Data.Contractor contractor;
        [NonSerialized]
        public Agency agency;
        [NonSerialized]
        public Data.Payload payload;
        [NonSerialized]
        public Vehicle vehicle;

        private View.Simulation simulation;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Data.Contractor), typeof(Agency) };
        }

        /// <summary>
        /// Payload and vehicle may be absent from the binding; only contractor and agency are
        /// required.
        /// </summary>
        public override IEnumerable<Type> GetOptionalTypes()
        {
            return new Type[] { typeof(Data.Payload), typeof(Vehicle) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (!binding)
            {
                return;
            }

            contractor = binding.TryGetValue<Data.Contractor>();
            agency = binding.TryGetValue<Agency>();
            payload = binding.TryGetValue<Data.Payload>();
            vehicle = binding.TryGetValue<Vehicle>();
        }

        /// <summary>
        /// Valid only with a bound contractor that is not a state, so the element skips this
        /// section otherwise.
        /// </summary>
        public override bool IsValid()
        {
            return contractor != null && !contractor.isState;
        }
    }

    public class TutorialTooltipCustomiseAutoresolveCommonContext : TutorialTooltipCommonContext
    {
        [NonSerialized]
        private Valrovel.View.ExperienceSelect experience;

        public override string GetHeaderTag(out bool localise, out object[] args)
        {
            args = null;
            localise = true;
            // Both tags embed the bound auto-resolve value and are empty until an ExperienceSelect
            // is bound.
            return experience != null ? string.Format("Autoresolve_{0}", experience.GetAutoResolve()) : string.Empty;
        }

        public override string GetSubheaderTag()
        {
            return string.Empty;
        }

        public override string GetDescriptionTag(out object[] args)
        {
            args = null;
            return experience != null ? string.Format("Autoresolve_tooltip_{0}", experience.GetAutoResolve()) : string.Empty;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(View.ExperienceSelect) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (!binding)
            {
                return;
            }

            experience = binding.TryGetValue<View.ExperienceSelect>();
        }
    }

    public class TutorialTooltipDiplomacyContext : TutorialTooltipContentContext
    {
        [NonSerialized]
        public Data.Diplomacy diplomacy;
        [NonSerialized]
        public int increase;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Data.Diplomacy) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (!binding)
            {
                return;
            }

            this.diplomacy = binding.TryGetValue<Data.Diplomacy>();
            // The change amount is read as a plain int from the same binding that supplies the
            // diplomacy data.
            this.increase = binding.TryGetValue<int>();
        }
    }

    /// <summary>
    /// Base for content contexts that supply one localisation tag and can opt out of emphasis
    /// styling.
    /// </summary>
    public abstract class TutorialTooltipEmphasisContext : TutorialTooltipContentContext
    {
        public bool useEmphasisStyling = true;

        public abstract string GetLocalisationTag(out object[] args);
    }

    public class TutorialTooltipEraCompletionCommonContext : TutorialTooltipCommonContext
    {
        [NonSerialized]
        private Valrovel.TechTrees.Runtime.EraCompletionReward eraCompletionReward;

        public override string GetHeaderTag(out bool localise, out object[] args)
        {
            args = null;
            localise = true;

            // Only the Tree qualifier selects the tree tags; any other qualifier, or no bound
            // reward, uses the era tags.
            if (eraCompletionReward != null && eraCompletionReward.qualifier == Valrovel.TechTrees.Runtime.EraCompletionReward.EQualifier.Tree)
            {
                return "Tooltip_TreeReward_Header";
            }

            return "Tooltip_EraReward_Header";
        }

        public override string GetSubheaderTag()
        {
            return string.Empty;
        }

        public override string GetDescriptionTag(out object[] args)
        {
            args = null;

            if (eraCompletionReward != null && eraCompletionReward.qualifier == Valrovel.TechTrees.Runtime.EraCompletionReward.EQualifier.Tree)
            {
                return "Tooltip_TreeReward_Content";
            }

            return "Tooltip_EraReward_Content";
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Valrovel.TechTrees.Runtime.EraCompletionReward) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (!binding)
            {
                return;
            }

            eraCompletionReward = binding.TryGetValue<Valrovel.TechTrees.Runtime.EraCompletionReward>();
        }
    }
}
