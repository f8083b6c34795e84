/*
 * Builds the game's Data asset from Resources folders and CSV text assets, turning each CSV row
 * into a model object through a family of record converters and small regex parsers. LoadGameData
 * fills one table after another in a fixed order. In play mode with smooth set, each table is
 * handed to a coroutine on Controller.Instance and the loader waits for it; otherwise the whole
 * table is built at once. LoadViewData does the same for ViewData names and credits, and
 * LoadDataInEditor runs both to completion without yielding. Event and mission template lookups
 * read caches that LoadGameData fills, and the agency trait converter also appends into
 * gamedata.rules.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using Valrovel;
using Valrovel.View;
using Valrovel.Model;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;

namespace Valrovel.View
{
    public class GameDataLoader : ScriptableObjectSingleton<GameDataLoader>
    {
        /// <summary>
        /// Matches a word, optionally followed by a space and a signed integer. Group 1 is the word
        /// and group 3 is the number. For example, "flight 4" gives "flight" and "4", while
        /// "flight" alone leaves group 3 unsuccessful. The match is not anchored, so it takes the
        /// first such run anywhere in the text.
        /// </summary>
        static Regex effectRegex = new Regex(@"(\w+)( (-?\d+))?");
        /// <summary>
        /// Matches two words, optionally followed by a space and a signed integer. The number is in
        /// group 4, because group 3 wraps the space and the number together.
        /// </summary>
        static Regex agencyPointRegex = new Regex(@"(\w+) (\w+)( (-?\d+))?");
        /// <summary>
        /// Same shape as the agency point pattern. ParseAdjacency reads the building id from group
        /// 1, the effect name from group 2 and the optional strength from group 4.
        /// </summary>
        static Regex adjacencyRegex = new Regex(@"(\w+) (\w+)( (-?\d+))?");
        static Regex payloadModuleRegex = new Regex(@"(\w+)( (-?\d+))?");
        /// <summary>
        /// This pattern and the next two match a word, an optional space, and an optional second
        /// token of word characters that may start with a minus. For example, "abc -def" gives
        /// groups "abc" and "-def", and a lone word leaves group 2 unsuccessful.
        /// </summary>
        static Regex objectiveRegex = new Regex(@"(\w+) ?(-?\w+)?");
        static Regex objectiveConditionRegex = new Regex(@"(\w+) ?(-?\w+)?");
        static Regex maxDestinationRegex = new Regex(@"(\w+) ?(-?\w+)?");
        /// <summary>
        /// Same shape as effectRegex: a name in group 1 and an optional signed integer in group 3.
        /// </summary>
        static Regex installationRegex = new Regex(@"(\w+)( (-?\d+))?");


        /// <summary>
        /// Every table LoadGameData produces is assigned onto this instance. An existing asset is
        /// reused rather than replaced, so each load overwrites its arrays instead of merging into
        /// them.
        /// </summary>
        [SerializeField]
        private Data gamedata;
        /// <summary>
        /// Read-only view of the serialized Data. It reflects whatever the last LoadGameData call
        /// assigned.
        /// </summary>
        public Data GameData => gamedata;

        /// <summary>
        /// Maps event id to event for GetEventById. It is not serialized and is cleared and rebuilt
        /// on every LoadGameData call. When two packs share an event id, the pack enumerated later
        /// wins.
        /// </summary>
        [NonSerialized]
        IDictionary<string, Data.Event> eventCache = new Dictionary<string, Data.Event>();

        /// <summary>
        /// Maps mission template id to template for GetMissionTemplateById. It is filled at the end
        /// of LoadGameData from gamedata.missionTemplates, which the loader does not build itself.
        /// Duplicate ids keep the last template seen.
        /// </summary>
        [NonSerialized]
        IDictionary<string, Data.MissionTemplate> missionTemplateCache = new Dictionary<string, Data.MissionTemplate>();

        // CSV files
        [SerializeField]
        TextAsset vehiclePartsCSV;
        /// <summary>
        /// Optional: LoadGameData skips the vehicle upgrade table when no asset is assigned. The
        /// other CSV assets it reads have their text read without a null check, so they must be set
        /// before loading.
        /// </summary>
        [SerializeField]
        TextAsset vehicleUpgradesCSV;
        [SerializeField]
        TextAsset researchCSV;
        [SerializeField]
        TextAsset buildingCSV;
        [SerializeField]
        TextAsset milestoneCSV;
        [SerializeField]
        TextAsset contractorsCSV;
        [SerializeField]
        TextAsset vehicleDesignsCSV;
        [SerializeField]
        TextAsset launchEventsCSV;
        [SerializeField]
        TextAsset agencyTraitsCSV;
        [SerializeField]
        TextAsset astronautTraitsCSV;
        [SerializeField]
        TextAsset constructionTraitsCSV;
        [SerializeField]
        TextAsset milestoneChallengesCSV;
        [SerializeField]
        TextAsset missionTrainingCSV;
        /// <summary>
        /// Source of gamedata.researchRework. Each row goes through RecordToResearch.
        /// </summary>
        [SerializeField]
        TextAsset researchReworkCSV;
        /// <summary>
        /// Read only by LoadViewData, which turns each row into GameCreditData through
        /// RecordToCreditData.
        /// </summary>
        [SerializeField]
        TextAsset creditsCSV;

        #region Converters
        /// <summary>
        /// Converts a record to VehiclePart
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        Data.VehiclePart RecordToModule(Spreadsheets.CSV.Record record)
        {
            // List columns drop their blank entries, and the faction list also drops
            // Agency.Type.None, so an empty cell yields an empty collection rather than one
            // holding a blank or None. There is no try/catch here, so a bad enum or number aborts
            // the whole table load.
            return new Data.VehiclePart()
            {
                id = record["id"],
                researchDependencies = record.GetStrings("dependency").Where(s => s != "").ToArray(),
                agencyTypeDependencies = record.GetEnums<Agency.Type>("faction").Where(x => x != Agency.Type.None).ToHashSet(),
                validSupplementaries = record.GetStrings("supplementary").Where(s => s != "").ToArray(),
                launchpad = record["launchpad"],
                type = record.GetEnum<Data.VehiclePart.Type>("type"),
                size = record.GetEnum<Data.VehiclePart.Size>("size"),
                fuel = record.GetEnum<Data.VehiclePart.Fuel>("fuel type"),
                maxDistance = record.GetEnum<Data.Distance>("max destination"),
                missionGameplayShuttleOverride = record.GetString("gameplay override"),
                mass = record.GetInt("gross mass"),
                capacity = record.GetInt("capacity (kg)"),
                reliability = record.GetInt("reliability (%)"),
                buildCost = record.GetInt("build cost"),
                buildTime = record.GetInt("build time"),
                ratingIncrease = record.GetInt("ratingincrease"),
                supplementaryCount = record.GetInt("supplementary count"),
                upgradePoints = record.GetInt("upgrade points")
            };
        }
        /// <summary>
        /// Blank polarity, value and agency cells fall back to Neutral, 0 and Agency.Type.None, so
        /// only effect, era, points and cost must be filled. The row id is copied into
        /// effect.upgradeId, so the effect can name its upgrade once it is detached from it.
        /// Exceptions are not caught here and propagate into LoadGameData.
        /// </summary>
        Data.VehicleUpgrade RecordToVehicleUpgrade(Spreadsheets.CSV.Record record)
        {
            return new Data.VehicleUpgrade()
            {

                id = record["id"],
                effect = new Data.VehicleUpgrade.Effect()
                {
                    upgradeId = record["id"],
                    type = record.GetEnum<Data.VehicleUpgrade.Effect.EType>("effect"),
                    polarity = record.IsEmpty("polarity") ? Data.VehicleUpgrade.Effect.EPolarity.Neutral : record.GetEnum<Data.VehicleUpgrade.Effect.EPolarity>("polarity"),
                    value = string.IsNullOrEmpty(record["value"]) ? 0 : record.GetFloat("value"),
                    otherAgency = string.IsNullOrEmpty(record["agency"]) ? Agency.Type.None : record.GetEnum<Agency.Type>("agency"),
                },
                era = record.GetInt("era"),
                points = record.GetInt("points"),
                cost = record.GetInt("cost"),
                researchDependencies = record.GetStrings("research").Where(s => s != "").ToArray()
            };
        }
        /// <summary>
        /// Converts a record to Building
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        Data.Blueprint RecordToBuilding(Spreadsheets.CSV.Record record)
        {
            // The blueprint is filled field by field because its adjacency and limit tables are
            // built in later steps. The adjacent shape is not set here; LoadGameData computes it
            // after the whole table is loaded.
            var building = new Data.Blueprint();
            building.id = record["id"];
            building.shape = new Shape(record["shape"]);
            building.category = record.GetEnum<Data.Blueprint.Group>("group");
            building.buildTime = record.GetInt("build time");
            building.buildCost = record.GetInt("build cost");
            building.upkeepCost = record.GetInt("upkeep cost");
            building.initialBuildLimit = record.GetInt("build limit");
            // The second argument is the column text that counts as true, in the same way that
            // RecordToAgencyTrait passes "negative" for the type column.
            building.isCritical = record.GetBool("critical", "true");

            var effectEntry = record["effect"];
            // A blank effect cell leaves effect null rather than a zero-strength effect, so
            // readers of blueprint effects must allow for null.
            building.effect = string.IsNullOrEmpty(effectEntry) ? null : ParseEffect(effectEntry);

            // Each non-blank adjacency entry is parsed by ParseAdjacency. For example, "lab speed
            // 2" becomes building "lab" with strength 2.
            building.adjacencyBonuses = record.GetStrings("adjacency")
                .Where(s => s != "")
                .Select(text => ParseAdjacency(text))
                .ToArray();

            building.dependencies = record.GetStrings("dependency")
                .ToArray();

            building.agencyTypeDependencies = record.GetEnums<Agency.Type>("faction").ToHashSet();

            // Each entry pairs a building id with a limit, separated by a colon and/or spaces;
            // empty pieces are dropped. For example, "Lab: 3" splits into "Lab" and "3" and sets
            // limitDependencies["lab"] = 3. Keys are lower-cased, and a repeated key keeps the
            // last limit. Entries that do not give exactly two pieces, or whose limit is not an
            // integer, are logged and skipped; the blueprint is still returned.
            foreach (var entry in record.GetStrings("limit dependency"))
            {
                if (!string.IsNullOrEmpty(entry))
                {
                    var split = entry.Split(new string[] { ":", " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (split.Length == 2)
                    {
                        if (int.TryParse(split[1], out int limit))
                            building.limitDependencies[split[0].ToLowerInvariant()] = limit;
                        else
                            Debug.LogErrorFormat("couldn't convert limit dependency entry '{0}' to int for '{1}'", split[1], building.id);
                    }
                    else
                    {
                        Debug.LogErrorFormat("couldn't split limit dependency entry '{0}' for '{1}'", entry, building.id);
                    }
                }
            }

            return building;
        }
        /// <summary>
        /// The effect column decides which class is built. RewardModification reads a reward target
        /// from the type column. Resource, action, unused-action and per-turn effects read a
        /// resource target from the same column. Every other effect gets the plain base trait with
        /// no target. Any failure is logged and a default trait is returned, so the table still
        /// keeps one entry per row.
        /// </summary>
        Model.AstronautTraits.AstronautTrait RecordToAstronautTrait(Spreadsheets.CSV.Record record)
        {
            try
            {
                var traitID = record.GetEnum<Model.AstronautTraits.AstronautTrait.TraitId>("trait name");
                var effectType = record.GetEnum<Model.AstronautTraits.AstronautTrait.EffectType>("effect");
                int value = record.GetInt("value");
                // The level is read as an int and cast to uint, so the column is expected to be
                // non-negative.
                uint level = (uint)record.GetInt("level");
                float multiplier = record.GetFloat("wagemultiplier");
                bool uniqueMareker = record.GetBool("is unique", "true");
                if (effectType == Model.AstronautTraits.AstronautTrait.EffectType.RewardModification)
                {
                    var rewardMod = record.GetEnum<Model.AstronautTraits.RewardModifierTrait.TargetType>("type");
                    return new Model.AstronautTraits.RewardModifierTrait()
                    {
                        Id = traitID,
                        Type = effectType,
                        Value = value,
                        Level = level,
                        SalaryMultiplier = multiplier,
                        IsUnique = uniqueMareker,
                        Target = rewardMod
                    };
                }
                else if (effectType == Model.AstronautTraits.AstronautTrait.EffectType.ResourceModification
                        || effectType == Model.AstronautTraits.AstronautTrait.EffectType.ActionModification
                        || effectType == Model.AstronautTraits.AstronautTrait.EffectType.UnusedActions
                        || effectType == Model.AstronautTraits.AstronautTrait.EffectType.ResourcePerTurn)
                {
                    var actionType = record.GetEnum<Model.AstronautTraits.ResourceModifierTrait.TargetType>("type");
                    return new Model.AstronautTraits.ResourceModifierTrait()
                    {
                        Id = traitID,
                        Type = effectType,
                        Value = value,
                        Level = level,
                        SalaryMultiplier = multiplier,
                        IsUnique = uniqueMareker,
                        Target = actionType
                    };
                }
                else
                {
                    return new Model.AstronautTraits.AstronautTrait()
                    {
                        Id = traitID,
                        Type = effectType,
                        Value = value,
                        Level = level,
                        SalaryMultiplier = multiplier,
                        IsUnique = uniqueMareker
                    };
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error parsing Astronaut Trait Data. " + ex);
                return new Model.AstronautTraits.AstronautTrait();
            }


        }
        /// <summary>
        /// Unlike the other converters, a failure returns null. The LoadGameData query filters out
        /// nulls, so a bad row is dropped from constructionTraits instead of being kept as a
        /// default. The effects array always has two slots, and a blank effect cell leaves its slot
        /// null.
        /// </summary>
        Model.ConstructionTraits.ConstructionTrait RecordToConstructionTrait(Spreadsheets.CSV.Record record)
        {
            try
            {
                var effect1 = record["effect1"];
                var effect1polarity = record["effect1polarity"];
                var effect1status = record["effect1status"];
                var effect2 = record["effect2"];
                var effect2polarity = record["effect2polarity"];
                var effect2status = record["effect2status"];
                return new Model.ConstructionTraits.ConstructionTrait(
                    record["id"],
                    record.GetEnum<Model.ConstructionTraits.ConstructionTrait.EType>("type"),
                    record.GetInt("era"),
                    record.GetInt("turn"),
                    record.GetInt("weighting"),
                    new Model.ConstructionTraits.ConstructionTraitEffect[]{
                        string.IsNullOrEmpty(effect1) ? null : ParseConstructionTraitEffect(effect1, effect1polarity, effect1status),
                        string.IsNullOrEmpty(effect2) ? null : ParseConstructionTraitEffect(effect2, effect2polarity, effect2status)
                    }
                );
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Error parsing Construction Data. {0}", ex.Message);
                return null;
            }
        }
        /// <summary>
        /// The effect text goes through effectRegex: group 1 becomes the effect type and group 3
        /// the value, defaulting to 0. For example, a name followed by " -2" gives value -2. A
        /// blank polarity is Neutral. Parse errors propagate to RecordToConstructionTrait, which
        /// then drops the row.
        /// </summary>
        Model.ConstructionTraits.ConstructionTraitEffect ParseConstructionTraitEffect(string effect, string polarity, string status)
        {
            var match = effectRegex.Match(effect);
            return new Model.ConstructionTraits.ConstructionTraitEffect(
                match.Groups[1].Value.ToEnum<Model.ConstructionTraits.ConstructionTraitEffect.EType>(),
                string.IsNullOrEmpty(polarity) ? Model.ConstructionTraits.ConstructionTraitEffect.EPolarity.Neutral : polarity.ToEnum<Model.ConstructionTraits.ConstructionTraitEffect.EPolarity>(),
                match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0
            );
        }
        /// <summary>
        /// converts a record to MilestoneChallenge
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        Model.MilestoneChallenge.MilestoneChallenge RecordToMilestoneChallenge(Spreadsheets.CSV.Record record)
        {
            // The constructor is positional, so argument order matters: the header fields, then
            // funds for eras one to four, then a science amount and reduction factor pair for each
            // era. On failure a default challenge is logged and returned, so the row count is
            // unchanged.
            try
            {
                return new Model.MilestoneChallenge.MilestoneChallenge(
                    record.GetString("id"),
                    record.GetEnum<Model.MilestoneChallenge.MilestoneChallenge.EType>("type"),
                    record.GetInt("level"),
                    record.GetInt("milestonecount"),
                    record.GetInt("ranktoachieve"),
                    record.GetInt("turnlimit"),
                    record.GetInt("withinnodes"),
                    record.GetInt("fundseraone"),
                    record.GetInt("fundseratwo"),
                    record.GetInt("fundserathree"),
                    record.GetInt("fundserafour"),
                    record.GetInt("scienceeraone"),
                    record.GetFloat("scireductioneraone"),
                    record.GetInt("scienceeratwo"),
                    record.GetFloat("scireductioneratwo"),
                    record.GetInt("scienceerathree"),
                    record.GetFloat("scireductionerathree"),
                    record.GetInt("scienceerafour"),
                    record.GetFloat("scireductionerafour")
                );
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Error parsing Milestone Challenge Data. {0}", ex.Message);
                return new Model.MilestoneChallenge.MilestoneChallenge();
            }

        }
        /// <summary>
        /// converts a record to Mission Training
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        Data.MissionTraining RecordToMissionTraining(Spreadsheets.CSV.Record record)
        {
            // A failed row becomes a default MissionTraining rather than being dropped, so the
            // array length always equals the row count.
            try
            {
                return new Data.MissionTraining
                {
                    type = record.GetEnum<Data.MissionTraining.EType>("type"),
                    monthBonus = record.GetFloat("bonus"),
                    maxMonths = record.GetInt("max months")
                };
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Error parsing Mission Training Data. {0}", ex.Message);
                return new Data.MissionTraining();
            }

        }
        /// <summary>
        /// converts a record to Agency Trait
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        Data.AgencyTrait RecordToAgencyTrait(Spreadsheets.CSV.Record record)
        {
            // Besides returning the trait, this appends it to gamedata.rules.defaultAgencyTraits
            // for every agency named in usedbyagencies. That is why LoadGameData clears that list
            // before the query runs. Because the Select is lazy, these appends happen while the
            // table is being materialised, not when the query is declared.
            try
            {
                var agencyTrait = new Data.AgencyTrait
                {
                    id = record.GetString("id"),
                    trait = record.GetEnum<Data.AgencyTrait.EAgencyTrait>("effect"),
                    value = record.IsEmpty("value") ? 0 : record.GetFloat("value"),
                    isNegative = record.GetBool("type", "negative"),
                    isPercentageMultiplier = record.GetBool("ispercentagemultiplier", "true"),
                    pointsCost = record.GetInt("cost")
                };
                // Spaces are removed before splitting on commas, so "A, B" and "A,B" both give two
                // names. Enum.Parse is case-sensitive and throws on an unknown name. That happens
                // before any mapping is touched, so a bad name leaves the trait out of every
                // agency's defaults, and the catch returns an empty trait.
                Agency.Type[] agencies = record.GetString("usedbyagencies")
                                                .Replace(" ", "")
                                                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                                .Select(x => (Agency.Type)Enum.Parse(typeof(Agency.Type), x))
                                                .ToArray();
                if (agencies.Length > 0)
                {
                    foreach (var agencyType in agencies)
                    {
                        // Finds this agency's mapper, creating one with this trait as its first
                        // entry when none exists. The same trait instance is shared by every
                        // listed agency, and an agency listed twice receives it twice.
                        int agencyIdx = gamedata.rules.defaultAgencyTraits.FindIndex(x => x.agency == agencyType);
                        if (agencyIdx < 0)
                            gamedata.rules.defaultAgencyTraits.Add(new Data.Rules.AgencyTraitsMapper
                            {
                                agency = agencyType,
                                traits = new List<Data.AgencyTrait> { agencyTrait }
                            });
                        else
                            gamedata.rules.defaultAgencyTraits[agencyIdx].traits.Add(agencyTrait);
                    }
                }

                return agencyTrait;
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Error parsing Mission Training Data. {0} for {1}", ex.Message, record.GetString("id"));
                return new Data.AgencyTrait();

            }

        }
        /// <summary>
        /// Agency.Type.None is removed from the valid agencies, so a blank agency cell leaves the
        /// set empty. Spacepedia ids are kept unfiltered. A failure is logged and yields a default
        /// Research entry.
        /// </summary>
        Data.Research RecordToResearch(Spreadsheets.CSV.Record record)
        {
            try
            {
                return new Data.Research
                {
                    id = record["id"],
                    unlockAtStart = record.GetBool("unlockatstart", "true"),
                    cost = record.GetInt("cost"),
                    expertise = record.GetInt("expertise"),
                    value = record.GetFloat("value"),
                    validAgencies = record.GetEnums<Agency.Type>("agency").Where(x => x != Agency.Type.None).ToHashSet(),
                    SpacepediaIDs = record.GetStrings("spacepedia").ToArray(),
                };
            }
            catch (Exception ex)
            {
                Debug.LogError("Error parsing Research Data. " + ex);
                return new Data.Research();
            }

        }
        /// <summary>
        /// On failure a default credit entry is returned, so the credits keep one item per row.
        /// </summary>
        Model.GameCreditData.GameCreditData RecordToCreditData(Spreadsheets.CSV.Record record)
        {
            try
            {
                return new Model.GameCreditData.GameCreditData
                (
                    record.GetEnum<Model.GameCreditData.GameCreditData.EObjectType>("objecttype"),
                    record.GetString("text"),
                    record.GetEnum<Model.GameCreditData.GameCreditData.EStyle>("textstyle")
                );
            }
            catch (Exception ex)
            {
                Debug.LogError("Error parsing Credit Data. " + ex);
                return new Model.GameCreditData.GameCreditData();
            }
        }
        #endregion

        /// <summary>
        /// Each table is a lazy Select over CSV records, so conversion only runs when it is
        /// materialised, either through ToArrayCO on a Controller coroutine or through ToArray.
        /// Because every coroutine is yielded before the next table starts, each assignment is
        /// complete before later steps read it. The order is relied on in two places: the adjacency
        /// pass needs blueprints, and the agency trait list must be cleared before agency traits
        /// are converted.
        /// </summary>
        public IEnumerator LoadGameData(bool smooth = true, params string[] spreadsheetNames)
        {
            // An existing Data is kept, so serialized fields this loader never assigns, such as
            // rules and missionTemplates, survive a reload.
            gamedata = gamedata != null ? gamedata : new Data();

            // Event packs are sorted by id in descending order. When the cache below is filled, an
            // event id present in several packs ends up pointing at the copy from the pack that
            // sorts last.
            gamedata.eventPacks = Resources.LoadAll<EventPackScriptableObject>("Events")
                .Select(x => x.eventPack)
                .OrderByDescending(e => e.id)
                .ToArray();

            // cache event packs
            eventCache.Clear();
            foreach (var ep in gamedata.eventPacks)
                foreach (var e in ep.events)
                    eventCache[e.id] = e;

            // Each TechTree asset is wrapped in a TechTreeData in the same order Resources returns
            // it.
            var techTrees = Resources.LoadAll<TechTree>("TechTrees");
            gamedata.techTrees = new TechTreeData[techTrees.Length];
            for (int i = 0, n = techTrees.Length; i < n; i++)
            {
                gamedata.techTrees[i] = new TechTreeData(techTrees[i]);
            }

            gamedata.scenarios = Resources.LoadAll<ScenarioAsset>("Scenarios")
                .Select(i => i.scenario)
                .OrderByDescending(e => e.id)
                .ToArray();


            // Only the first EventImages asset under ImageData is used. The folder must hold at
            // least one, or indexing the empty array throws.
            gamedata.eventImages = Resources.LoadAll<EventImages>("ImageData")[0];

            var moduleOperation =
                    Spreadsheets.CSV.RecordsFromCSV(vehiclePartsCSV.text,
                                                    "id", "type", "gross mass", "size",
                                                    "fuel type", "capacity (kg)", "max destination",
                                                    "launchpad", "reliability (%)", "build cost", "build time",
                                                    "ratingincrease")
                              .Select(RecordToModule);
            // Every table uses this same branch. In play mode with smooth set, ToArrayCO runs on
            // Controller.Instance and assigns through its callback. Otherwise the query is
            // materialised immediately, which is also the path LoadDataInEditor depends on.
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(moduleOperation.ToArrayCO(result => gamedata.vehicleParts = result));
            }
            else
            {
                gamedata.vehicleParts = moduleOperation.ToArray();
            }

            // The vehicle upgrade table is optional. Without its asset, gamedata.vehicleUpgrades
            // keeps its previous value.
            if (vehicleUpgradesCSV != null)
            {
                var vehicleUpgradesOperation =
                    Spreadsheets.CSV.RecordsFromCSV(vehicleUpgradesCSV.text,
                                                    "id", "effect", "polarity", "status", "value", "points", "cost",
                                                    "research")
                              .Select(RecordToVehicleUpgrade);
                if (Application.isPlaying && smooth)
                {
                    yield return Controller.Instance.StartCoroutine(vehicleUpgradesOperation.ToArrayCO(result => gamedata.vehicleUpgrades = result));
                }
                else
                {
                    gamedata.vehicleUpgrades = vehicleUpgradesOperation.ToArray();
                }
            }

            // Milestones are converted inline with no try/catch, so one malformed difficulty or
            // location aborts the load.
            var milestoneOperation =
                    Spreadsheets.CSV.RecordsFromCSV(milestoneCSV.text, "milestone")
                              .Select(record => new Data.Milestone()
                              {
                                  id = record["milestone"],
                                  difficulty = record.GetInt("difficulty"),
                                  location = record.GetEnum<Data.PlanetaryBody>("location"),
                                  spacepediaIDs = record.GetStrings("spacepedia").ToArray()
                              });
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(milestoneOperation.ToArrayCO(result => gamedata.milestones = result));
            }
            else
            {
                gamedata.milestones = milestoneOperation.ToArray();
            }

            // isUnlockedByTrait checks for a blank cell first, so an empty agencytraitunlocked
            // column reads as false without going through GetBool.
            var contractorsOperation =
                Spreadsheets.CSV.RecordsFromCSV(contractorsCSV.text,
                                                "id", "country")
                          .Select(record => new Data.Contractor()
                          {
                              id = record["id"],
                              isState = record.GetBool("state", "true"),
                              agency = record.GetEnum<Agency.Type>("country"),
                              isUnlockedByTrait = !record.IsEmpty("agencytraitunlocked") && record.GetBool("agencytraitunlocked", "true"),
                              effects = record.GetStrings("effect")
                                   .Where(s => s != "")
                                   .Select(text => ParseContractorEffect(text))
                                   .ToArray()
                          });
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(contractorsOperation.ToArrayCO(result => gamedata.contractors = result));
            }
            else
            {
                gamedata.contractors = contractorsOperation.ToArray();
            }

            // Shared out-variable for every launch event row. bool.TryParse accepts "true" or
            // "false" in any letter case, and any other text, including a blank cell, gives false.
            bool isFirstTurn = false;
            // targettype and value are parallel comma-separated lists that ParseLaunchEventData
            // pairs up by position.
            var launchEventsOperation =
                Spreadsheets.CSV.RecordsFromCSV(launchEventsCSV.text,
                                                "id")
                          .Select(record => new Mission.LaunchResult.LaunchEvent()
                          {
                              id = record["id"],
                              type = record.GetEnum<Mission.LaunchResult.LaunchEvent.Type>("type"),
                              eventDatas = ParseLaunchEventData(record["targettype"], record["value"]),
                              isFirstTurnOnly = bool.TryParse(record["isfirstturnonly"], out isFirstTurn) ? isFirstTurn : false,
                              rating = record.GetEnum<Mission.LaunchResult.LaunchEvent.Rating>("rating"),
                              requirement = record.GetEnum<Mission.LaunchResult.LaunchEvent.Requirement>("requirement")
                          });
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(launchEventsOperation.ToArrayCO(result => gamedata.launchEvents = result));
            }
            else
            {
                gamedata.launchEvents = launchEventsOperation.ToArray();
            }

            // Research rows carry agency and Spacepedia lists; RecordToResearch logs failed rows
            // and keeps them as defaults.
            var researchOperation =
                Spreadsheets.CSV.RecordsFromCSV(researchReworkCSV.text, "id", "cost", "expertise")
                          .Select(RecordToResearch);
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(researchOperation.ToArrayCO(r => gamedata.researchRework = r));
            }
            else
            {
                gamedata.researchRework = researchOperation.ToArray();
            }

            // Blueprint rows go through RecordToBuilding, which also parses effects, adjacency
            // bonuses and limit dependencies.
            var blueprintsOperation =
                    Spreadsheets.CSV.RecordsFromCSV(buildingCSV.text,
                                                    "id", "shape", "group", "build cost", "build time", "build limit")
                              .Select(RecordToBuilding);
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(blueprintsOperation.ToArrayCO(result => gamedata.blueprints = result));
            }
            else
            {
                gamedata.blueprints = blueprintsOperation.ToArray();
            }

            // we can't serialize this data on Unity 2018.3, but it's pretty cheap to calculate at runtime
            for (int i = 0; i < gamedata.blueprints.Length; i++)
            {
                // The adjacent shape is derived from each blueprint's shape after the whole table
                // is assigned, so it is recomputed on every load.
                gamedata.blueprints[i].adjacent = gamedata.blueprints[i].shape.GetAdjacenyShape();
            }

            // Astronaut traits are typed per row by their effect column; see
            // RecordToAstronautTrait.
            var astronautTraitsOperation =
                    Spreadsheets.CSV.RecordsFromCSV(astronautTraitsCSV.text,
                                                    "Trait Name", "Effect", "Type", "Value", "Level", "WageMultiplier", "Is Unique")
                              .Select(RecordToAstronautTrait);
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(astronautTraitsOperation.ToArrayCO(result => gamedata.astronautTraits = result));
            }
            else
            {
                gamedata.astronautTraits = astronautTraitsOperation.ToArray();
            }

            // The Where removes the nulls that RecordToConstructionTrait returns for bad rows, so
            // constructionTraits can be shorter than the CSV.
            var constructionTraitsOperation =
                    Spreadsheets.CSV.RecordsFromCSV(constructionTraitsCSV.text,
                                                    "ID", "Type", "Era", "Turn", "Weighting", "Effect1")
                              .Select(RecordToConstructionTrait)
                              .Where(x => x != null);
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(constructionTraitsOperation.ToArrayCO(result => gamedata.constructionTraits = result));
            }
            else
            {
                gamedata.constructionTraits = constructionTraitsOperation.ToArray();
            }

            // No column names are passed alongside the text here, unlike the earlier tables.
            var milestoneChallengesOperation =
                    Spreadsheets.CSV.RecordsFromCSV(milestoneChallengesCSV.text)
                              .Select(RecordToMilestoneChallenge);
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(milestoneChallengesOperation.ToArrayCO(result => gamedata.milestoneChallenges = result));
            }
            else
            {
                gamedata.milestoneChallenges = milestoneChallengesOperation.ToArray();
            }

            var missionTrainingsOperation =
                    Spreadsheets.CSV.RecordsFromCSV(missionTrainingCSV.text)
                              .Select(RecordToMissionTraining);
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(missionTrainingsOperation.ToArrayCO(result => gamedata.missionTrainings = result));
            }
            else
            {
                gamedata.missionTrainings = missionTrainingsOperation.ToArray();
            }

            // RecordToAgencyTrait appends to this list as rows are converted. Without this clear,
            // every reload would add the same traits again.
            gamedata.rules.defaultAgencyTraits.Clear();
            var agencyTraitsOperation =
                    Spreadsheets.CSV.RecordsFromCSV(agencyTraitsCSV.text)
                              .Select(RecordToAgencyTrait);
            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(agencyTraitsOperation.ToArrayCO(x => gamedata.agencyTraits = x));
            }
            else
            {
                gamedata.agencyTraits = agencyTraitsOperation.ToArray();
            }

            // cache missiontemplates
            foreach (var mt in gamedata.missionTemplates)
                missionTemplateCache[mt.id] = mt;

        }

        /// <summary>
        /// Fills the ViewData singleton rather than gamedata. Vehicle and crew names are converted
        /// by their own name lists, and the credits come from creditsCSV. Smooth mode yields one
        /// coroutine per list in turn.
        /// </summary>
        public IEnumerator LoadViewData(bool smooth = true)
        {
            var viewdata = ScriptableObjectSingleton<ViewData>.instance;

            var gameCreditDataQuery =
                    Spreadsheets.CSV.RecordsFromCSV(creditsCSV.text)
                              .Select(RecordToCreditData);

            if (Application.isPlaying && smooth)
            {
                yield return Controller.Instance.StartCoroutine(viewdata.vehicleNames.RecordToNamesCo());
                yield return Controller.Instance.StartCoroutine(viewdata.crewNames.RecordToNamesCo());
                yield return Controller.Instance.StartCoroutine(gameCreditDataQuery.ToArrayCO(x => viewdata.gameCreditData = x));
            }
            else
            {
                viewdata.vehicleNames.RecordToNames();
                viewdata.crewNames.RecordToNames();
                viewdata.gameCreditData = gameCreditDataQuery.ToArray();
            }

        }

        /// <summary>
        /// Localisations are loaded first, then both loaders are drained by calling MoveNext until
        /// they finish. With smooth false neither loader starts a Controller coroutine, so each
        /// finishes on the first MoveNext. The single spreadsheet name is passed as a one-element
        /// params array. OnValidate runs on the fully loaded data before it is returned.
        /// </summary>
        public Data LoadDataInEditor(string spreadsheetName = "")
        {
            ScriptableObjectSingleton<Localisation>.instance.LoadLocalisations();

            var result = LoadGameData(smooth: false, spreadsheetNames: spreadsheetName);
            while (result.MoveNext()) { }
            result = LoadViewData(smooth: false);
            while (result.MoveNext()) { }

            gamedata.OnValidate();

            return gamedata;
        }

        /// <summary>
        /// Fixed mapping from two template ids to payload module ids. Any other id gives a payload
        /// whose moduleIds is an empty array, not null.
        /// </summary>
        public static Data.Payload GetPayloadFromMissionTemplateId_TEMP(string missionTemplateId)
        {
            string[] modules = new string[0];

            switch (missionTemplateId)
            {
                case "Artificial Satellite":
                    modules = new string[] { "Communication_1", "Observation_1" };
                    break;

                case "Satellite Repair":
                    modules = new string[] { "Communication_3", "Obsevation_2", "Navigation_2" };
                    break;
            }

            return new Data.Payload()
            {
                moduleIds = modules
            };
        }

        /// <summary>
        /// Effect text such as "flight 4" gives type from group 1 and strength 4 from group 3.
        /// Without a number the strength is 0.
        /// </summary>
        Data.Effect ParseEffect(string effect)
        {
            var match = effectRegex.Match(effect);
            return new Data.Effect()
            {
                type = match.Groups[1].Value.ToEnum<Data.Effect.Type>(),
                strength = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0
            };
        }
        /// <summary>
        /// Returns null and logs an error when the text contains no word characters, because group
        /// 1 then fails to match. Otherwise it parses the same way as ParseEffect.
        /// </summary>
        [Obsolete]
        Data.Research_Legacy.Repeatable ParseRepeatable(string repeatable)
        {
            //reg ex
            //eg: flight 4
            //group 1 = effect, group 3 = strength

            var match = effectRegex.Match(repeatable);
            if (!match.Groups[1].Success)
            {
                Debug.LogError("Error parsing repeatable effect");
                return null;
            }
            return new Data.Research_Legacy.Repeatable()
            {
                effect = match.Groups[1].Value.ToEnum<Data.Research_Legacy.RepeatableEffect>(),
                value = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0
            };
        }
        /// <summary>
        /// Contractor effects use effectRegex too: a name with an optional signed value that
        /// defaults to 0.
        /// </summary>
        Data.Contractor.Effect ParseContractorEffect(string effect)
        {
            var match = effectRegex.Match(effect);
            return new Data.Contractor.Effect()
            {
                effectType = match.Groups[1].Value.ToEnum<Data.Contractor.EffectType>(),
                value = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0
            };
        }
        /// <summary>
        /// Both lists are split on commas with empty pieces removed, and the longer list sets the
        /// entry count. A missing target becomes "" and a missing value 0. For example, "a,b" with
        /// "5" gives (a, 5) and (b, 0). int.Parse allows surrounding spaces, but non-numeric text
        /// throws out of the launch event load.
        /// </summary>
        List<Mission.LaunchResult.LaunchEvent.EventData> ParseLaunchEventData(string target, string value)
        {
            string[] targetSplit = target.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            string[] valueSplit = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            List<Mission.LaunchResult.LaunchEvent.EventData> eventData = new List<Mission.LaunchResult.LaunchEvent.EventData>();
            for (int i = 0; i < targetSplit.Length || i < valueSplit.Length; i++)
            {
                eventData.Add(new Mission.LaunchResult.LaunchEvent.EventData
                {
                    target = i < targetSplit.Length ? targetSplit[i] : "",
                    value = i < valueSplit.Length ? int.Parse(valueSplit[i]) : 0,
                });
            }
            return eventData;
        }
        /// <summary>
        /// Unlike the two-part effect text, the adjacency text has a leading building id. For
        /// example, "lab speed 2" gives strength 2, and with the number left off the strength is 0.
        /// </summary>
        Data.Blueprint.AdjacencyBonus ParseAdjacency(string adjacency)
        {
            //reg ex
            //eg: threepods positiveThree
            //group 1 = buildingID, group 2 = effect, group 4 = value
            var match = adjacencyRegex.Match(adjacency);
            return new Data.Blueprint.AdjacencyBonus()
            {
                buildingID = match.Groups[1].Value,
                effect = new Data.Effect()
                {
                    type = match.Groups[2].Value.ToEnum<Data.Effect.Type>(),
                    strength = match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : 0
                }
            };
        }

        /// <summary>
        /// Only events cached by LoadGameData can be found. A miss is logged and returns null. A
        /// null id throws from the dictionary lookup instead.
        /// </summary>
        public Data.Event GetEventById(string name)
        {
            if (eventCache.ContainsKey(name))
            {
                return eventCache[name];
            }
            else
            {
                Debug.LogError("NO EVENT FOUND FOR ID: '" + name + "'");
                return null;
            }
        }

        /// <summary>
        /// The result depends on the cache filled at the end of LoadGameData. An unknown id logs an
        /// error and returns null, so callers must check the result.
        /// </summary>
        public Data.MissionTemplate GetMissionTemplateById(string name)
        {
            if (missionTemplateCache.ContainsKey(name))
            {
                return missionTemplateCache[name];
            }
            else
            {
                Debug.LogError("NO MissionTemplate FOUND FOR ID: '" + name + "'");
                return null;
            }
        }
    }
}
