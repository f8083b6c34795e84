/*
 * Describes one payload variant, whose type decides which of its stored fields are in effect. Each
 * Get property asks its UseIf method and returns the stored value only when that field applies,
 * otherwise 0 or an empty array. Crew uses crew and cost; Comms, Observation and Navigation use
 * modules and reliability; Prototype uses cost and reliability; Power uses cost and power
 * capacity. GetModules looks up the stored module ids in the loaded game data and keeps only the
 * modules whose type suits the variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.View;
using Newtonsoft.Json;

namespace Valrovel.Model.PayloadVariation
{
    [Serializable]
    [JsonObject]
    public class PayloadVariant : IPayloadVariation
    {
        public PayloadVariant.Type VariantType
        {
            get
            {
                return this.type;
            }
        }
        
        public int GetMaxCrew
        {
            get
            {
                if (!this.UseIfCrew())
                {
                    return 0;
                }
                return this.maxCrew;
            }
        }

        /// <summary>
        /// UseIfBuildTime returns false for every type, so this is 0 whatever buildTime holds.
        /// </summary>
        public int GetBuildTime
        {
            get
            {
                if (!this.UseIfBuildTime())
                {
                    return 0;
                }
                return buildTime;
            }
        }

        public int GetCost
        {
            get
            {
                if (!this.UseIfCost())
                {
                    return 0;
                }
                return this.cost;
            }
        }

        /// <summary>
        /// For module-based types, modules.ids must be set, because Select on a null array throws.
        /// Ids are looked up in stored order, so a repeated id yields the same module twice.
        /// </summary>
        public Data.Payload.Module[] GetModules
        {
            get
            {
                if (!this.UseIfModules())
                {
                    return new Data.Payload.Module[0];
                }
                Func<Data.Payload.Module, bool> predicate = GetModulePredicate();
                Data.Payload.Module[] gameDataModules = ScriptableObjectSingleton<GameDataLoader>.instance.GameData.modules;
                // Array.Find yields null for an id missing from the game data, so such ids are
                // dropped before the type predicate is applied.
                return this.modules.ids
                    .Select((id) => Array.Find(gameDataModules, (m) => m.id == id))
                    .Where((m) => m != null)
                    .Where(predicate)
                    .ToArray();
            }
        }

        public int GetReliability
        {
            get
            {
                if (!this.UseIfReliability())
                {
                    return 0;
                }
                return this.reliability;
            }
        }

        public int GetPower
        {
            get
            {
                if (!this.UseIfPower())
                {
                    return 0;
                }
                return powerCapacity;
            }
        }

        /// <summary>
        /// Uses the enum member name, so Comms gives "Payload_Variant_Comms".
        /// </summary>
        public string LocalisationTag()
        {
            return "Payload_Variant_" + type;
        }
        public Func<Data.Payload.Module, bool> GetModulePredicate()
        {
            return GetModulePredicate(this.type);
        }
        /// <summary>
        /// Each module-based type accepts two module types. Any other type gets a predicate that
        /// accepts every module, which GetModules never uses because it returns early for those
        /// types.
        /// </summary>
        public Func<Data.Payload.Module, bool> GetModulePredicate(PayloadVariant.Type type)
        {
            switch (type)
            {
                case PayloadVariant.Type.Comms:
                    return ((Data.Payload.Module module) => module.type == Data.Payload.Module.EType.LongRangeComms || module.type == Data.Payload.Module.EType.ShortRangeComms);
                case PayloadVariant.Type.Observation:
                    return ((Data.Payload.Module module) => module.type == Data.Payload.Module.EType.PlanetaryObservation || module.type == Data.Payload.Module.EType.StellarObservation);
                case PayloadVariant.Type.Navigation:
                    return ((Data.Payload.Module module) => module.type == Data.Payload.Module.EType.OrbitalNavigation || module.type == Data.Payload.Module.EType.TransferNavigation);
                default:
                    return ((Data.Payload.Module _) => true);
            }
        }

        /// <summary>
        /// These UseIf methods together are the only table of which fields each type uses, so a new
        /// Type member needs a decision here for each getter it should enable.
        /// </summary>
        public bool UseIfCrew()
        {
            return this.type == PayloadVariant.Type.Crew;
        }
        public bool UseIfBuildTime()
        {
            return false;
        }
        public bool UseIfCost()
        {
            return this.type == PayloadVariant.Type.Crew || this.type == PayloadVariant.Type.Prototype || this.type == Type.Power;
        }
        public bool UseIfModules()
        {
            return this.type == PayloadVariant.Type.Comms || this.type == PayloadVariant.Type.Observation || this.type == PayloadVariant.Type.Navigation;
        }
        public bool UseIfReliability()
        {
            return this.type == PayloadVariant.Type.Comms || this.type == PayloadVariant.Type.Observation || this.type == PayloadVariant.Type.Navigation || this.type == Type.Prototype;
        }
        public bool UseIfPower()
        {
            return this.type == PayloadVariant.Type.Power;
        }

        /// <summary>
        /// Decides which fields the getters return; a default-constructed variant has the first
        /// member, Crew.
        /// </summary>
        [JsonProperty]
        public PayloadVariant.Type type;
        [JsonProperty]
        public int maxCrew;
        [JsonProperty]
        public int buildTime = 1;
        [JsonProperty]
        public int cost;
        [JsonProperty]
        public PayloadVariant.Modules modules;
        [JsonProperty]
        public int reliability;
        [JsonProperty]
        public int powerCapacity;

        [Serializable]
        public struct Modules
        {
            /// <summary>
            /// The Popup attribute names GetModuleIds as a string, so that private method is found
            /// by name and renaming it breaks the link.
            /// </summary>
            [Popup("GetModuleIds", null, false)]
            public string[] ids;

            private IEnumerable<string> GetModuleIds()
            {
                return DataUtility.GetModuleIds();
            }
        }

        public enum Type
        {
            Crew,
            Comms,
            Observation,
            Navigation,
            Prototype,
            Power         
        }
    }
}
