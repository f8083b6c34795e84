/*
 * Defines the data records for payload overrides and thresholds, vehicle designs, parts and
 * upgrades, milestones, mission training, notifications, contractors and events, mostly as public
 * fields on [Serializable] types. Display text is built by composing localisation keys from ids
 * and enum names and passing them to Localisation.instance, so most name and ToString members need
 * that singleton to exist. VehicleDesign converts both ways to Vehicle by copying the same ten
 * fields. MissionTraining.GetModifiedTraining is the main calculation: it reads the vehicle's
 * construction trait effects, the launch recommendation and the crew list, and sums percentage
 * effects into two multipliers that MonthBonus, MaxMonths and Value then apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common.Utilities;
using Valrovel.Model.ConstructionTraits;
using UnityEngine;
using Agency = Valrovel.Agency;

namespace Valrovel
{
	public partial class Data
	{
		public partial class Payload
		{
			public enum Property
			{
				Separation,
				Hibernate,
				Lander,
				Docking,
				Rover
			}

			public partial struct ModelOverride
			{
			}

			/// <summary>
			/// Overrides the localised name and description for the payload chosen by payloadId.
			/// Warning 0649 is suppressed because these fields are never assigned in code.
			/// </summary>
			[Serializable]
			public struct LocalisationOverride
			{
				#region Variables

#pragma warning disable 0649
				[Popup("GetPayloadIds")]
				public string payloadId;
				[Tooltip("If none are set this will be valid for all contexts")]
				public string[] validRequestContexts;
				public string payloadLocalisationNameOverride;
				public string payloadLocalisationDescriptionOverride;
#pragma warning restore 0649

				#endregion

				#region Helper Methods

				/// <summary>
				/// Lazily re-yields every id from DataUtility.GetPayloadIds. It is referenced only
				/// by the string in the Popup attribute on payloadId, so renaming it means changing
				/// that string too.
				/// </summary>
				private IEnumerable<string> GetPayloadIds()
				{
					foreach (string id in DataUtility.GetPayloadIds())
					{
						yield return id;
					}
				}

				#endregion
			}

			/// <summary>
			/// Each of the three empty group subclasses fixes ThresholdGroup to one concrete
			/// threshold type keyed by MarsReadiness.Expertise, and the matching Threshold subclass
			/// adds the single value it carries.
			/// </summary>
			[Serializable]
			public class PayloadReliabilityThresholdGroup : ThresholdGroup<PayloadReliabilityThreshold, MarsReadiness.Expertise>
			{
			}

			[Serializable]
			public class PayloadReliabilityThreshold : Threshold
			{
				public int reliability;
			}

			[Serializable]
			public class PayloadCrewThresholdGroup : ThresholdGroup<PayloadCrewThreshold, MarsReadiness.Expertise>
			{
			}

			[Serializable]
			public class PayloadCrewThreshold : Threshold
			{
				public int maxCrew;
			}

			[Serializable]
			public class PayloadPowerThresholdGroup : ThresholdGroup<PayloadPowerThreshold,MarsReadiness.Expertise>
			{
			}

			[Serializable]
			public class PayloadPowerThreshold : Threshold
			{
				public int powerCapacity;
			}
		}
		
		/// <summary>
		/// The fields listed here, in Copy and in both conversion operators must be kept in step,
		/// because a field added to only some of them is silently dropped when copying or
		/// converting.
		/// </summary>
		[Serializable]
		public class VehicleDesign
		{
			public string localisedName;
			public string customName;
			public string guid;
			public Contractor contractor;
			public VehiclePart booster;
			public VehiclePart upper;
			public VehiclePart supplementary;
			public int supplementaryCount;
			public VehicleUpgrade vehicleUpgrade;
			public bool isTemplate;

			/// <summary>
			/// A non-blank customName wins. Otherwise "Name_" plus localisedName is localised, and
			/// if no Localisation instance exists yet an empty string is returned.
			/// </summary>
			public string Name
			{
				get 
				{
					if (!string.IsNullOrWhiteSpace(customName))
					{
						return customName;
					}
						
					if (Localisation.instance != null)
					{
						return Localisation.instance.Localise("Name_" + localisedName);
					}
						
					return string.Empty;
				}
			}

			/// <summary>
			/// Every new design gets a fresh guid, but Copy and the conversion operators overwrite
			/// it in their initializers, so a copy or converted value keeps the source's guid.
			/// </summary>
			public VehicleDesign()
			{
				guid = System.Guid.NewGuid().ToString();
			}

			/// <summary>
			/// A shallow copy: contractor, parts and upgrade are class references, so the copy
			/// points at the same objects, and changing a part through the copy also changes it for
			/// the source.
			/// </summary>
			public VehicleDesign Copy()
			{
				return new VehicleDesign
				{
					localisedName = this.localisedName,
					customName = this.customName,
					guid = this.guid,
					contractor = this.contractor,
					booster = this.booster,
					upper = this.upper,
					supplementary = this.supplementary,
					supplementaryCount = this.supplementaryCount,
					vehicleUpgrade = this.vehicleUpgrade,
					isTemplate = this.isTemplate
				};
			}

			/// <summary>
			/// Only these ten fields come from the design. Any other state a Vehicle holds is not
			/// taken from it.
			/// </summary>
			public static implicit operator Vehicle(VehicleDesign vehicleDesign)
			{
				return new Vehicle
				{
					localisedName = vehicleDesign.localisedName,
					customName = vehicleDesign.customName,
					guid = vehicleDesign.guid,
					contractor = vehicleDesign.contractor,
					booster = vehicleDesign.booster,
					upper = vehicleDesign.upper,
					supplementary = vehicleDesign.supplementary,
					supplementaryCount = vehicleDesign.supplementaryCount,
					vehicleUpgrade = vehicleDesign.vehicleUpgrade,
					isTemplate = vehicleDesign.isTemplate
				};
			}

			/// <summary>
			/// The reverse conversion drops every Vehicle member other than these ten fields, and
			/// the guid made by the constructor is replaced by the vehicle's.
			/// </summary>
			public static implicit operator VehicleDesign(Vehicle vehicle)
			{
				return new VehicleDesign
				{
					localisedName = vehicle.localisedName,
					customName = vehicle.customName,
					guid = vehicle.guid,
					contractor = vehicle.contractor,
					booster = vehicle.booster,
					upper = vehicle.upper,
					supplementary = vehicle.supplementary,
					supplementaryCount = vehicle.supplementaryCount,
					vehicleUpgrade = vehicle.vehicleUpgrade,
					isTemplate = vehicle.isTemplate
				};
			}
		}

		[Serializable]
		public class VehicleUpgrade
        {
			/// <summary>
			/// One typed effect of an upgrade: type and polarity classify it, value is its
			/// magnitude, and otherAgency names the agency substituted into its localised text.
			/// </summary>
			[Serializable]
            public class Effect
		    {
				public enum EType {
					None,
					VehicleBuildCost,
					VehicleBuildTime,
					LaunchReliability,
					PayloadReliability,
					SuboptimalToOptimal,
					DoubleOptimalBonus,
					ConditionsLimit,
					PositiveEventChance,
					CriticalEventChance,
					NegativeEventChance,
					CrewSurviveLaunch,
					DiplomacyGain,
					SupplmentaryBuildTime,
					SupplmentaryBuildCost,
					NoNegativeEvents,
					NeutralToPositiveEvent,
					NoSupportPenalty,
					CrewSurviveMission,
                    RestartTask
				}

				public enum EPolarity {
					None,
					Neutral,
					Positive,
					Negative
				}

				public string upgradeId;
				public EType type;
				public EPolarity polarity;
				public float value;
				public Agency.Type otherAgency;

				/// <summary>
				/// Every upgradeId containing "Upgrade_SpecialisedComponent" shares one effect key.
				/// Any other id maps to "Effect_" plus the id, so "Upgrade_X" gives
				/// "Effect_Upgrade_X".
				/// </summary>
				private string localisationTag
				{
					get
					{
						if (upgradeId.Contains("Upgrade_SpecialisedComponent"))
						{
							return "Effect_Upgrade_SpecialisedComponent";
						}
						else
						{
							return "Effect_" + upgradeId;
						}
					}
				}

				/// <summary>
				/// Returns the effect key and fills args with alternating name/value pairs for
				/// substitution: value, agency and agencyIcon. Russia is shown as "Soviet_Union"
				/// until View.Simulation reports that the Soviet Union has fallen. agencyIcon is
				/// the same string with its underscores removed, so "Soviet_Union" becomes
				/// "SovietUnion".
				/// </summary>
				public string LocalisationTag(out object[] args)
				{
					string agencyString;

					
					if (otherAgency == Agency.Type.Russia && !View.Simulation.HasSovietUnionFallen())
                    {
                        agencyString = "Soviet_Union";
                    }
                    else
                    {
                        agencyString = otherAgency.ToString();
                    }
                    
					args = new object[] { "value", ValueLocalised, "agency", agencyString, "agencyIcon", agencyString.Replace("_", "") };
					return localisationTag;
				}

				/// <summary>
				/// Localises the key from LocalisationTag with its argument pairs. Building those
				/// args already calls Localisation.instance through ValueLocalised.
				/// </summary>
				public string NameLocalised
				{
					get
					{
						object[] args;
						return Localisation.instance.Localise(LocalisationTag(out args), args);
					}
				}

				/// <summary>
				/// Picks the number format from the unformatted effect text. If that text contains
				/// a percent sign, value is treated as a fraction and scaled, so 0.15 becomes "15";
				/// otherwise 0.15 stays "0.15".
				/// </summary>
				private string ValueLocalised
				{
					get
					{
						if(Localisation.instance.Localise(localisationTag).Contains("%"))
						{
							return (value * 100).ToString();
						}
						else
						{
							return value.ToString();
						}
					}
				}
		    }

			public string id;
            public int era;
            public int points;
            public int cost;
            public Effect effect;
			public string[] researchDependencies;

			/// <summary>
			/// As with the effect key, every id containing "Upgrade_SpecialisedComponent" collapses
			/// to one shared key, so all such upgrades show the same name and description.
			/// </summary>
			private string localisationId
			{
				get
				{
					if (id.Contains("Upgrade_SpecialisedComponent"))
					{
						return "Upgrade_SpecialisedComponent";
					}
					else
					{
						return id;
					}
				}
			}

			/// <summary>
			/// These three static members localise fixed "Upgrade_None" keys and, like the other
			/// text members, need Localisation.instance.
			/// </summary>
			public static string EmptyName
			{
				get { return Localisation.instance.Localise("Name_Upgrade_None"); }
			}

			public static string EmptyDescription
			{
				get { return Localisation.instance.Localise("Description_Upgrade_None"); }
			}

			public static string EmptyEffect
			{
				get { return Localisation.instance.Localise("Effect_Upgrade_None"); }
			}

			/// <summary>
			/// Both branches return the same "Name_" key. The effect only decides whether args
			/// carries an agency pair, using the same Russia rule as Effect.LocalisationTag; with
			/// no effect, args stays null.
			/// </summary>
			public string GetLocalisationTag(out object[] args)
			{
				args = null;
				if (effect != null)
				{
					string agencyString;
					if (effect.otherAgency == Agency.Type.Russia && !View.Simulation.HasSovietUnionFallen())
                    {
                        agencyString = "Soviet_Union";
                    }
                    else
                    {
                        agencyString = effect.otherAgency.ToString();
                    }
					args = new object[] { "agency", agencyString };
					return "Name_" + localisationId;
				}

				return "Name_" + localisationId;
			}

			/// <summary>
			/// Returns only the key. DescriptionLocalised builds the same key itself and localises
			/// it.
			/// </summary>
			public string GetDescriptionTag()
			{
				return "Description_" + localisationId;
			}

			public string NameLocalised {
				get
				{
					object[] args;
					return Localisation.instance.Localise(GetLocalisationTag(out args), args);
				}
			}

			public string DescriptionLocalised {
				get
				{
					return Localisation.instance.Localise("Description_" + localisationId);
				}
			}

			/// <summary>
			/// Delegates to the effect's own text, which includes the formatted value and the
			/// agency arguments.
			/// </summary>
			public string EffectLocalised {
                get
                {
                    return effect.NameLocalised;
                }
            }

			public override string ToString()
			{
                return "UPGRADE " + NameLocalised;
			}
		}

		[Serializable]
		public class VehiclePart
		{
			public const int MaxPartLevel = 5;
            public enum Type
			{
				None,
				Rocket,
				Booster,
				Upper,
				Supplementary,
				Upgrade
			}

			public enum Size
			{
				None,
				Small,
				Medium,
				Heavy
			}

			public enum Fuel
			{
				None,
				Solid,
				Liquid,
				Hypergolic,
				Cryogenic
			}

			public string id;
			public string launchpad;
			public string missionGameplayShuttleOverride;
			public Type type;
            public Size size;
			public Fuel fuel;
			public Distance maxDistance;
            public int mass;
            public int capacity;
            public int reliability;
            public int buildCost;
            public int buildTime;
            public int ratingIncrease;
            public int supplementaryCount;
            public int upgradePoints;
            public int sophistication;
            [Obsolete]
            public string[] researchDependencies = new string[0];
            public HashSet<Agency.Type> agencyTypeDependencies = new HashSet<Agency.Type>();
            public string[] validSupplementaries = new string[0];

            /// <summary>
            /// Returns true for every agency when agencyTypeDependencies is null or empty;
            /// otherwise only agencies in the set may use the part.
            /// </summary>
            public bool CanAgencyUsePart(Agency.Type agency)
            {
                return agencyTypeDependencies == null || agencyTypeDependencies.Count == 0 || agencyTypeDependencies.Contains(agency);
            }

            /// <summary>
            /// Returns a localisation key, not text: type Booster gives "VehiclePart_Booster". The
            /// format call is given no arguments.
            /// </summary>
            public string PartTypeLocalisation() {
                return string.Format(string.Concat("VehiclePart_", this.type), Array.Empty<object>());
            }
			/// <summary>
			/// Likewise returns only the key, "Name_" plus id, which still has to be localised.
			/// </summary>
			public string PartNameLocalisation()
			{
				return string.Format("Name_" + id, Array.Empty<object>());
			}

            public override string ToString()
            {
                return string.Format("{0} ({1})", Localisation.instance.Localise("Name_" + id), id);
            }
        }

		[Serializable]
		public class Milestone
		{
			public string id;
			public PlanetaryBody location;
			public int difficulty;
			public string[] spacepediaIDs;

            public override string ToString()
            {
				return Localisation.instance.Localise("Name_" + id) + " (" + id + ")";
            }
        }
		
		/// <summary>
		/// A training option that earns a per-month bonus, capped at a maximum number of months.
		/// When either nullable modifier is null it counts as 1.
		/// </summary>
		[Serializable]
		public struct MissionTraining
		{
			public enum EType
			{
				None,
				Science,
				Support,
				Funds,
				Diplomacy,
				PayloadReliability,
				LaunchReliability,
			}

			public EType type;
			public float monthBonus;
			public int maxMonths;
			public int months;
			public float? monthBonusModifier;
			public float? maxMonthsModifier;

			/// <summary>
			/// Example: monthBonus 2 with monthBonusModifier 1.2 gives 2.4. A null modifier leaves
			/// it at 2.
			/// </summary>
			public float MonthBonus => monthBonus * (monthBonusModifier ?? 1.0f);

			/// <summary>
			/// The cap is scaled and then rounded through MathUtility.RoundToInt, so maxMonths 10
			/// with modifier 0.8 gives 8.
			/// </summary>
			public int MaxMonths => MathUtility.RoundToInt(maxMonths * (maxMonthsModifier ?? 1.0f));

			/// <summary>
			/// TitleTag is "MissionTraining_" plus the enum name, for example
			/// "MissionTraining_Science". The other tags append "_Description", then "_Crewed" or
			/// "_Short".
			/// </summary>
			public string TitleTag
			{
				get { return String.Format("MissionTraining_{0}", type); }
			}
			public string DescriptionTag
			{
				get { return TitleTag + "_Description"; }
			}

			public string CrewedDescriptionTag
			{
				get { return DescriptionTag + "_Crewed"; }
			}

			public string DescriptionTagShort
			{
				get { return DescriptionTag + "_Short"; }
			}

			/// <summary>
			/// Months beyond the cap earn nothing. With MonthBonus 2.4, months 12 and MaxMonths 8,
			/// Value is 2.4 × 8 = 19.2.
			/// </summary>
			public float Value
			{
				get { return MonthBonus * Mathf.Min(months, MaxMonths); }
			}

			/// <summary>
			/// Returns a new training with modifiers derived from the vehicle's construction trait
			/// and leaves the receiver unchanged. Each matching effect adds its Value as a
			/// percentage to one bonus multiplier that starts at 1, so effects stack additively.
			/// None training comes back as is, including any modifiers it already had.
			/// </summary>
			public MissionTraining GetModifiedTraining(Vehicle vehicle, LaunchRecommendation launchRecommendation, List<CrewMember> astronauts)
			{
				// Don't modify None training.
				if (type == EType.None)
					return this;
				
				// Only the four base fields are copied, so existing modifiers are ignored and
				// rebuilt from 1; calling this on an already modified training does not compound.
				var result = new MissionTraining { type = type, monthBonus = monthBonus, maxMonths = maxMonths, months = months};
				float bonusModifier = 1f;
				float maxVal = 1f;
				
				// With no vehicle or no construction trait, the result carries modifiers of
				// exactly 1 and 1, so MonthBonus and MaxMonths equal their base values.
				if (vehicle?.ConstructionTrait != null)
				{
					
					// Each check uses the effect handed back through the out parameter when
					// HasEffect returns true. This first bonus applies to every training type,
					// while most checks after it also require a matching result.type.
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.MissionTrainingBonus, out ConstructionTraitEffect effect))
					{
						bonusModifier += (float) effect.Value / 100 ;
					}
					
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.MissionTrainingScience, out effect) &&  result.type == EType.Science)
					{
						bonusModifier += (float) effect.Value / 100 ;
					}
					
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.MissionTrainingSupport, out effect) &&  result.type == EType.Support)
					{
						bonusModifier += (float) effect.Value / 100 ;
					}
					
					// Payloads
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.MissionTrainingPayload, out effect) && result.type == EType.PayloadReliability)
					{
						bonusModifier += (float) effect.Value / 100 ;
					}
					
					// Vehicles
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.MissionTrainingVehicle, out effect)&& result.type == EType.LaunchReliability)
					{
						bonusModifier += (float) effect.Value / 100 ;
					}
					
	
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.MissionTrainingFunds, out effect) && result.type == EType.Funds)
					{
						bonusModifier += (float) effect.Value / 100 ;
					}
	
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.MissionTrainingDiplomacy, out effect) &&  result.type == EType.Diplomacy)
					{
						bonusModifier += (float) effect.Value / 100 ;
					}
					
					// Trades cap for speed: the bonus rises by the percentage and the max-months
					// multiplier falls by twice that. With Value 10, bonusModifier gains 0.1 and
					// maxVal drops from 1 to 0.8, whatever the training type.
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.MissionTrainingRate, out effect))
					{
						float val =  (float) effect.Value / 100 ;
						bonusModifier += val;
						maxVal -= (val * 2 );
					}
					
					// Raises the max-months multiplier by its percentage. Together with the rate
					// example above, a Value of 10 here brings maxVal back to 0.9.
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.MissionTrainingMax, out effect))
					{
						maxVal += (float) effect.Value / 100;
					}
					
					// Suboptimal Bonus
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.SubOptimalTrainingBonus, out effect))
					{
						// Counts only when the launch is rated SubOptimal, for any training type.
						if (launchRecommendation == LaunchRecommendation.SubOptimal)
						{
							bonusModifier += (float) effect.Value / 100 ;

						}
					}
					
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewXSupport, out effect) &&   result.type == EType.Support )
					{
						// The four crew-specific bonuses need the trait's crew member to be
						// present in astronauts, matched by guid. A trait with no crew member, or
						// one not in the list, adds nothing.
						if ( vehicle.ConstructionTrait.CrewMember != null)
                        {
							var crew = astronauts.Find((a) => { return a.guid == vehicle.ConstructionTrait.CrewMember.guid; });

							if (crew != null)
							{
								bonusModifier += (float) effect.Value / 100 ;
							}
                        }
					}
					
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewXScience, out effect) && result.type == EType.Science )
					{
						if ( vehicle.ConstructionTrait.CrewMember != null)
						{
							var crew = astronauts.Find((a) => { return a.guid == vehicle.ConstructionTrait.CrewMember.guid; });

							if (crew != null)
							{
								bonusModifier += (float) effect.Value / 100 ;
							}
						}	
					}
					
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewXPayloadReliability, out effect) && result.type == EType.PayloadReliability)
					{
						if ( vehicle.ConstructionTrait.CrewMember != null)
						{
							var crew = astronauts.Find((a) => { return a.guid == vehicle.ConstructionTrait.CrewMember.guid; });

							if (crew != null)
							{
								bonusModifier += (float) effect.Value / 100 ;
							}
						}	
					}
					
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewXLaunchReliability, out effect) && result.type == EType.LaunchReliability)
					{
						if ( vehicle.ConstructionTrait.CrewMember != null)
						{
							var crew = astronauts.Find((a) => { return a.guid == vehicle.ConstructionTrait.CrewMember.guid; });

							if (crew != null)
							{
								bonusModifier += (float) effect.Value / 100 ;
							}
						}	
					}
					
					// Two or more distinct trait levels earn the CrewTiersDifferent bonus; a single
					// shared level earns the CrewTiersSame bonus below.
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewTiersDifferent, out effect) && astronauts.Count >= 2)
					{
						if (astronauts.Select(a => a.Trait.Level).Distinct().Count() >= 2)
						{
							bonusModifier += (float)effect.Value / 100;
						}
					}
					
					// With one shared level the CrewTiersSame bonus is added here instead.
					if ( vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewTiersSame, out effect) && astronauts.Count >= 2)
					{
						if (astronauts.Select(a => a.Trait.Level).Distinct().Count() == 1)
						{
							bonusModifier += (float)effect.Value / 100;
						}
					}

				}

				// Both modifiers are always set, even when they are 1, so neither nullable field
				// is null on a result returned from here.
				result.monthBonusModifier = bonusModifier;
				result.maxMonthsModifier = maxVal;
				return result;
			}
		}

		[Serializable]
		public class Notification
		{
			

            public enum EType {
				ResearchComplete,
				EraAdvanced,
				BuildingComplete,
				DiplomacyStatusChanged,
				OpponentMilestoneComplete,
				AstronautRehabComplete,
				VehicleComplete,
				VehicleRefitComplete,
				LaunchDay,
				MissionContinue,
				InstallationExpiry,
				MarsPreparationUnlocked,
				AstronautRetired,
				PayloadComplete,
				MilestoneChallengeComplete
			}

			public string id;
			public string[] parameters;
			public EType type;
			public int turn;
			public bool resolved;
			
			// String to use to call up the notification in the simulation view
			public string lookupString;

            public override string ToString()
            {
                return Localisation.instance.Localise("Name_" + id) + " (" + id + ")";
            }
        }

		[Serializable]
		public class Contractor
		{
			public enum EffectType
			{
				Cost,
				LaunchRating,
				BuildTime,
				Science,
				ComponentXP,
				Support,
				PayloadReliability
			}

			[Serializable]
			public class Effect
			{
				public EffectType effectType;
				public int value;

				/// <summary>
				/// Whether an effect is negative depends on the stat. For Cost and BuildTime a
				/// positive value is negative, so Cost +10 returns true; for the other five a
				/// negative value is, so Science -5 returns true. Zero, and any value outside the
				/// enum, returns false.
				/// </summary>
				public bool IsEffectNegative()
				{
					switch (effectType)
					{
						case EffectType.Cost:
						case EffectType.BuildTime:
							return value > 0;
						case EffectType.LaunchRating:
						case EffectType.Science:
						case EffectType.ComponentXP:
						case EffectType.Support:
						case EffectType.PayloadReliability:
							return value < 0;
						default:
							return false;
					}
				}
			}

			public string id;
			public bool isState;
			public bool isUnlockedByTrait;
			[Tooltip("Choose NONE for agency if the contractor is available to all agencies.")]
			public Agency.Type agency;
			public Effect[] effects;
			
			/// <summary>
			/// State contractors take the name of the agency passed in. With a null agency, or for
			/// a non-state contractor, "Name_" plus id is localised instead.
			/// </summary>
			public string NameLocalised(Agency agency)
			{
				if (isState && agency != null)
				{
					return agency.NameLocalised;

				}
				
				return Localisation.instance.Localise("Name_" + id);
			}

            /// <summary>
            /// True only when this contractor is flagged isUnlockedByTrait and the given trait is
            /// MoreContractors; any other trait returns false.
            /// </summary>
            public bool IsTraitUnlocked(AgencyTrait.EAgencyTrait trait)
            {
                if (this.isUnlockedByTrait && trait == AgencyTrait.EAgencyTrait.MoreContractors)
                {
                    return true;
                }

                return false;
            }
        }

		[Serializable]
		public class EventPack
		{
			public string id;
			public List<Event> events = new List<Event>();
		}

		[Serializable]
		public partial class Event
		{
			public class Context
			{
				public enum Group
				{
					All,
					Buildings,
					Vehicles,
					Crew,
					ScheduledMissions
				}

				public int turn;

				public Valrovel.Agency agency1;
				public Valrovel.Agency agency2;

				public Building[] buildings;
				public Vehicle[] vehicles;
				public CrewMember[] crew;
				public RequestMissionData[] missionRequests;
				public Mission[] scheduledMissions;
				public Valrovel.Agency.EventIncome[] scienceIncomes;
				
				/// <summary>
				/// Gives the summary only when both agencies and the building, vehicle and crew
				/// arrays are all set; otherwise it falls back to the default object text. The
				/// mission, request and income arrays never appear in it.
				/// </summary>
				public override string ToString()
				{
					if (agency1 != null && agency2 != null && buildings != null && vehicles != null && crew != null)
					{
						return string.Format("({0},{1}) with {2} Buildings, {3} Vehicles, {4} Crew", agency1.type,
							agency2.type, buildings.Length, vehicles.Length, crew.Length);
					}
					else
					{
						return base.ToString();
					}
				}
			}

			[Serializable]
			public partial class Condition
			{
				public Type type;
				/// <summary>
				/// target defaults to Target1 and both argument arrays start empty, so a new
				/// condition never has null arguments.
				/// </summary>
				public Target target = Target.Target1;
				public int[] intArguments = new int[0];
				public string[] strArguments = new string[0];

				public override string ToString()
				{
					return String.Format("CHECK {0} OF {1}", type, this.target);
				}
			}

			public string id;
			public bool alwaysEvaluate;
			[DisabledIf("alwaysEvaluate")]
			public float weight;
			public bool isAI;
			public bool unique;
			public bool background;
			public EventImages.EImageType imageType;

			public Category category;
			/// <summary>
			/// target1 defaults to Agency.Player, while target2 has no default.
			/// </summary>
			public Agency target1 = Agency.Player;
			public Agency target2;
			public List<Condition> conditions = new List<Condition>();
			public List<Option> options = new List<Option>();
			public List<Effect> backgroundEffects = new List<Effect>();

			public string comments;

            public override string ToString()
            {
				return String.Format("EVENT {0} ({1}, {2})", this.id, this.target1, this.target2);
            }
        }
    }
}
