/*
 * Describes a construction trait tied to a payload or a vehicle, with an era, a turn, a weighting
 * and a read-only list of effects. IsValid hands the agency, simulation, mission, payload and
 * vehicle to each effect's Validate and passes only if every effect passes. HasEffect and the
 * indexer return the first effect of a given type. The owning agency, an optional joint agency and
 * a crew member are attached after construction. The crew member is kept only as a guid and is
 * looked up among the owning agency's astronauts each time it is read.
 */
using System;
using System.Collections.ObjectModel;
using Valrovel.Model.AstronautTraits;
using Valrovel.View;
using static Valrovel.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace Valrovel.Model.ConstructionTraits
{
    [JsonObject]
    [Serializable]
    public class ConstructionTrait
    {
        public string crewMemberGuid;

        public enum EType
        {
            Payload,
            Vehicle
        }

        [JsonProperty]
        public string Id { get; set; }

        [JsonProperty]
        public EType Type { get; set; }

        [JsonProperty]
        public int Era { get; set; }

        [JsonProperty]
        public int Turn { get; set; }

        [JsonProperty]
        public int Weighting { get; set; }

        [JsonProperty]
        public ReadOnlyCollection<ConstructionTraitEffect> Effects { get; set; }

        [JsonProperty]
        public Agency Agency { get; set; }

        [JsonProperty]
        public Agency JointAgency { get; set; }

        /// <summary>
        /// This reads Agency, so once a guid is stored, Agency must be set before the property is
        /// read; a null or empty guid gives null without touching Agency.
        /// </summary>
        [JsonIgnore]
        public CrewMember CrewMember => !string.IsNullOrEmpty(crewMemberGuid)
            ? Agency.astronauts.Find(x => x.guid == crewMemberGuid)
            : null;

        [JsonIgnore]
        public string LocalisationTag => "Desc_" + Id;

        public ConstructionTrait(
            string id,
            EType type,
            int era,
            int turn,
            int weighting,
            params ConstructionTraitEffect[] effects)
        {
            Id = id;
            Type = type;
            Era = era;
            Turn = turn;
            Weighting = weighting;
            // Null entries in the params array are dropped, so passing effects a, null, b leaves
            // the trait with a and b.
            Effects = new ReadOnlyCollection<ConstructionTraitEffect>(Array.FindAll(
                effects,
                x => x != null));
        }

        /// <summary>
        /// Leaves Effects null; HasEffect and the indexer treat that as having no effects.
        /// </summary>
        public ConstructionTrait()
        {
        }

        public bool IsValid(Agency agency, Simulation sim, Mission mission, Payload payload, Vehicle vehicle)
        {
            bool isValid = true;
            // Stops at the first effect that fails; a trait with an empty effect list is valid.
            foreach (ConstructionTraitEffect effect in Effects)
            {
                isValid &= effect.Validate(agency, sim, mission, payload, vehicle);

                if (!isValid) break;
            }

            return isValid;
        }

        public bool HasEffect(ConstructionTraitEffect.EType type)
        {
            if (Effects != null)
            {
                foreach (var effect in Effects)
                {
                    if (effect.Type == type)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool HasEffect(ConstructionTraitEffect.EType type, out ConstructionTraitEffect effect)
        {
            effect = null;

            if (Effects != null)
            {
                foreach (var ef in Effects)
                {
                    if (ef.Type == type)
                    {
                        effect = ef;
                        break;
                    }
                }
            }

            return effect != null;
        }

        /// <summary>
        /// Gives null when no effect of that type is present, and the first match when there are
        /// several.
        /// </summary>
        public ConstructionTraitEffect this[ConstructionTraitEffect.EType type]
        {
            get
            {
                HasEffect(type, out var v);
                return v;
            }
        }


        public void SetAgency(Agency agency)
        {
            this.Agency = agency;
        }

        public void SetJointAgency(Agency jointAgency)
        {
            this.JointAgency = jointAgency;
        }

        public void SetCrewMember(CrewMember crew)
        {
            this.crewMemberGuid = crew.guid;
        }

        /// <summary>
        /// The new list wraps the same effects, so both traits share the effect objects; Agency,
        /// JointAgency and the crew guid are not carried over.
        /// </summary>
        public ConstructionTrait Copy()
        {
            return new ConstructionTrait
                   {
                       Id = Id,
                       Type = Type,
                       Era = Era,
                       Turn = Turn,
                       Weighting = Weighting,
                       Effects = new ReadOnlyCollection<ConstructionTraitEffect>(Effects)
                   };
        }
    }
}
