/*
 * Holds the working state of a payload picker for one mission and agency: the committed payload,
 * an editable temporary payload, the chosen variant position and lists derived from the temporary
 * payload. The view calls UpdatePayload and UpdateVariant as the player browses. Both rebuild the
 * module list (UpdatePayload also the variations) and raise the change events, and SelectPayload
 * then writes the temporary payload to the mission. Cost, build time, crew, power and mass are
 * read against TempPayload and are 0 when it is null. VariantIndex is offset by one from the
 * payload's own VariantIndex, since slot 0 of PayloadVariations is the standard variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common.Utilities;
using Valrovel.Model;
using Valrovel.Model.Modifiers;
using Valrovel.Model.PayloadVariation;
using UnityEngine;

namespace Valrovel.View.Payload
{
    public class PayloadSelectState
    {
        private readonly Agency agency;
        
        public Mission Mission { get; private set; }
        public Data.Payload CurrentPayload { get; private set; }
        public Data.Payload TempPayload { get; private set; }

        public int VariantIndex { get; private set; }
        
        /// <summary>
        /// Valid modules for the mission, sorted by module type; rebuilt whenever the payload or
        /// variant changes.
        /// </summary>
        public List<ModuleData> PayloadModules { get; private set; }
        public List<IPayloadVariation> PayloadVariations { get; private set; }
        /// <summary>
        /// Unlocked payloads for the mission, in reverse of the order the simulation returns them;
        /// built once in the constructor.
        /// </summary>
        public List<Data.Payload> AvailablePayloads { get; private set; }

        /// <summary>
        /// Average module rating clamped to 1..5 and rounded: ratings 2 and 4 give 3, and ratings
        /// that are all 0 give 1, so 0 here always means there are no modules.
        /// </summary>
        public int MissionSuitability
        {
            get
            {
                // if no modules, return 0 (can't determine suitability by moduel ratings)
                if (PayloadModules.Count == 0)
                    return 0;
                
                // get average of module ratings between 1 and 5
                return MathUtility.RoundToInt(Mathf.Clamp((float)PayloadModules.Average(m => m.module.rating), 1, 5));
            }
        }

        /// <summary>
        /// These read TempPayload, not CurrentPayload, so they follow the player's unconfirmed
        /// choice; crew and power also depend on the agency's current Mars readiness.
        /// </summary>
        public int MaxCrew => TempPayload?.GetMaxCrew(agency.marsReadinessCurrent) ?? 0;
        public int StartingPower => TempPayload?.GetPowerCapacity(agency.marsReadinessCurrent) ?? 0;
        public int Mass => TempPayload?.weight ?? 0;

        public int BuildTime
        {
            get
            {
                if (TempPayload != null)
                    return Simulation.GetAgencyPayloadBuildTime(agency, TempPayload);

                return 0;
            }
        }

        public int Cost
        {
            get
            {
                if (TempPayload != null)
                    return Simulation.GetMissionPayloadCost(agency, TempPayload, Mission);

                return 0;
            }
        }

        /// <summary>
        /// Same figure as BuildTime, but it also hands back the modifier breakdown; modifiers stays
        /// null when there is no temporary payload, and GetCost below behaves the same way.
        /// </summary>
        public int GetBuildTime(out List<ValueModifier> modifiers)
        {
            modifiers = null;
            if (TempPayload != null)
                return Simulation.GetAgencyPayloadBuildTime(agency, TempPayload, out modifiers);

            return 0;
        }
        
        public int GetCost(out List<ValueModifier> modifiers)
        {
            modifiers = null;
            if (TempPayload != null)
                return Simulation.GetMissionPayloadCost(agency, TempPayload, Mission, out modifiers);

            return 0;
        }
        
        /// <summary>
        /// Slot 0 is always the standard variant, so an index outside the list falls back to it
        /// rather than throwing.
        /// </summary>
        public IPayloadVariation SelectedVariation
        {
            get
            {
                if (PayloadVariations == null)
                    return null;

                return VariantIndex < 0 || VariantIndex >= PayloadVariations.Count
                    ? PayloadVariations.FirstOrDefault()
                    : PayloadVariations[VariantIndex];
            }
        }
        
        public bool BlockInput { get; set; } = false;
        
        public Simulation Simulation { get; private set; }

        public delegate void StateChange(PayloadSelectState state);

        public delegate void PayloadChange(Data.Payload payload);

        public delegate void VariantChange(IPayloadVariation variant);

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event StateChange OnStateChanged = a => { };
        public event PayloadChange OnPayloadChanged = a => { };
        public event VariantChange OnVariantChanged = a => { };

        /// <summary>
        /// CurrentPayload comes from Copy of the argument and TempPayload from Copy of
        /// CurrentPayload; a null payload leaves both null and the derived figures at 0.
        /// </summary>
        public PayloadSelectState(Agency agency, Simulation sim, Mission mission, Data.Payload payload)
        {
            this.agency = agency;
            Simulation = sim;
            Mission = mission;
            CurrentPayload = payload?.Copy();
            TempPayload = CurrentPayload?.Copy();
            
            RefreshPayloadModules();
            RefreshPayloadVariations();
            RefreshAvailablePayloads();

            // Payload VariantIndex -1 (standard) maps to position 0 and variant k maps to k+1,
            // e.g. 2 gives 3; with no payload the lifted null falls through to 0.
            VariantIndex = CurrentPayload?.VariantIndex + 1 ?? 0;
        }

        /// <summary>
        /// The payload is stored by reference, so later variant changes write VariantIndex onto
        /// this very object, typically an entry of AvailablePayloads. It must not be null, since
        /// its VariantIndex is read straight away.
        /// </summary>
        public void UpdatePayload(Data.Payload payload)
        {
            TempPayload = payload;
            VariantIndex = TempPayload.VariantIndex + 1;
            
            RefreshPayloadVariations(); // this must happen before module refresh to determine variant modules
            RefreshPayloadModules();
            
            // Events fire only after the lists are rebuilt, so handlers see the new modules and
            // variations.
            OnStateChanged(this);
            OnPayloadChanged(TempPayload);
            OnVariantChanged(SelectedVariation);
        }

        /// <summary>
        /// variantIndex is a position in PayloadVariations, not a payload variant index: position 2
        /// stores 1 on the payload, while the standard entry stores -1.
        /// </summary>
        public void UpdateVariant(IPayloadVariation selectedVariation, int variantIndex)
        {
            // Reselecting the current variation does nothing and raises no events.
            if (SelectedVariation == selectedVariation)
                return;
            
            VariantIndex = variantIndex;

            // un-apply variation if we've selected standard
            if (selectedVariation is PayloadStandard)
                TempPayload.VariantIndex = -1;
            else
                TempPayload.VariantIndex = VariantIndex - 1;

            // Modules depend on the variant just written to TempPayload, so they are rebuilt
            // before anyone is notified.
            RefreshPayloadModules();
            
            OnStateChanged(this);
            OnVariantChanged(SelectedVariation);
        }

        /// <summary>
        /// Makes the temporary payload the committed one and assigns that same object to the
        /// mission.
        /// </summary>
        public void SelectPayload()
        {
            CurrentPayload = TempPayload;
            Mission.Payload = CurrentPayload;
        }

        public List<ValueModifier> GetModifiers()
        {
            List<ValueModifier> modifiers;
            // Reliability is computed with an empty MissionTraining and the mission's vehicle,
            // crew and effects only to collect the modifiers; the returned value is discarded.
            Simulation.GetAgencyPayloadReliability(agency, TempPayload, out modifiers, Mission.vehicle, new Data.MissionTraining(), Mission.requestMissionType, Mission.marsReadiness, Mission.astronauts.ToArray(), Mission.mutatorEffects, null, null, Mission.launchRecommendation);
            return modifiers;
        }

        public float GetReliability(bool includeRequest = true)
        {
            // The simulation gives a percentage, so it is scaled and clamped to 0..1: 85 becomes
            // 0.85 and 120 becomes 1. Passing false leaves the mission's requested type out of the
            // calculation.
            return Mathf.Clamp01(Simulation.GetAgencyPayloadReliability(agency, TempPayload, Mission.vehicle, new Data.MissionTraining(), includeRequest ? Mission.requestMissionType : null, Mission.marsReadiness, Mission.astronauts.ToArray(), Mission.mutatorEffects, null, null, Mission.launchRecommendation) / 100f);
        }

        private void RefreshPayloadModules()
        {
            PayloadModules = new List<ModuleData>(
                Simulation.GetValidPayloadModules(Mission, TempPayload).OrderBy(m => m.module.type)
            );
        }
        
        private void RefreshPayloadVariations()
        {
            // Position 0 is always this standard entry, followed by the payload's own variants in
            // their stored order, which is what the +1 offset of VariantIndex relies on.
            var variations = new List<IPayloadVariation>
            {
                new PayloadStandard() // always add standard variant
            };
            
            // make sure variants aren't null, only reason they will be is if the payload
            // hasn't been correctly deserialised
            if (TempPayload?.variants != null)    
                variations.AddRange(TempPayload.variants);

            PayloadVariations = variations;
        }

        private void RefreshAvailablePayloads()
        {
            // get all available payloads but only those unlocked are usable
            var payloads = Simulation.GetAgencyMissionPayloads(agency, Mission, p => Simulation.HasAgencyUnlockedPayload(agency, p));
            // Array.Reverse works in place on the array from the simulation before it is copied
            // into the list, so index 0 of AvailablePayloads is the simulation's last entry.
            Array.Reverse(payloads);
            AvailablePayloads = new List<Data.Payload>(payloads);
        }

        /// <summary>
        /// Pairs a payload module with a list of phases.
        /// </summary>
        public class ModuleData
        {
            public Data.Payload.Module module;
            public List<int> phases;
        }

        public Agency GetAgency()
        {
            return agency;
        }
    }
}
