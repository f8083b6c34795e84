/*
 * Defines the serializable setup of a game scenario: timing, funds, target points and milestones,
 * win conditions, per-agency starting state, pairwise diplomacy ratings, event packs and initial
 * event memory. The copy constructors of Scenario and its nested setup classes build new arrays
 * and new nested setup objects, so changing those in a copy leaves the source unchanged.
 * WinCondition instances are the exception: the copy shares them with the source. Modification
 * carries settings such as the human agency type, difficulties, active agencies, and tutorial and
 * auto-resolve flags. GetEventPacks supplies event pack ids from assets under Resources to the
 * Popup attribute.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

#pragma warning disable IDE0019, IDE0031, IDE0090, IDE0005, IDE0060

namespace Valrovel
{
    // ReSharper disable once PartialTypeWithSinglePart
    public partial class Data
    {
        [System.Serializable]
        public class Scenario
        {
            public enum DiplomacyGeneration
            {
                Default,
                Random,
            }

            public string id;
            public int startTurn;
            public int startFunds;
            public int endTurn;
            public int targetPoints;
            public string[] targetMilestones;
            /// <summary>
            /// Defaults to 10 diplomacy slots and 5 agency slots. canChooseAgency reads agencies by
            /// index 0 to 4, so it needs at least five entries.
            /// </summary>
            public DiplomacySetup[] diplomacy = new DiplomacySetup[10];
            public AgencySetup[] agencies = new AgencySetup[5];
            public List<WinCondition> winConditions = new List<WinCondition>();
            /// <summary>
            /// The Popup attribute names GetEventPacks as the source of selectable ids; the field
            /// defaults to an empty array.
            /// </summary>
            [Popup(nameof(GetEventPacks), null)] public string[] eventPacks = { };
            public string[] initialEventMemory = { };

            /// <summary>
            /// Excluded from JSON because it is computed from agencies. It counts the first five
            /// slots that are both active and available to the player, and returns true only for
            /// two or more. For example, one active available agency plus one active unavailable
            /// agency gives a count of 1 and returns false.
            /// </summary>
            [JsonIgnore]
            public bool canChooseAgency
            {
                get
                {
                    int activeCount = 0;
                    for (int i = 0; i < 5; i++)
                    {
                        if (agencies[i].isActive && agencies[i].availableToPlayer)
                        {
                            activeCount++;
                        }
                    }
                    return activeCount > 1;
                }
            }

            public Scenario()
            {
            }

            /// <summary>
            /// Requires every array and list on the source to be non-null, because their lengths
            /// and contents are read directly.
            /// </summary>
            public Scenario(Scenario scenario)
            {
                id = scenario.id;
                startTurn = scenario.startTurn;
                startFunds = scenario.startFunds;
                endTurn = scenario.endTurn;
                targetPoints = scenario.targetPoints;
                // AddRange copies references, so both scenarios share the same WinCondition
                // objects.
                winConditions.AddRange(scenario.winConditions);
                targetMilestones = new string[scenario.targetMilestones.Length];
                System.Array.Copy(scenario.targetMilestones, targetMilestones, scenario.targetMilestones.Length);
                // Each diplomacy and agency slot is rebuilt through its copy constructor, so the
                // copy has the source's lengths rather than the defaults of 10 and 5.
                diplomacy = scenario.diplomacy.Select((d) =>
                {
                    return new DiplomacySetup(d);
                }).ToArray();
                agencies = scenario.agencies.Select((s) =>
                {
                    return new AgencySetup(s);
                }).ToArray();
                eventPacks = new string[scenario.eventPacks.Length];
                System.Array.Copy(scenario.eventPacks, eventPacks, scenario.eventPacks.Length);
                initialEventMemory = new string[scenario.initialEventMemory.Length];
                System.Array.Copy(scenario.initialEventMemory, initialEventMemory, scenario.initialEventMemory.Length);
            }

            /// <summary>
            /// Loads every EventPackScriptableObject under a Resources folder named Events and
            /// yields each pack's id. As an iterator, it does no loading until the result is
            /// enumerated.
            /// </summary>
            private IEnumerable<string> GetEventPacks()
            {
                var events = Resources.LoadAll<EventPackScriptableObject>("Events");
                for (int i = 0; i < events.Length; ++i)
                {
                    yield return events[i].eventPack.id;
                }
            }

            public override string ToString()
            {
                // Formats as the id plus the start turn; for example, id mars with startTurn 3
                // gives "mars (from turn 3)".
                return $"{id} (from turn {startTurn})";
            }

            [System.Serializable]
            public class WinCondition
            {
                public enum Condition : int
                {
                    None,
                    First_Reach_Milestone,
                    First_Reach_Money,
                    First_Reach_Support,
                    First_Reach_Points,
                    Comeback_Highest_Points,
                    Comeback_Highest_Money,
                    Comeback_Highest_Support,
                    Finish_Highest_Points,
                }

                /// <summary>
                /// Pairs a condition kind with an integer requirement and a milestone id list,
                /// which starts empty rather than null.
                /// </summary>
                public Condition condition;
                public int requirement;
                public string[] targetMilestones = new string[0];
            }

            /// <summary>
            /// Defaults are Normal for all three difficulties, tutorial on and RequestMissions
            /// auto-resolve, with five active agency slots.
            /// </summary>
            public class Modification
            {
                public AgencySetup.CustomData playerAgencyCustomData;
                public int startingEra;
                public DiplomacyGeneration diplomacyGeneration;
                public Agency.Type humanAgencyType;

                public Agency.Type[] activeAgencies = new Agency.Type[5];
                public EDifficulty missionDifficulty = EDifficulty.Normal;
                public EDifficulty resourceDifficulty = EDifficulty.Normal;
                public EDifficulty aiDifficulty = EDifficulty.Normal;
                public bool tutorialEnabled = true;
                public EAutoResolve autoResolve = EAutoResolve.RequestMissions;
            }

            [System.Serializable]
            public class BaseLayoutSetup
            {
                public string name;
                public BaseLayout layout;
            }

            [System.Serializable]
            public class BuildingSetup
            {
                public string blueprintID;
                public int x;
                public int y;
                public int r;

                public BuildingSetup()
                {
                }

                public BuildingSetup(BuildingSetup setup)
                {
                    this.blueprintID = setup.blueprintID;
                    this.x = setup.x;
                    this.y = setup.y;
                    this.r = setup.r;
                }
            }

            [System.Serializable]
            public class ContractorSetup
            {
                public string contractorID;
                public int favour;

                public ContractorSetup()
                {
                }

                public ContractorSetup(ContractorSetup setup)
                {
                    this.contractorID = setup.contractorID;
                    this.favour = setup.favour;
                }
            }

            [System.Serializable]
            public class AgencySetup
            {
                public Agency.Type type;
                public bool isActive;
                public int orderIndex;
                public bool availableToPlayer;
                public AgencyBehaviour behaviour;
                public int funds;
                public int support;
                public string baseLayout;
                public string[] completedResearch = new string[0];
                /// <summary>
                /// Nine plot flags by default; the copy constructor uses the source's length
                /// instead.
                /// </summary>
                public bool[] plots = new bool[9];
                public List<BuildingSetup> buildings = new List<BuildingSetup>();
                public string[] milestones = new string[0];
                public string[] initialEventMemory = new string[0];
                public List<ContractorSetup> contractorFavour = new List<ContractorSetup>();
                public List<FundingTier> fundingTiers = new List<FundingTier>();

                public AgencySetup()
                {
                }

                /// <summary>
                /// Copies arrays element by element and rebuilds buildings, contractor favour and
                /// funding tiers through their copy constructors. behaviour is assigned directly
                /// rather than rebuilt.
                /// </summary>
                public AgencySetup(AgencySetup setup)
                {
                    this.type = setup.type;
                    this.isActive = setup.isActive;
                    this.orderIndex = setup.orderIndex;
                    this.availableToPlayer = setup.availableToPlayer;
                    this.behaviour = setup.behaviour;
                    this.completedResearch = new string[setup.completedResearch.Length];
                    System.Array.Copy(setup.completedResearch, this.completedResearch, setup.completedResearch.Length);
                    this.plots = new bool[setup.plots.Length];
                    System.Array.Copy(setup.plots, this.plots, setup.plots.Length);
                    this.baseLayout = setup.baseLayout;
                    this.buildings = setup.buildings.Select((s) =>
                    {
                        return new BuildingSetup(s);
                    }).ToList();
                    this.milestones = new string[setup.milestones.Length];
                    System.Array.Copy(setup.milestones, this.milestones, setup.milestones.Length);
                    this.funds = setup.funds;
                    this.support = setup.support;
                    this.initialEventMemory = new string[setup.initialEventMemory.Length];
                    System.Array.Copy(setup.initialEventMemory, this.initialEventMemory, setup.initialEventMemory.Length);
                    this.contractorFavour = setup.contractorFavour.Select((cf) =>
                    {
                        return new ContractorSetup(cf);
                    }).ToList();
                    this.fundingTiers = setup.fundingTiers.Select((s) =>
                    {
                        return new FundingTier(s);
                    }).ToList();
                }

                [System.Serializable]
                public class CustomData
                {
                    public string customAgencyName;
                    public string customSpriteName;
                    public string customBaseName;
                    public AgencyTrait[] agencyTraits;
                    public DiplomacySetup[] diplomacySetups;
                }
            }

            /// <summary>
            /// One rating for a pair of agencies; Scenario holds ten of these by default.
            /// </summary>
            [System.Serializable]
            public class DiplomacySetup
            {
                public Agency.Type agency1;
                public Agency.Type agency2;
                public int rating;

                public DiplomacySetup()
                {
                }

                public DiplomacySetup(DiplomacySetup setup)
                {
                    this.agency1 = setup.agency1;
                    this.agency2 = setup.agency2;
                    this.rating = setup.rating;
                }
            }
        }
    }
}
