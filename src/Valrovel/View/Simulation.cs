using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Valrovel;
using Valrovel.TechTrees.Runtime;
using Valrovel.Control;
using Valrovel.Model;
using static Valrovel.Data;
using static Valrovel.Data.Event;
using Data.Event.ModifyProjects;
using Data.TechTree;
using MarsRoad.ResearchTree;
using Messages;
using static Valrovel.View.NetMessages;
using UnityEngine;
using EventType = Data.Event.EventType;

namespace Valrovel.View {
    public partial class Simulation {
        public static event OnResearchComplete onResearchComplete;
        public static event OnBuildingComplete onBuildingComplete;
        public static event OnVehiclePartLevelIncrease onVehiclePartLevelIncrease;

        
        const string BuildingAstronautTraining = "Building_AstronautTraining";
        readonly Dictionary<Type, Func<Message, bool>> validators = new Dictionary<Type, Func<Message, bool>>();
        Data.Event.Context templateContext;
        
        public Data gamedata { get; private set; }
        public Universe universe { get; private set; }
        public EventStream<Message> history { get; private set; }
        // Do not modify EventLog, as it is not sent to clients as part of the game state update
        public GameEventLog EventLog { get; private set; }

        // Searches a decision message to see if it has any milestone completions
        private Regex milestonePattern = new Regex(@"(\d+)\s*,\s*(\w+)");
        // Used to circumvent complex simulations when evaluating conditions
        private Regex memoryPattern = new Regex(@"(\w+)\s*=\s*(\d+.\d*)");
        private Dictionary<PlanetaryBody, List<PlanetaryBody>> planetaryBodyMoons = new Dictionary<PlanetaryBody, List<PlanetaryBody>>()
        {
            { PlanetaryBody.Earth, new List<PlanetaryBody>{PlanetaryBody.Moon}},
            { PlanetaryBody.Mars, new List<PlanetaryBody>{PlanetaryBody.Phobos, PlanetaryBody.Deimos}},
            { PlanetaryBody.Jupiter, new List<PlanetaryBody>{ PlanetaryBody.Io, PlanetaryBody.Europa, PlanetaryBody.Ganymede, PlanetaryBody.Callisto}},
            { PlanetaryBody.Saturn, new List<PlanetaryBody>{ PlanetaryBody.Mimas, PlanetaryBody.Iapetus, PlanetaryBody.Enceladus, PlanetaryBody.Rhea, PlanetaryBody.Tethys, PlanetaryBody.Titan, PlanetaryBody.Hyperion, PlanetaryBody.Phoebe, PlanetaryBody.Dione}},
            { PlanetaryBody.Uranus, new List<PlanetaryBody>{ PlanetaryBody.Ariel, PlanetaryBody.Umbriel, PlanetaryBody.Titania, PlanetaryBody.Oberon}},
            { PlanetaryBody.Neptune, new List<PlanetaryBody>{ PlanetaryBody.Triton}},
        };
        readonly HashSet<Data.Event> failedEvents = new HashSet<Data.Event>();
        readonly List<Data.Event.Context> contexts = new List<Data.Event.Context>();
        readonly List<EventOccurance> eventsList = new List<EventOccurance>();
        readonly Dictionary<string, bool> attemptedEvents = new Dictionary<string, bool>();

        public Simulation(Data data, Universe universe = null,  ILogger logger = null) {
            gamedata = data;
            foreach(TechTreeData techTree in gamedata.techTrees)
            {
                foreach(BaseNodeData node in techTree.nodes)
                {
                    node.techTree = techTree.type;
                }
            }
            foreach (Data.Research tech in gamedata.researchRework)
            {
                gamedata.researchCache[tech.id] = tech;
                gamedata.researchCache[tech.id.ToLowerInvariant()] = tech;
            }

            foreach(var missionTemplate in gamedata.missionTemplates)
            {
                gamedata.missionTemplateCache[missionTemplate.id] = missionTemplate;
                gamedata.missionTemplateCache[missionTemplate.id.ToLowerInvariant()] = missionTemplate;
            }

            this.universe = universe;
            history = new EventStream<Message>(logger, null);
            EventLog = new GameEventLog();
            
            SetupListeners();
        }

        public void OnLoad() {
            ValidateResearchSaves();
            foreach (var agency in universe.agencies)
            {
                foreach (var missionPath in agency.missionPaths)
                {
                    // Push any saved mission templates back to AI construction code
                    history.Enqueue(missionPath, true);
                    history.Step();
                }
            }
            
            // Restore recent logs, dropping those that are now out of date
            foreach (var gameEvent in universe.expiredEvents)
            {
                if (gameEvent.Turn > universe.turn - 12)
                {
                    EventLog.AddOccurred(gameEvent);
                }
            }
            universe.expiredEvents.Clear();
            
            // Set up upcoming events on the event log
            foreach (GameEventLog.GameEvent upcomingGameEvent in universe.upcomingEvents)
            {
                EventLog.AddUpcoming(upcomingGameEvent);
            }
            universe.upcomingEvents.Clear();
            EventLog.RefreshEvents(universe.turn, false);
        }

        void ValidateResearchSaves() {
            HashSet<string> validResearchIDs = new HashSet<string>();
            foreach (Agency agency in universe.agencies)
            {
                foreach (TechTreeData techTree in gamedata.techTrees)
                {
                    foreach (var node in techTree.GetTechNodes())
                    {
                        Data.Research research = node.GetResearch(agency.type, this);
                        if (research != null)
                        {
                            if (!agency.researchProgress.ContainsKey(research.id))
                            {
                                agency.researchProgress.Add(research.id, 0);
                            }
                            validResearchIDs.Add(research.id);
                        }
                    }

                    foreach (EraCompletionReward reward in techTree.eraRewards)
                    {
                        Data.Research research = GetResearch(reward.id);
                        if (research != null)
                        {
                            if (!agency.researchProgress.ContainsKey(research.id))
                            {
                                agency.researchProgress.Add(research.id, 0);
                            }
                            validResearchIDs.Add(research.id);
                        }
                    }

                }

                // clear any stale data
                foreach (string researchId in new HashSet<string>(agency.researchProgress.Keys)) //copy so that we can modify the collection when we remove the bad data.
                {
                    if (!validResearchIDs.Contains(researchId))
                    {
                        agency.researchProgress.Remove(researchId);
                        if (agency.researchCompleted.Contains(researchId))
                        {
                            agency.researchCompleted.Remove(researchId);
                        }
                        if (agency.researchTurnCompleted.ContainsKey(researchId))
                        {
                            agency.researchTurnCompleted.Remove(researchId);
                        }

                        if (agency.activeResearch != null && agency.activeResearch.id == researchId)
                        {
                            agency.ClearActiveResearch();
                        }
                    }
                }
            }
        }

        void SetupListeners() {
            history.OnReceived += msg => {
            };

            history.Listen<UniverseCreate>(e => {
                e.Parameters = e.Parameters ?? new UniverseCreateParameters();

                var requiredFields = new List<string>();
                requiredFields.Add("Milestone");
                foreach(var agencyType in e.Parameters.agencies)
                {
                    universe.agencies.Add(new Agency(agencyType, e.Parameters.agencyStartNames[agencyType], gamedata, this, null));
                    foreach (var technology in e.Parameters.agencyTechnologies[agencyType])
                    {
                        var tech = GetResearch(technology);
                        requiredFields.Add(tech.id);
                        universe.agencies[universe.agencies.Count - 1].researchProgress[tech.id] = tech.progressRequired;
                    }
                }

                //just load everything for now.
                requiredFields = gamedata.factionEvents.Select(x => x.type).Concat(gamedata.buildings.Select(x => x.id)).Concat(gamedata.satellites.Select(x => x.id))
                    .Concat(gamedata.EnumerateMissionDeltaV().Select(x => x.id)).Concat(gamedata.EnumerateMissionTemplates().Select(x => x.id)).ToList();

                for (int i = 0; required.Count < requiredFields.Count; i = (i + 1) % Config.eventCycleLayout.Count)
                {
                    required.Push(requiredFields[i]);
                }

                foreach (var evt in gamedata.factionEvents.Where(x => x.type == "Break Through"))
                {
                    foreach(var research in gamedata.Lookup(evt.context).researchGroups.SelectMany(x => x.Value))
                    {
                        //very inefficient.  but need to find the base research type
                        var researchTemplates = gamedata.researchRework.Where(x => x.instancedDescription.Contains(research.ToLowerInvariant()));
                        var researchOpportunities = researchTemplates.Select(x => x.instancedDescription[Mathf.Min(x.instancedDescription.IndexOf("\"id\""), x.instancedDescription.PadRight(10, '|').IndexOf("|",10))]);
                        evt.context = researchOpportunities.First().ToString();

                        var tech = GetResearch(researchOpportunities.First().ToString());

                        if (e.Parameters.agencyEvents.ContainsKey(evt))
                        {
                            e.Parameters.agencyEvents[evt].Add(tech.id);
                        }
                        else
                        {
                            e.Parameters.agencyEvents[evt] = tech.id.AsArray().ToList();
                        }
                    }
                }

                //load starting events
                for (int i = 0; i < 8; ++i)
                {
                    NextEvent();
                }

                foreach(var agencyType in e.Parameters.agencies)
                {
                    foreach (var milestone in e.Parameters.agencyMilestones[agencyType])
                    {
                        AgencyAchieveMilestone(GetAgency(agencyType), Array.Find(gamedata.milestones, x => x.id == milestone), new Mission(gamedata) { name = "Dummy Milestone" }, gamedata.initialDate);
                    }
                }

                universe.date = gamedata.initialDate.Clone();
            });

            history.Listen<UniverseStart>(e => {
                EventLog.RefreshEvents(universe.turn, false);
            });

            history.Listen<AgencyCreate>(e => {
                universe.PopulateUnivseralBuildingsForAgency(e.agency);

                Agency agency = GetAgency(e.agency.type);
                AgencySetFunding(agency, e.agency.fundingLevel);
                AgencySetSupport(agency, e.agency.supportLevel);
                if (agency.hq != null)
                {
                    agency.funds = e.agency.funds;
                    agency.support = e.agency.support;
                }
            });

            history.Listen<AgencyBuyPlotLegacy>(e => {
                Agency agency = GetAgency(e.agency);

                Plot<string> plot = agency.plots.Find(x => x.x == e.x && x.y == e.y);
                if (plot == null)
                {
                    return;
                }
                agency.plots.Remove(plot);

                plot.agency = e.type;
                plot.turnBought = e.turnBought;
                agency.plots.Add(plot);

                if (!agency.hasBoughtFirstPlot)
                {
                    agency.hasBoughtFirstPlot = true;
                    agency.firstPlot = plot;
                }
            });

            history.Listen<BaseLayoutCreate>(e => {
                Agency agency = GetAgency(e.agency);
                agency.baselayout.SetAll(e.baseLayout);
            });

            SetValidator<BlockerRemove>(e => {
                return GetAgency(e.baseType).hq.building.GetEligibleBlockers().Any(x => x.type == e.blockerType);
            });

            history.Listen<BlockerRemove>(e => {
                //remove the blocker from the main colony
                GetAgency(e.baseType).hq.building.Demolish();

                //add it to the invidual base
                Agency agencyOfBase = GetAgency(e.baseType);
                Plot<Blocker> plot = agencyOfBase.plots.Find(x => x.x == e.x && x.y == e.y);
                plot.building = new Blocker() {type = e.blockerType};
                plot.building.Build(gamedata, universe.date);
            });

            SetValidator<BuildingCreate>((e) => {
                return CanAfford(GetAgency(e.agency), GetBuildingPrice(e.buildingType), out string message) && CanAffordTurnPayment(GetAgency(e.agency), GetBuildingWeeklyPrice(e.buildingType), out message);
            });

            history.Listen<BuildingCreate>(e => {
                Agency agency = GetAgency(e.agency);
                Plot<Building> plot = agency.plots.Find(x => x.x == e.x && x.y == e.y);
                if (string.IsNullOrEmpty(e.buildingType)) {
                    plot.building.Demolish(universe.date);
                    if (gamedata.IsUniversalBuilding(plot.building.type))
                    {
                        UniverseilizeBuilding(e.agency, e.buildingType, false);
                    }
                }
                else {
                    plot.building = new Building { type = e.buildingType };

                    if (agency.activeResearch != null)
                    {
                        var researchProcesses = gamedata.Lookup(agency.activeResearch.type).requiredProcesses;
                        float researchSpeed = 1;
                        if((researchProcesses.Contains("Israel") && CountBuildingType(e.agency, "Building_Israel") == 0)
                            || (researchProcesses.Contains("Cooperation") && CountBuildingType(e.agency, "Building_Cooperation") == 0))
                        {
                            foreach(Agency otherAgency in universe.agencies)
                            {
                                if(otherAgency != agency && ((researchProcesses.Contains("Israel") && CountBuildingType(otherAgency.type, "Building_Israel") != 0)
                                    || (researchProcesses.Contains("Cooperation") && CountBuildingType(otherAgency.type, "Building_Cooperation") != 0)))
                                {
                                    float otherResearchSpeed = gamedata.Lookup(otherAgency.activeResearch.type).requiredProcesses.Contains("Indigenous") ? 0.5f : 0.8f;
                                    researchSpeed = Mathf.Max(researchSpeed, otherResearchSpeed);
                                }
                            }
                        }
                        else
                        {
                            researchSpeed = researchProcesses.Contains("Indigenous") ? 0.5f : 0.8f;
                        }

                        ModifyResearchProgress(agency, agency.activeResearch, GetBuildingLife(e.buildingType) / (researchSpeed / 12f));
                        //reassign scientists now that something is down.  This should create an appropriate equilibrium
                        agency.workforceAllocation.ApplyDeath(workForce => workForce.Total - workForce.Sum(allocation => allocation.WorkerDelta(this, workForce)));
                        plot.building.Build(gamedata, universe.date, workForce: agency.workforceAllocation.ApplyFor(plot.building.data));
                        
                        if (researchSpeed < 1)
                        {
                            // because scientists are busy testing out
                            foreach (var technology in agency.techTree.GetUnlockedTechs())
                            {
                                if (!technology.BranchSpecialisation)
                                {
                                    continue;
                                }
                                
                                var researchRequirements = gamedata.Lookup(technology.type).requiredProcesses;
                                if (researchRequirements.Contains("Israel") == researchProcesses.Contains("Israel")
                                    && researchRequirements.Contains("Cooperation") && researchProcesses.Contains("Cooperation"))
                                {
                                    ModifyResearchProgress(agency, technology,  GetBuildingLife(e.buildingType) / (researchSpeed / 12f));
                                }
                            }
                        }
                    }

                    //sub the agency ids with actual agencies
                    plot.building.thresholds = DiplomacyThreshold.GetDiplomacyThreshold(agency, universe.agencies, gamedata);
                    
                    if (gamedata.IsUniversalBuilding(plot.building.type))
                    {
                        UniverseilizeBuilding(e.agency, e.buildingType, true);
                    }
                }
                RefreshStatus(agency, universe.date);

                onBuildingComplete?.Invoke(new StateBuilding(plot.building));
            });

            SetValidator<BuildingCreateLegacy>(e => {
                Agency agency = GetAgency(e.agency);
                Plot<Building> plot = agency.plots.Find(x => x.x == e.x && x.y == e.y);
                if (plot == null) {
                    return false;
                }

                if (string.IsNullOrEmpty(e.buildingType)) {
                    return plot.building != null;
                }
                else {
                    return plot.building == null && CanAfford(agency, GetBuildingPrice(e.buildingType, agency), out string _, true) && plot.allowedType == gamedata.Lookup(e.buildingType).type && IsPlotFree(plot, e.buildingType) && !(plot.building is Blocker);
                }
            });

            history.Listen<BuildingCreateLegacy>(e => {
                Agency agency = GetAgency(e.agency);
                Plot<Building> plot = agency.plots.Find(x => x.x == e.x && x.y == e.y);
                if (string.IsNullOrEmpty(e.buildingType)) {
                    plot.building = null;
                }
                else {
                    plot.building = new Building { type = e.buildingType };
                    plot.building.Build(
                        gamedata,
                        universe.date,
                        workForce: agency.workforceAllocation.ApplyFor(plot.building.data)
                    );
                    if (agency.horizonsBase != null) {
                        plot.building.Activate(universe.date);
                    }
                    agency.workforceAllocation.ApplyDeath(workForce => workForce.Total - workForce.Sum(allocation => allocation.WorkerDelta(this, workForce)));
                }
                RefreshStatus(agency, universe.date);
            });
            
            history.Listen<BuildingDestroy>(e => {
                Agency agency = GetAgency(e.agency);
                Plot<Building> plot = agency.plots.Find(x => x.x == e.x && x.y == e.y);
                if (plot != null) {
                    plot.building = null;
                }
                CheckStatus(agency, universe.date);

            });

            history.Listen<PersonnelSetGroup>(e => {
                Agency agency = GetAgency(e.agency);
                agency.workforceAllocation = new WorkforceAllocationCollection(e.allocationgroup);
            });

            SetValidator<AgencyEndTurn>(e => {
                Agency agency = GetAgency(e.agency);
                return true;
            });

            history.Listen<AgencyEndTurn>(PerformAgencyEndTurn);

            SetValidator<UniverseAdvanceTurn>(e => {
                return true;
            });

            history.Listen<UniverseAdvanceTurn>(e => {
                PerformUniverseEndWeek();
            });
            
            //this is only called to init events
            history.Listen<PopulateUniverseEvents>(e => {
            });

            history.Listen<EventOptionChosen>(e =>
            {
                Agency agency = GetAgency(e.agency);
                var gameEvent = agency.currentEvents.First(gameEvent => gameEvent.effective.id == e.id);

                var result = gameEvent.RunOptionIndex(Context(agency, null, gameEvent.effective.context), e.optionIndex);
                agency.previousEvents.Add(new Agency.PreviousEventOption() { date = universe.date, title = gameEvent.effective.title, type = gameEvent.effective.type, optionIndex = e.optionIndex, result = result });
                agency.currentEvents.Remove(gameEvent);
            });

            history.Listen<EventBackground>(e =>
            {
                Agency agency = GetAgency(e.agency);
                var gameEvent = agency.currentEvents.First(gameEvent => gameEvent.effective.id == e.id);

                var result = gameEvent.RunBackground(e.background, e.weights, Context(agency, null, gameEvent.effective.context), e.random);
                agency.previousEvents.Add(new Agency.PreviousEventOption() { date = universe.date, title = gameEvent.effective.title, type = gameEvent.effective.type, optionIndex = -1, result = result });
                agency.currentEvents.Remove(gameEvent);
            });

            history.Listen<AgencySetAI>(e =>
            {
                Agency agency = GetAgency(e.agency);
                agency.isAI = e.isAI;
            });

            history.Listen<AgencySetActiveResearch>(e =>
            {
                Agency agency = GetAgency(e.agency);
                if (e.research == null)
                {
                    if (agency.activeResearch != null)
                    {
                        var lastResearchData = gamedata.Lookup(agency.activeResearch.type);
                        if (CountBuildingType(e.agency, Building.IndigenousResearch) > 0 && lastResearchData.requiredProcesses.Contains("Indigenous"))
                        {
                            agency.datavault.Add(new DataVault.ResearchIP() { type = agency.activeResearch.type, denomination = universe.date });
                        }
                        agency.activeResearch = null;
                    }
                }
                else
                {
                    Data.Research research = GetResearch(e.research);

                    // Scientists in specific buildings contribute their experience when the research project is assigned to the researcher
                    StateResearch newResearch = new StateResearch(research.type, (int)agency.researchProgress[research.type]);
                    foreach (NumericalSpecial special in agency.workforceAllocation.GetTotalSpecialisation(this, agency))
                    {
                        int civilian = special.count;
                        String name = GetTechNameReferencedBySpecialityId(special.id);

                        if (agency.techTree.TryGetTechNode(name, out TechNodeData techNode))
                        {
                            Data.Research boostResearch = techNode.GetResearch(agency.type);

                            // Apply the Bonus to the proper specific technology from a bonus specific to that technology,
                            // otherwise the bonus applies to everything that it affects.
                            if (boostResearch == research)
                            {
                                // the modifier affects the whole line
                                newResearch.progress += (int)(9 * (Mathf.Pow(0.5f, 1.0f / 12f) / 2 - 0.25f) * civilian * 24 * 30 / (float)Data.Rules.size.area / 2100) + 1;
                            }
                        }
                    }

                    agency.ModifyResearch(newResearch);
                    agency.researchModifiers.Clear(); //Remove any modifiers after the researcher is assigned.
                }
            });


            history.Listen<VehicleDesignSave>(e => {
                Agency agency = GetAgency(e.agency);
                agency.ModifyVehicleTemplate(e.vehicleTemplate);
            });

            history.Listen<VehicleDesignDelete>(e => {
                Agency agency = GetAgency(e.agency);
                agency.RemoveVehicleTemplate(e.vehicleTemplate);
            });
            
            SetValidator<VehicleDesignDelete>(e => {
                Agency agency = GetAgency(e.agency);
                if (agency.launchedVehicles.Any(x => x.template.id == e.vehicleTemplate.id)) {
                    return false;
                }
                return true;
            });

            history.Listen<MissionCreate>(e =>
            {
                Agency agency = GetAgency(e.agency);
                agency.ModifyMission(new Mission
                { 
                    gamedata = gamedata,
                    templateInstance = e.template,
                    name = e.name,
                    description = e.description,
                    guid = e.guid
                });
            });
            
            SetValidator<MissionCreate>(e => {
                Agency agency = GetAgency(e.agency);

                if (e.template.installationId != null)
                {
                    if (!AgencyCreateNewInstallation(agency,
                            new Mission { gamedata = gamedata, templateInstance = e.template, name = e.name,
                                description = e.description }))
                    {
                        return false;
                    }
                }
                
                if (GetAgencyMissionIsLimited(agency, e.templateInstance)) {
                    if (GetAgencyMissionInProgress(agency, e.templateInstance)) {
                        return false;
                    }
                    if (GetAgencyMissionSuccesses(agency, e.templateInstance) >= 1) {
                        return false;
                    }
                }
                
                if (!gamedata.Lookup(e.template.technology).IsActiveByDefault()) {
                    if (!agency.HasResearchedTechnology(e.template.technology))
                        return false;
                }
                
                if (e.templateInstance.targetPlanet == null)
                    return false;
                
                return true;
            });

            // Recreate a payload
            // The client should set all missing paths and missing phase data to this message
            // The payload will be modified server side and send back as one of these
            history.Listen<MissionPayloadBuildOrModify>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);

                var payload = mission.missionPaths.First(x => x.phaseIndex == e.phaseIndex).paths.First(x => x.pathToPayload == e.pathToPayload);
                
                // Restore or remove any ModifyProject tasks that the player may have cancelled, but didnt want to lose points.
                // This action will also remove the modify project task from the mission execute failed list.
                // It's assumed all external sources have validated the necessary resources to perform this action
                if (e.recoverModifyProject)
                {
                    (payload as ConfigModifyProject).SetupModifyProject(agency, universe.date);
                    
                    if (universe.GetAllProjectsForAgencies().ContainsKey(agency.type))
                    {
                        // Add the project to University space before performing validation in future steps.
                        universe.agencyModifyProjectSimulations[agency.type].AddProject(e.agency, payload as ConfigModifyProject);
                    }
                }
                
                // Always perform an update.
                mission.ModifyPayload(e.pathToPayload, e.payload, e.phaseIndex);

                if (e.crew != null)
                {
                    mission.crews.RemoveAll(
                        x => x.Path == e.pathToPayload && x.PhaseIndex == e.phaseIndex);
                }
                UpdateAgencyCrew(agency, e.crew);
                agency.missionsExecuteFailed.RemoveAll(x => x.guid == e.mission && x.flags.HasFlag(e.pathToPayload.AsFlag()));
                
                // We're changing a previously active mission, failure criteria may have changed
                mission.template.GetAllMissionActiveRules(gamedata, mission, false).ForEach(x => mission.failureCriteria.Add(x));
                (mission.template.GetPhase(e.phaseIndex).GetTask(TaskType.ModifyProject, e.pathToPayload) as ModifyProjectTemplate).ModifyAllActiveProjectReferences(mission, universe);
            });
            
            SetValidator<MissionPayloadBuildOrModify>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);

                if (mission.hasBegun)
                    return false;
                if (e.pathToPayload.pathType != PathType.Payload)
                    return false;
                ConfigModifyProject modify = e.payload as ConfigModifyProject;
                if (modify != null)
                {
                    void RemoveInlineApprovalTasks()
                    {
                        while (modify.tasks.Any(x => x.payloadCreated))
                        {
                            modify.RemoveTask(x => x.payloadCreated);
                        }
                    }

                    if (modify.templateId != "ApprovalRequest")
                    {
                        RemoveInlineApprovalTasks();
                    }
                    
                    Payload completedPayload = modify.GetCompletedPayload(universe.date, out float grantedScience);
                    // Inline approval tasks are not valid sub-validators, they sometimes additionally require a modify project in their requirements
                    if (completedPayload is ConfigModifyProject modifyApproval && modifyApproval.templateId == "ApprovalRequest")
                    {
                        RemoveInlineApprovalTasks();
                    }
                    
                    if (!modify.VerifyCompletedPayload(Context(agency, mission), mission.template.outcomeCriticality,
                            out ConfigModifyProject.Task problemTask))
                    {
                        Debug.LogWarning("Blocked trying to add an incomplete config modify project: " + problemTask);
                        return false;
                    }
                    
                    // determine if trying to modify a mars base that doesn't exist
                    if (completedPayload is ConfigModifyProject base_modify && !mission.hasBegun)
                    {
                        if (base_modify.name.Contains("Base"))
                        {
                            var agencyMissions = mission.agency;
                        
                            for (int i = 0; i < agencyMissions.missions.Count; ++i)
                            {
                                var listedMission = agencyMissions.missions[i];
                                if (listedMission.aiMissionPath == null)
                                {
                                    continue;
                                }
                                
                                if (listedMission.name.Contains(base_modify.name.Replace("Base", "")) 
                                    && base_modify.name.Contains(listedMission.name.Replace("Mars Program ", "")))
                                {
                                    if (!listedMission.isActive)
                                    {
                                        return false;
                                    }
                                    else if (agencyMissions.missions[i].aiMissionPath.outcomeCriticality 
                                             + agencyMissions.missions[i].aiMissionPath.overviewCriticality > 0.5)
                                    {
                                        //this shouldn't happen, and doesn' do an exact job of filtering it, but close enough
                                        return false;
                                    }
                                }
                            }
                        }
                    }

                    // Project resource cost was always set to 0 in creating, this was initially happening in material modification code in mission class
                    // but should happen here instead as we can add validation... although this should be validateable via tasks already - however "projects" are "external" inputs
                    if (universe.GetAllProjectsForAgencies().TryGetValue(agency.type, out ModifyProjectSimulation sim)
                        && sim.ValidateAllocationWithProject(new ConfigModifyProject(modify), e.requiredResources, out IEnumerable<string> problemKeys))
                    {
                        //project bookkeeping, try to allocate resources to the project (adds project material cost to already existing allocation cost, if needed)
                        bool isValidated = mission.hasBegun || mission.phaseCount == 0 || mission.template.PhaseCount == 0; //for spacefaring collective missions
                        sim.AssignPermanentProject(modify, e.requiredResources, e.guid, a => {
                            var resources = agency.datavault.Sum(x => x.amount);
                            while (agency.datavault.Exists(x => x.amount > 1))
                            {
                                resources -= 1;
                                if (ValidateSpend(a.agency, new ResourceSplit(Math.Max(0, Math.Min(modify.scienceCost, grantedScience) + resources), 0)).Length == 0)
                                {
                                    break;
                                }
                            }

                            grantedScience = Math.Max(0, Math.Min(modify.scienceCost, grantedScience) + resources);

                            while (agency.datavault.Exists(x => x.amount > 1))
                            {
                                resources -= 1;
                                if (ValidateSpend(a.agency, new ResourceSplit(Math.Max(0, Math.Min(modify.scienceCost, grantedScience) + resources), 0)).Length == 0)
                                {
                                    break;
                                }
                            }

                            grantedScience = Math.Max(0, Math.Min(modify.scienceCost, grantedScience) + resources);

                            while (agency.datavault.Exists(x => x.amount > 1) 
                                   && ValidateSpend(a.agency, new ResourceSplit(modify.scienceCost,
                                        grantedScience)) != "Insufficient funds. "
                                   && ValidateSpend(a.agency, new ResourceSplit(modify.scienceCost, grantedScience)) != "Insufficient resources.")
                            {
                                agency.datavault[agency.datavault.Count - 1] = new DataVault.ResearchIP() { type = "Space Research Progress", amount = agency.datavault[agency.datavault.Count - 1].amount - 1 };
                            }

                            if (grantedScience > 0 && ValidateSpend(a.agency, new ResourceSplit(0, grantedScience)).Length < 1)
                            {
                                SpendResources(a.agency, new ResourceSplit(0, grantedScience));
                            }
                            return isValidated;
                         }, BitFlags.None);
                    }
                    else
                    {
                        Debug.LogWarning("Blocked trying to add an unfunded config modify project - resources.");
                        return false;
                    }
                }

                if (e.payload is MockPayload && (e.newPayload != null || e.pathToPayload.pathType == PathType.Override))
                {
                    return false;
                }
                else
                {
                    if (mission.template.GetPathTask(e.pathToPayload, gamedata, mission) is DecisionTask dTask)
                    {
                        return dTask.optionTemplate.TryGetPayload(e.pathToPayload, mission, out IPayloadTemplate payloadTemplate)
                               && payloadTemplate.Id == e.payload?.id;
                    }
                    else
                    {
                        return mission.template.GetPathTask(e.pathToPayload, gamedata, mission).taskTemplate is PayloadCreateTemplate cTask
                        && cTask.TryGetPayload(e.pathToPayload, out IPayloadTemplate payloadTemplate)
                        && payloadTemplate.Id == e.payload?.id;
                    }
                }
            });
            
            history.Listen<MissionPayloadScrap>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);

                if (universe.GetAllProjectsForAgencies().TryGetValue(e.agency, out ModifyProjectSimulation sim) 
                    && mission.GetModifyProjectReference(e.pathToPayload, e.phaseIndex, out ConfigModifyProject project) == e.estimateToDate.askedByAgency)
                {
                    sim.EnsureProjectExists(project, Context(project), universe, Agency.Paths.Universe);

                    EstimateToDate estimate = new EstimateToDate(project, sim, e.estimateToDate);
                    if (estimate.AreComponentsSequentialAfter())
                    {
                        mission.aiMissionModifyLog.Add(new AIMissionDecisionModifyProjectLog(e.decisionAnnotation, "Completed", e.optionIndex, project, estimate));
                    }
                    else
                    {
                        mission.aiMissionModifyLog.Add(new AIMissionDecisionModifyProjectLog(e.decisionAnnotation, "Scrapped", e.optionIndex, project, estimate));
                        if (e.estimateToDate.askedByAgency)
                        {
                            mission.decisionAnnotation.annotations.Add(e.decisionAnnotation);
                        }
                    }
                }

                while (e.materialResourceModifications.Any()) // This should always run at least once and in the first pass, subsequent calls may fail but later resource types may succeed
                {
                    var mod = e.materialResourceModifications.First();
                    agency.ModifyResource(Context(agency, mission), new[] { mod.Resource }, mod.Amount);

                    e.materialResourceModifications.RemoveAt(0);
                }
                
                if (e.payloadPath != null && e.scrapPayload == null)
                {
                    mission.RemovePayloadPathAndReportSequentialChanges(e.pathToPayload, e.phaseIndex);
                }
                else 
                {
                    var scrappedCopy = e.scrapPayload?.Clone();
                    
                    if (scrappedCopy is ConfigModifyProject modifyProject)
                    {
                        modifyProject.RefundAllocations(mission, universe);
                    }

                    mission.ModifyPayload(e.pathToPayload, e.scrapPayload, e.phaseIndex);

                    if (scrappedCopy is ConfigModifyProject modifyProjectTwo)
                    {
                        mission.RemovePayloadPathAndReportSequentialChanges(e.pathToPayload, e.phaseIndex);
                    }
                }

                if (e.crew != null)
                {
                    mission.crews.RemoveAll(
                        x => x.Path == e.pathToPayload && x.PhaseIndex == e.phaseIndex);
                }

                UpdateAgencyCrew(agency, e.crew);
                if (e.resetAllPersonnelTasks)
                {
                    mission.ResetAllPersonnelTasks();
                }

                agency.missionsExecuteFailed.RemoveAll(x => x.guid == e.mission && x.flags.HasFlag(e.pathToPayload.AsFlag()));

            });
            
            SetValidator<MissionPayloadScrap>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                var payload = mission.missionPaths.First(x => x.phaseIndex == e.phaseIndex).paths.First(x => x.pathToPayload == e.pathToPayload);
                if (mission.hasBegun)
                    return false;
                if (e.pathToPayload.pathType != PathType.Payload)
                    return false;
                if (universe.GetAllProjectsForAgencies().TryGetValue(e.agency, out ModifyProjectSimulation sim) 
                    && payload is ConfigModifyProject project)
                {
                    sim.EnsureProjectExists(project, Context(project), universe, Agency.Paths.Universe);

                    return mission.IsAllocationOfModifyProjectValidWithoutIt(sim, project, out IEnumerable<string> problemKeys);
                }
                return true;
            });
            
            // Recreate a vehicle
            // The client should set all missing paths and missing phase data to this message
            // The payload will be modified server side and send back as one of these
            history.Listen<MissionVehicleBuildOrModify>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                
                mission.ModifyVehicle(e.vehicle, e.phaseIndex);
                UpdateAgencyCrew(agency, e.crew);
                agency.missionsExecuteFailed.RemoveAll(x => x.guid == e.mission && x.flags.HasFlag(Vehicle.Path.AsFlag()));
            });
            
            SetValidator<MissionVehicleBuildOrModify>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                return !mission.hasBegun;
            });
            
            history.Listen<MissionVehicleScrap>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                mission.ModifyVehicle(e.vehicle, e.phaseIndex);
                      
                UpdateAgencyCrew(agency, e.crew);
                agency.missionsExecuteFailed.RemoveAll(x => x.guid == e.mission && x.flags.HasFlag(Vehicle.Path.AsFlag()));
            });
            SetValidator<MissionVehicleScrap>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                return (!mission.hasBegun || (!mission.withinPhase && mission.vehicle == null));
            });
            
            // Schedule a mission
            history.Listen<MissionScheduleOrReschedule>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                mission.rescheduled = true;
                
                mission.diplomacyHistory.Latest.agencyToScore = new Dictionary<EAgency, float>(mission.diplomacyHistory.Latest.agencyToScore);
                
                mission.previousLaunchTurn = mission.launchTurn;
                mission.launchTurn = e.turn;

                agency.missionsExecuteFailed.Clear(); // remove any notification records, because the user has just rescheduled
                mission.modificationsFailed.Clear(); // remove notification records, because the user has just rescheduled, escpecially if they went over prior issue
                mission.launchResult = new Mission.LaunchResult(); // clear this so that the values will be changed when the user goes over validation again after rescheduling
            });
            
            SetValidator<MissionScheduleOrReschedule>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                return !mission.hasBegun;
            });
            
            // Abort a launched mission
            history.Listen<MissionAbort>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                Mission.TaskMission harmlessTask = mission.GetCurrentEndableTask(universe.turn);
                //this would be harmless anyways
                if (e.overrideFailureCriteria || harmlessTask == null || harmlessTask.throwawayChoice)
                {
                    string description;
                    OptionResult result = null;
                    agency.missionsLaunchedSimulations[e.guid].AbortAndResimulate(e.guid, out description, out result);
                }
                else
                {
                    mission.launchResult = new Mission.LaunchResult()
                    {
                        state = Mission.LaunchResult.State.Failure,
                        turnAccrued = universe.turn,
                        criticalFailure = true,
                        PhaseFailed = mission.phaseIndex,
                        TaskFailed = mission.taskIndex,
                        Reason = "Mission aborted.",
                        Results = agency.missions.Find(x => x.guid == e.guid).launchResult.Results,
                    };
                    mission.launchResult.Results.RemoveAll(x => x.End);
                    if (mission.launchResult.Results.Count == 0)
                    {
                        Debug.LogWarning("Mission aborted but there is no failure result to run.");
                    }
                    agency.missionsExecuteFailed.Add((mission.launchResult, agency));
                    agency.missionsLaunchedSimulations.Remove(e.guid);
                }
                agency.missionPathSimulations.Remove(e.guid);
            });

            SetValidator<MissionAbort>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                return mission != null && mission.hasBegun;
            });
            
            // We pass the results from the client up in the message,
            // Once the results are verified to match we apply them here
            history.Listen<MissionSucceedLaunch>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                if (universe.GetAllProjectsForAgencies().TryGetValue(e.agency, out ModifyProjectSimulation sim))
                {
                    mission.RemoveUnrequiredModifyProjectAllocations(sim);
                }
                mission.launchResult = new Mission.LaunchResult()
                {
                    state = Mission.LaunchResult.State.Success,
                    turnAccrued = universe.turn
                };
            });
        
            history.Listen<MissionFailLaunch>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);

                //this can happen because we dont clear mission launch failures
                mission.livePathCosts.Clear();
                mission.liveAgencyCosts.Clear();
                mission.liveCost.Clear();
                mission.modificationsFailed.Clear();
                
                mission.alert = true;
                mission.launchResult = e.launchResult;
                agency.missionsExecuteFailed.Add((mission.launchResult, agency));

                //missions in space farring collective mode continue to be managed by the aimission
                if (!mission.hasBegun)
                {
                    agency.missionPathSimulations.Remove(e.guid);
                    agency.missionsLaunchedSimulations.Remove(e.guid);
                }
            });

            // A restart is the same as a retry/rollback in that it resets the agency and mission status
            // back to the last checkpoint. However, instead of trying to continue, we need to onward to
            // the end of the mission or the restart results.
            SetValidator<MissionTaskRestart>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.guid);

                return (universe.IsBenevolent() && mission.inRetryableTask && mission.phaseCompletionInWhole && !mission.simulatedFailure);
            });
            history.Listen<MissionTaskRestart>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.guid);
                var copy = mission.lastRetryableCheckpoint.Clone();

                copy.retries = 3;

                copy.missionState = Mission.EState.InProgress;
                copy.progress = 0.0f;
                copy.launchResult = new Mission.LaunchResult();
                copy.inRetryableTask = false;
                copy.simulatedFailure = false;

                if (agency.techTree != null)
                {
                    copy.agencyTechTree = agency.techTree.Clone(false);
                    if (e.clearTechTreeModifiers)
                    {
                        agency.techTree.ClearModifyLog();
                    }

                    if (copy.agencyTechTreeOriginal != null)
                    {
                        copy.agencyTechTreeOriginal.RestoreFrom(copy.agencyTechTree);

                        if (e.clearTechTreeModifiers)
                        {
                            copy.agencyTechTreeOriginal.ClearModifyLog();
                        }
                    }
                }
                GetAgency(copy.agency.type).ModifyMission(copy);
            });
            
            // When a mission is simulated to completion, this call is made to finalize and clean the records
            SetValidator<MissionFinish>(e =>
            {
                Agency agency = GetAgency(e.agencyFinishing);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                return mission.ShouldFinish();
            });
            history.Listen<MissionFinish>(e =>
            {
                Mission mission = GetAgency(e.agencyFinishing).missions.Find(x => x.guid == e.mission);
                mission.FinishMission(e.finishTurn);
            });
            
            // This call is the centralized calling point for any server-side phase.
            SetValidator<MissionPhaseFinish>(e => {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                return true;
            });
            history.Listen<MissionPhaseFinish>(e =>
            {
                Agency agency = GetAgency(e.agency);
                Mission mission = agency.missions.Find(x => x.guid == e.mission);
                mission.FinishPhase();
            });

            history.Listen<GameFinish>(e =>
            {
                Debug.Log("The game just ended in " + universe.turn + " turns");
            });
            SetValidator<GameFinish>(e =>
            {
                return universe.NextAgencyTurn();
            });

            // Allow any agency to syphon any resource it wants at any time. The server AI may not be capable
            // of handling this gracefully when applied incorrectly
            history.Listen<AgencyCheat>(e =>
            {
                Agency agency = GetAgency(e.agency);
                for (int i = 0; i < e.resources.Length; ++i)
                {
                    agency.ModifyResource(Context(agency), e.resources[i], e.amounts[i]);
                }
            });

            history.Listen<CrewMemberRename>(e =>
            {
                if (e.redistributePoints)
                {
                    AgencyResearchController.RedistributePoints(e.agency, e.eraTechnologies);
                }
                else if (e.removeChallengingTechnology)
                {
                    AgencyResearchController.RemoveChallengingTechnology(e.agency, e.technologyId);
                }
                else if (e.proposal)
                {
                    var agency = GetAgency(e.agency);

                    switch (e.memberNamespace)
                    {
                        case "challenging":
                            {
                                if (UnityEngine.Random.value * 100 < e.probability)
                                {
                                    foreach (var modifier in e.modifiers)
                                    {
                                        //struct copy will fail because this is actually two instances of the class
                                        agency.challengingTeam.First(x => x.id == e.memberId).modifiers.Add(new Crew.Modifier { id = modifier.id, classSpecific = modifier.classSpecific, probability = modifier.probability, applyMultiplicatively = modifier.applyMultiplicatively });
                                    }
                                    AgencyResearchController.ApplyChallengingHeuristics(e.agency);
                                }
                                break;
                            }
                        case "owner":
                            {
                                if (UnityEngine.Random.value * 100 < e.probability)
                                {
                                    foreach (var trait in e.traits)
                                    {
                                        agency.principalInvestigator.traits.Add(trait);
                                    }
                                }
                                break;
                            }
                    }
                }
                else
                {
                    Debug.Log(JsonUtility.ToJson(e));
                    GetAgency(e.agency).ModifyMemberName(e.memberNamespace, e.memberId, e.name);
                }
            });
            
            SetValidator<CrewMemberRename>(e =>
            {
                Agency agency = GetAgency(e.agency);
                if (e.redistributePoints)
                    return agency.eraTechnologiesAwaitingDivision.Count > 0;
                if (e.removeChallengingTechnology)
                {
                    return agency.gametaNextChallengeNode != null
                        && agency.gametaNextChallengeNode.NodeWithBadEntries()
                        .Exists(x => x.id == e.technologyId);
                }
                if (e.proposal)
                {
                    if (e.memberNamespace == "challenging")
                    {
                        return agency.gametaNextChallengeNode != null
                            && agency.gametaNextChallengeNode.NodeWithBadEntries()
                            .Exists(x => x.id == agency.challengingTeam.First(teammate => teammate.id == e.memberId).assignedTechnologyId);
                    }
                    else if (e.memberNamespace == "scientist")
                    {
                        return agency.researchRequests.Exists(x => x.node.GetChallenge(agency.type, gamedata, agency.techTree) != null && x.node.GetChallenge(agency.type, gamedata, agency.techTree).id == e.memberId);
                    }
                }
                if (e.memberNamespace == "AI")
                {
                    return agency.aiTeam.First(x => x.id == e.memberId).aiMissionId == null && agency.missions.Any(x => x.name != null && x.name.ToLower().Equals(e.name.ToLower()));
                }
                try
                {
                    return !(e.memberNamespace == "owner-generic") || AgencyResearchController.IsKeyPrincipalInvestigatorHeuristicInherentOrCanApply(agency, e.name);
                }
                catch (Exception)
                {
                    Debug.Log(e.memberId);
                    Debug.Log(agency.type);
                    Debug.Log(agency.researchRequests.Count);
                    Debug.Log(agency.researchRequests.Any(y => y.node.GetChallenge(agency.type, gamedata, agency.techTree) != null && y.node.GetChallenge(agency.type, gamedata, agency.techTree).id == e.memberId));
                    return true;
                }
            });
            
            history.Listen<CrewAddRecruit>(e =>
            {
                Agency agency = GetAgency(e.agency);
                agency.challengingTeam.Add(e.person.Key switch
                {
                    "Challenging" => new Crew()
                    {
                        role = Crew.ERole.EngineerInChallenging
                    },
                    "Engineering" => new Crew()
                    {
                        role = Crew.ERole.Debugger
                    }
                });
            });
            history.Listen<CrewRemoveRecruit>(e =>
            {
                Agency agency = GetAgency(e.agency);
                agency.challengingTeam.RemoveAt(0);
            });

            history.Listen<CrewHire>(e =>
            {
                Agency agency = GetAgency(e.agency);

                agency.ModifyCrew(e.nation, e.crew);
                AgencyResearchController.UpdateResearch(agency, gamedata);
            });
            
            SetValidator<CrewHire>(e =>
            {
                Agency agency = GetAgency(e.agency);
                return (
                    e.nation != null ?
                    agency.CashSpendable(universe.date) > Data.Rules.crew.hireCost :
                        agency.CashSpendable(universe.date) > Data.Rules.astronaut.hireCost
                    )
                    && string.IsNullOrEmpty(Spacenautica.GameManager.Instance.crewBay.IsValidSelection(agency));
            });

            history.Listen<CrewDismiss>(e =>
            {
                Agency agency = GetAgency(e.agency);
                agency.ModifyCrew(null, e.crew);
                AgencyResearchController.UpdateResearch(agency, gamedata);
                universe.featureFlags.HasEverFiredSomeoneFromNASA |= e.agency == EAgency.America;
            });
            
            SetValidator<CrewDismiss>(e =>
            {
                Agency agency = GetAgency(e.agency);
                return !agency.assigned.Contains((Crew)e.crew);
            });

            history.Listen<DiplomacyModify>(e =>
            {
                universe.ModifyDiplomacyStatus(e.earth, e.statusScore);
            });

            //Pending territorial claims upknowledged by agency
            history.Listen<MissionRequest>(e =>
            {
                var agency = GetAgency(e.agency);
                var foreignAgency = GetAgency(e.foreignAgency);

                if (!foreignAgency.missionRequests.Any(x => x.Equals(e.request)))
                {
                    foreignAgency.missionRequests.Add(new Data.RequestMissionData(e.request));
                }
                agency.missionRequests.Add(e.request);

                foreignAgency.missionRequestsByAgency[e.agency].Add(e.request);
                
                agency.missionRequestsByAgency[e.foreignAgency].Add(e.request);
                
                var features = gamedata.rules.GetFactionTraits(agency.type, agency.factionRules);
                if (features.TryGetValue(FactionFeatures.PublicOpinion, out IEnumerable<TBoundedOption> values))
                {
                    agency.diplomacy.socialPrestige = Mathf.Clamp(agency.diplomacy.socialPrestige + 
                                                                  values.Sum(value => value.scale) / 12, 0f, 100f);
                }
                
                WorthOfRequests.Request request = new WorthOfRequests.Request(e.request);
                request.agencyAccepted = false;
                request.enemyAccepted = false;
                request.enemyRejected = false;
                request.failed = false;
                request.reason = WorthOfRequests.Request.ERejectReason.Unknown;
                request.status = WorthOfRequests.Request.EStatus.Rejection;
                request.agencyRejected = false;
                request.agencyWeightedExpectedValue = 0f;
                request.cycleSince = 0;
                request.cyclesSpent = 0;
                request.histroyOfDirectTalksCycles = 0;
                request.histroyOfSkirmishCycles = 0;
                request.history = new List<WorthOfRequests.Request.History>();
                request.turnFinish = 0;
                request.turnsFinished = 0;

                if (ResearchController.IsTalkingRequest(request.type))
                {

                    foreignAgency.worthOfRequestsTalks.AddRequest(request);
                }
                else
                {
                    foreignAgency.worthOfRequestsTalks.AddRequest(request);
                }
            });

            history.Listen<ChangeDifficulty>(e =>
            {
                universe.featureFlags.PreviousDifficulty = universe.difficulty;
                universe.difficulty = e.difficulty;

                Data.Rules.ApplyFactions();
                Data.Rules.ApplyDifficulty(e.difficulty);

                //initial implementation of dynamic difficulty adjustment
                float difficulty = Data.Rules.size.difficulty * 2;
                if (universe.difficulty == EDifficulty.University)
                {
                    difficulty *= 0.5f;
                }
                else if (universe.difficulty == EDifficulty.Government)
                {
                    difficulty *= 0.8f;
                }
                else if (universe.difficulty == EDifficulty.Enterprise)
                {
                    difficulty *= 1.2f;
                }
                else if (universe.difficulty == EDifficulty.Pioneer)
                {
                    difficulty *= 1.2f;
                }

                var agency = GetAgency(EAgency.USA);


                if (Config.featureScoreDropsAICrit)
                {
                    float change = 0;
                    if (Config.featureScoreDropsFundsAdjust)
                    {
                        change += Mathf.Min(difficulty * 2, 0.8f);
                    }
                    if (Config.featureScoreDropsCapabilityAdjust)
                    {
                        change -= Mathf.Max(0.2f, Mathf.Min(difficulty / 2, 0.9f));
                    }
                    universe.featureFlags.DifficultyScoreAffectsAI = 1f + change;
                }

                if (Config.featureScoreDropsFundsAdjust)
                {
                    var value = Mathf.Min(difficulty * 2, 0.8f) * agency.CashSpendable(e.date);
                    agency.simulatedMoney += value;
                    agency.AddRecurringFunds(new Agency.EventIncome() { agency = agency, value = value / (12f * 21f), endTurn = universe.turn + 12 * 21 }, Context(agency));
                }

                if (Config.featureScoreDropsCapabilityAdjust)
                {
                    Data.Rules.ApplyAdjustment(agency.type, 1f - Mathf.Max(0.2f, Mathf.Min(difficulty / 2, 0.9f)));
                }
            });
        }

        public void SetValidator<TEvent>(Func<TEvent, bool> validator) where TEvent : Message {
            validators[typeof(TEvent)] = (@event) => validator((TEvent)@event);
        }

        public bool Validate(Message @event) {
            if (@event == null) {
                return false;
            }
            if (validators.TryGetValue(@event.GetType(), out Func<Message, bool> validator)) {
                return validator(@event);
            }
            return true;
        }
        
        void HandleFunc(Mission arg1) {
        }
        
        void ApplyMissionFailureRewards(Agency agency, Mission mission, Data.MissionTemplate.MissionReward missionReward)
        {
            float missionFailureScienceMultiplier = 1;
            if (!agency.HasTrait(Data.AgencyTrait.EAgencyTrait.FailedLaunchScienceReward))
            {
                if (mission.launchResult.state != Mission.LaunchResult.State.Success
                    || mission.template.PhaseCount == 0) //Spacefaring collective missions that didn't actually launch anything in reality shouldn't grant values.
                {
                    return;
                }
            }
            var missionModifiers = GetModifiedAgencyMissionRewards(agency, mission, missionReward);
            int sciencePoints = missionModifiers.Science;
            sciencePoints = Mathf.RoundToInt(missionModifiers.Science * missionFailureScienceMultiplier);
            int failureTurns = GetMissionFailureRewardDuration(mission, missionReward);

            agency.scienceIncomes.Add(new Agency.EventIncome()
            {
                agency = agency,
                context = mission.RewardScienceContext(),
                value = sciencePoints,
                endTurn = universe.turn + failureTurns,
                missionGuid = mission.guid,
            });
            if (mission.IsJointMission)
            {
                mission.templateInstance.jointMission.friendlyAgency.scienceIncomes.Add(new Agency.EventIncome()
                {
                    agency = agency,
                    context = mission.RewardScienceContext(),
                    value = sciencePoints,
                    endTurn = universe.turn + failureTurns,
                    missionGuid = mission.guid,
                });
            }
        }

        // This is scored when a phase of a template is scored, not when the mission has completed
        void ApplyPhaseCompleteRewards(Agency agency, Mission mission, Data.MissionTemplate.MissionReward missionReward, int turnsRemaining, int phaseIndex)
        {
            var missionModifiers = GetModifiedAgencyMissionRewards(agency, mission, missionReward);
            if (mission.IsLastPhase)
            {
                AgencyAchieveMilestone(agency, mission.template.primaryMilestone,
                mission);
            }
            
            var modifier = GetAgencyTurnRewardPercentage(agency, mission);
            GetTurnsRemainingBonuses(turnsRemaining, modifier, missionModifiers);

            mission.UpdateCachedPhaseRewards(phaseIndex, missionModifiers);

            agency.funds += missionModifiers.Funds;
            agency.support += missionModifiers.Support;
            agency.scienceIncomes.Add(new Agency.EventIncome()
            {
                agency = agency,
                context = mission.RewardScienceContext(),
                value = missionModifiers.Science,
                endTurn = universe.turn + missionReward.scienceTurns,
                missionGuid = mission.guid,
            });

            if (mission.IsJointMission)
            {
                var otherAgency = mission.templateInstance.jointMission.friendlyAgency;
                var diplomacy = GetDiplomacy(agency, otherAgency);
                ModifyDiplomacyStatusPoints(diplomacy, missionModifiers.Diplomacy);
                otherAgency.funds += missionModifiers.Funds;
                otherAgency.support += missionModifiers.Support;
                otherAgency.scienceIncomes.Add(new Agency.EventIncome()
                {
                    agency = agency,
                    context = mission.RewardScienceContext(),
                    value = missionModifiers.Science,
                    endTurn = universe.turn + missionReward.scienceTurns,
                    missionGuid = mission.guid,
                });
            }
        }
        
        void ApplyMarsPreparationRewards(Agency agency, Mission mission, Data.MarsReadiness.Experience marsReadinessExperience, bool isMarsPreparationMission)
        {
            Tuple<float, float> IncreaseMarsPreparation(Agency agency)
            {
                float cachedExperience = 0;
                float cachedPreparation = 0;
                
                float experience = marsReadinessExperience.value;
                Valrovel.Model.Modifiers.ModifiedMarsReadiness modifiedValues =
                    GetModifiedAgencyMarsReadiness(agency, mission, experience);
                agency.marsReadinessCurrent.experience.value += modifiedValues.Experience;
                cachedExperience = modifiedValues.Experience;

                if (isMarsPreparationMission)
                {
                    float requiredExperience =
                        gamedata.rules.marsReadinessTarget.preparation.value *
                        (GetMarsPreparationPercentageAmount() / 100f);
                    if (agency.TryCompletePreparationMission(mission.template, universe.turn,
                            requiredExperience))
                    {
                        cachedPreparation = requiredExperience;
                    }
                }

                return new Tuple<float, float>(cachedExperience, cachedPreparation);
            }

            float cachedExperience = 0, cachedPreparation = 0;
            if (HasAgencyUnlockedMarsPreparation(agency))
            {
                (cachedExperience, cachedPreparation) = IncreaseMarsPreparation(agency);
            }
            mission.cachedMarsExperience = cachedExperience;
            mission.cachedMarsPreparation = cachedPreparation;
            if (mission.IsJointMission)
            {
                Agency otherAgency = mission.templateInstance.jointMission.friendlyAgency;
                if (HasAgencyUnlockedMarsPreparation(otherAgency))
                {
                    IncreaseMarsPreparation(otherAgency);
                }
            }
        }
        
        int GetTurnsTilMission(Mission mission)
        {
            return mission.launchTurn - universe.turn;
        }
        
        //=== Installation Controller
        
        public bool AgencyHasActiveInstallations(Agency agency)
        {
            return AgencyHasActiveInstallations(agency, out _);
        }
        
        public bool AgencyHasActiveInstallations(Agency agency, out HashSet<string> installationIds)
        {
            installationIds = new HashSet<string>();
            foreach (var mission in agency.missions)
            {
                if (mission.missionState == Mission.EState.InstallationActive)
                {
                    installationIds.Add(mission.template.installationId);
                }
            }
            return installationIds.Count > 0;
        }
        public bool AgencyHasStartedInstallations(Agency agency)
        {
            return AgencyHasStartedInstallations(agency, out _);
        }
        public bool AgencyHasStartedInstallations(Agency agency, out HashSet<string> installationIds)
        {
            installationIds = new HashSet<string>();
            HashSet<string> installationIdsUnti = new HashSet<string>();
            foreach (Mission mission in agency.missions)
            {
                if (!mission.IsRequestMission && mission.template.IsInstallationMission)
                {
                    if (!mission.IsComplete || mission.IsSuccess)
                    {
                        if (mission.missionState == Mission.EState.InstallationExpired) 
                        {
                            installationIdsUnti.Add(mission.template.installationId);
                        }
                        else
                        {
                            installationIds.Add(mission.template.installationId);
                        }
                    }
                }
            }
            installationIds.ExceptWith(installationIdsUnti);
            return installationIds.Count > 0;
        }
        public bool IsAgencyInstallationActive(Agency agency, string installationId)
        {
            return AgencyHasActiveInstallations(agency, out var installationIds) && installationIds.Contains(installationId);
        }
       
        public bool IsAgencyInstallationStarted(Agency agency, string installationId)
        {
            return AgencyHasStartedInstallations(agency, out var installationIds) && installationIds.Contains(installationId);
        }
        public bool IsAgencyInstallationComplete(Agency agency, string installationId)
        {
            return IsAgencyInstallationComplete(agency, installationId, out _);
        }

        public bool IsAgencyInstallationComplete(Agency agency, string installationId, out Installation installation)
        {
            installation = Array.Find(gamedata.installations, i => i.id == installationId);
            if (installation == null)
            {
                return false;
            }
            foreach (var milestoneId in installation.milestoneDependencies)
            {
                if (!HasAgencyCompletedMilestone(agency, milestoneId))
                {
                    return false;
                }
            }
            return true;
        }
        
        public bool TryGetInstallationLaunchDate(Agency agency, string installationId, out Data.Date date)
        {
            return TryGetInstallationLaunchDate(agency, installationId, out _, out date);
        }
        
        public bool TryGetInstallationLaunchDate(Agency agency, string installationId, out Installation installation, out Data.Date date)
        {
            if (IsAgencyInstallationComplete(agency, installationId, out installation))
            {
                var launchedMissions = new List<Mission>();
                foreach (var milestoneId in installation.milestoneDependencies)
                {
                    var mission = agency.missions.Find(x => x.template.id == milestoneId && x.IsSuccess);
                    if (mission != null)
                    {
                        launchedMissions.Add(mission);
                    }
                }
                launchedMissions.Sort((a, b) => a.completionTurn.CompareTo(b.InstallationEndTurn));
                var lastMissionComplete = launchedMissions.LastOrDefault();
                if (lastMissionComplete != null)
                {
                    date = gamedata.GetDate(lastMissionComplete.InstallationEndTurn - installation.data.lifetime);
                    return true;
                }
            }
            date = null;
            return false;
        }
        
        public bool AgencyCreateNewInstallation(Agency agency, Mission mission)
        {
            if (agency == null || mission == null || mission.template == null || !mission.template.IsInstallationMission || mission.IsRequestMission)
                    return false;

            var installation = Array.Find(gamedata.installations, i => i.id == mission.template.installationId);
            if (installation == null)
                return false;

            // Check Milestone requirements
            // Mission Request has already been validated prior to creation
            foreach (var milestoneId in installation.milestoneDependencies)
            {
                if (!HasAgencyCompletedMilestone(agency, milestoneId))
                {
                    return false;
                }
            }
            var rewards = installation.data;
            int turn = universe.turn + rewards.lifetime;

            mission.InstallationEndTurn = turn;
            
            agency.fundsIncomes.Add(new Agency.EventIncome()
            {
                agency = agency,
                context = mission.InstallationUpkeepContext(),
                value = -rewards.upkeep,
                endTurn = turn,
                missionGuid = mission.guid
            });

            agency.scienceIncomes.Add(new Agency.EventIncome()
            {
                agency = agency,
                context = mission.InstallationScienceContext(),
                value = rewards.science,
                endTurn = turn,
                missionGuid = mission.guid
            });
            
            mission.missionState = Mission.EState.InstallationActive;
            if (!agency.isAI)
            {
                Controller.Instance.spacepedia.UnlockArticle(true, new string[] { installation.LocalisationContext(agency.type) });
            }
            return true;
        }

        public Installation.Data GetInstallationRewards(string installationId)
        {
            var installation = Array.Find(gamedata.installations, i => i.id == installationId);
            if (installation == null)
            {
                return default;
            }
            return installation.data;
        }

        public Installation GetInstallation(string installationId)
        {
            return Array.Find(gamedata.installations, i => i.id == installationId);
        }
        
        public void AgencyDecommissionInstallation(Agency agency, Mission mission)
        {
            if (mission.missionState != Mission.EState.InstallationActive)
                return;
            agency.fundsIncomes.RemoveAll(x => x.context == mission.InstallationUpkeepContext()); // these will expire anyway but in the case of big events this might just be more accurate.
            agency.scienceIncomes.RemoveAll(x => x.context == mission.InstallationScienceContext());
            mission.InstallationEndTurn = universe.turn;
            mission.missionState = Mission.EState.InstallationExpired;
            // Any request missions that have not been started are to be destroyed
            agency.missionRequests.RemoveAll(mr => mr.templateInstance.template.installationId == mission.template.installationId
                                                   && !GetAgencyMissionInProgress(agency, mr.templateInstance, mr.requestMissionType, mr.requestMissionContext));
            // Joint mission requests should have the same rules
            agency.jointMissionRequests.RemoveAll(mr => mr.templateInstance.template.installationId == mission.template.installationId
                                                   && !GetAgencyMissionInProgress(agency, mr.templateInstance, mr.requestMissionType, mr.requestMissionContext));
        }
        
        public int GetMissionDifficulty(Mission mission)
        {
            if (mission == null || mission.template.PhaseCount == 0)
                return 1;
            var milestone = Array.Find(gamedata.milestones, m => m.id == mission.template.id);
            if (milestone == null)
                return 1; // No milestone = lowest difficulty.
            int difficulty = milestone.difficulty;
            if (mission.IsRequestMission)
            {
                if (mission.requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Challenging_1
                    || mission.requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Challenging_2
                    || mission.requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Challenging_3
                ) // Challenging missions are medium difficulty.
                {
                    difficulty++;
                }
            }
            // Any mission that requires slightly better scientific tools increases in difficulty.
            var node = GetNodeFromResearch(mission.template.id);
            if (node != null && node.era == 1)
            {
                bool checkedMissionRules = false;
                foreach (var phase in mission.template.phases)
                {
                    foreach (var task in phase.tasks)
                    {
                        if (task.GetMissionRules(mission).Any())
                        {
                            checkedMissionRules = true;
                            break;
                        }
                    }
                }
                if (checkedMissionRules)
                {
                    difficulty++;
                }
            }
            return Mathf.Clamp(difficulty, 1, 5);
        }

        // This is the view of what will be refunded and what the respective status is
        public int GetAgencyMissionAbortRefund(Agency agency, Mission mission)
        {
            return GetAgencyMissionAbortRefund(agency, mission, out _, out _);
        }
       
        public int GetAgencyMissionAbortRefund(Agency agency, Mission mission, out int payloadPercentage, out int vehiclePercentage)
        {
            if (mission.hasBegun)
            {
                payloadPercentage = 0;
                vehiclePercentage = 0;
                return 0;
            }

            return GetAgencyPayloadRefund(agency, mission, out payloadPercentage) + GetAgencyVehicleRefund(agency, mission, out vehiclePercentage);
        }
        
        public void ApplyAgencyMissionAbortRefund(Agency agency, Mission mission)
        {
            if (mission.hasBegun)
            {
                return;
            }
            ApplyAgencyPayloadRefund(agency, mission);
            ApplyAgencyVehicleRefund(agency, mission);
        }

        public int GetAgencyPayloadRefund(Agency agency, Mission mission)
        {
            return GetAgencyPayloadRefund(agency, mission, out _);
        }
    }
}
