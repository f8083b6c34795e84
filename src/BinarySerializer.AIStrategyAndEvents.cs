/*
 * Converts several game data types to and from byte arrays through BinarySerializerHelper, with
 * static methods on the partial BinarySerializer class. Each SerializeImpl gets a helper for an
 * object reference, writes members under keys made of "@" plus the member name, and returns the
 * helper's serialized bytes. Each UnserializeImpl_ method builds a helper over the bytes, creates
 * an instance and reads the same keys back into it. A writer and its reader must therefore agree
 * on every key string and every type argument. Scalars, enums, plain arrays, nested objects and
 * object arrays each use their own pair of helper calls.
 */
using System;
using UnityEngine;

using static Valrovel.Data;
using static Valrovel.Data.Event;


public partial class BinarySerializer : MonoBehaviour
{
    static private Valrovel.AIStrategy UnserializeImpl_Valrovel_AIStrategy(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        // The instance must exist before any read, because every GetObject callback below closes
        // over ob and writes into it.
        Valrovel.AIStrategy ob = new Valrovel.AIStrategy();
        Valrovel.AIStrategy.EState State;;
        int MarsReadinessTargetPercentage;;
        int currentMilestoneIndex;;
        // The milestone index is read first and copied onto the strategy right away.
        helper.Get(out currentMilestoneIndex, "@currentMilestoneIndex");
        ob.currentMilestoneIndex = currentMilestoneIndex;
        // Collections and nested objects come back through a lambda rather than a return value. A
        // member whose callback never runs keeps the value the AIStrategy constructor gave it.
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.MissionTemplate>>((o) => { ob.milestoneTargets = o; }, "@milestoneTargets");
        helper.GetObject<System.Collections.Generic.List<Valrovel.AIStrategy.AIAction>>((o) => { ob.actionList = o; }, "@actionList");
        helper.GetObject<System.Collections.Generic.List<Valrovel.AIStrategy.AIAction>>((o) => { ob.actionsToRemoveList = o; }, "@actionsToRemoveList");
        // All five lookups have the same dictionary type, so the type argument cannot tell them
        // apart. Only the key string decides which field each one fills, and swapping two keys
        // would load a lookup into the wrong field with no type error.
        helper.GetObject<System.Collections.Generic.Dictionary<string, Valrovel.AIStrategy.AIAction>>((o) => { ob.actionLookup = o; }, "@actionLookup");
        helper.GetObject<System.Collections.Generic.Dictionary<string, Valrovel.AIStrategy.AIAction>>((o) => { ob.researchActionLookup = o; }, "@researchActionLookup");
        helper.GetObject<System.Collections.Generic.Dictionary<string, Valrovel.AIStrategy.AIAction>>((o) => { ob.missionActionLookup = o; }, "@missionActionLookup");
        helper.GetObject<System.Collections.Generic.Dictionary<string, Valrovel.AIStrategy.AIAction>>((o) => { ob.buildingActionLookup = o; }, "@buildingActionLookup");
        helper.GetObject<System.Collections.Generic.Dictionary<string, Valrovel.AIStrategy.AIAction>>((o) => { ob.crewActionLookup = o; }, "@crewActionLookup");
        // The four current actions also share one type, AIAction, so here too the key alone routes
        // each value to its field.
        helper.GetObject<Valrovel.AIStrategy.AIAction>((o) => { ob.currentResearchAction = o; }, "@currentResearchAction");
        helper.GetObject<Valrovel.AIStrategy.AIAction>((o) => { ob.currentMissionAction = o; }, "@currentMissionAction");
        helper.GetObject<Valrovel.AIStrategy.AIAction>((o) => { ob.currentBuildingAction = o; }, "@currentBuildingAction");
        helper.GetObject<Valrovel.AIStrategy.AIAction>((o) => { ob.currentCrewAction = o; }, "@currentCrewAction");
        // The enum type is given explicitly so the helper can turn the stored value back into an
        // EState.
        helper.Get<Valrovel.AIStrategy.EState>(out State, "@State");
        ob.State = State;
        helper.Get(out MarsReadinessTargetPercentage, "@MarsReadinessTargetPercentage");
        ob.MarsReadinessTargetPercentage = MarsReadinessTargetPercentage;
        return ob;
    }
    /// <summary>
    /// Writes the research bonus as four keyed values. Type is cast to int for PutEnum, so an enum
    /// member whose underlying value is 2 is stored as the number 2. Only that number is kept, so
    /// renumbering the enum changes what previously written data decodes to.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Model.MilestoneChallenge.MilestoneChallengeResearchBonus ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.PutEnum((int)ob.Type, "@Type");
            helper.Put(ob.Duration, "@Duration");
            helper.Put(ob.turnsElapsed, "@turnsElapsed");
            helper.Put(ob.costMultiplier, "@costMultiplier");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Reads back the four values in the order the writer above used. The instance starts from
    /// default(...) instead of a constructor call, and each member is overwritten from the data
    /// before it is returned.
    /// </summary>
    static private Valrovel.Model.MilestoneChallenge.MilestoneChallengeResearchBonus UnserializeImpl_Valrovel_Model_MilestoneChallenge_MilestoneChallengeResearchBonus(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Model.MilestoneChallenge.MilestoneChallengeResearchBonus ob = default(Valrovel.Model.MilestoneChallenge.MilestoneChallengeResearchBonus);
        Valrovel.TechTrees.TechTree.Type Type;;
        int Duration;;
        int turnsElapsed;;
        float costMultiplier;;
        // Get<TechTree.Type> turns the int written by PutEnum back into the enum; the type
        // argument must match the member's enum type.
        helper.Get<Valrovel.TechTrees.TechTree.Type>(out Type, "@Type");
        ob.Type = Type;
        helper.Get(out Duration, "@Duration");
        ob.Duration = Duration;
        helper.Get(out turnsElapsed, "@turnsElapsed");
        ob.turnsElapsed = turnsElapsed;
        // costMultiplier is the only float in this set. It is received into a float local, so the
        // helper's float read is the one selected.
        helper.Get(out costMultiplier, "@costMultiplier");
        ob.costMultiplier = costMultiplier;
        return ob;
    }
    /// <summary>
    /// Writes the four parts of a base layout, the environment and three lists, each as a nested
    /// object through PutObject. Each call names its static type as the type argument.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.BaseLayout ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.PutObject<Valrovel.Data.Environment>(ob.environment, "@environment");
            helper.PutObject<System.Collections.Generic.List<Valrovel.Data.Building>>(ob.buildings, "@buildings");
            helper.PutObject<System.Collections.Generic.List<Valrovel.Data.Blocker>>(ob.blockers, "@blockers");
            helper.PutObject<System.Collections.Generic.List<Valrovel.Data.BaseGridData>>(ob.cells, "@cells");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Reads the same four parts back. Each part is assigned from a GetObject callback, so a part
    /// whose callback is not invoked keeps the value the BaseLayout constructor set.
    /// </summary>
    static private Valrovel.Data.BaseLayout UnserializeImpl_Valrovel_Data_BaseLayout(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.BaseLayout ob = new Valrovel.Data.BaseLayout();
        helper.GetObject<Valrovel.Data.Environment>((o) => { ob.environment = o; }, "@environment");
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.Building>>((o) => { ob.buildings = o; }, "@buildings");
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.Blocker>>((o) => { ob.blockers = o; }, "@blockers");
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.BaseGridData>>((o) => { ob.cells = o; }, "@cells");
        return ob;
    }
    /// <summary>
    /// Writes a mission task with five kinds of helper call. Put handles scalars and strings,
    /// PutEnum the planetary body override, and PutFastArray the three cinematic sequences and the
    /// module types. PutObject handles single nested groups and PutObjectArray arrays of nested
    /// objects. The order here is the order the reader follows.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.MissionTemplate.Phase.Task ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.Put(ob.name, "@name");
            helper.Put(ob.backgroundId, "@backgroundId");
            helper.PutObjectArray<Valrovel.Data.Payload.ModelOverride>(ob.payloadModelOverrides, "@payloadModelOverrides");
            // The planetary body override is stored as its int value. The reader restores it with
            // Get<PlanetaryBody>.
            helper.PutEnum((int)ob.cinematicPlanetaryBodyOverride, "@cinematicPlanetaryBodyOverride");
            helper.PutFastArray(ob.cinematicIntroSequence, "@cinematicIntroSequence");
            helper.PutFastArray(ob.cinematicSuccessSequence, "@cinematicSuccessSequence");
            helper.PutFastArray(ob.cinematicFailureSequence, "@cinematicFailureSequence");
            helper.Put(ob.turnCount, "@turnCount");
            helper.Put(ob.actionCount, "@actionCount");
            helper.Put(ob.isFatal, "@isFatal");
            helper.PutFastArray(ob.validModuleTypes, "@validModuleTypes");
            // The string array is assigned to an object[] first, which array covariance allows
            // without copying. This makes the call bind to the Put overload that takes object[];
            // the reader uses Get<string> for it.
            object[] arr_missionRulesIds = ob.missionRulesIds;helper.Put(arr_missionRulesIds, "@missionRulesIds");
            helper.PutObject<Valrovel.Data.MissionTemplate.MissionRulesVariationGroup>(ob.missionRulesVariations, "@missionRulesVariations");
            helper.PutObjectArray<Valrovel.Data.MissionResource>(ob.requirements, "@requirements");
            helper.PutObject<Valrovel.Data.MissionTemplate.RequirementsVariationGroup>(ob.requirementVariations, "@requirementVariations");
            helper.PutObject<Valrovel.Data.MissionTemplate.RequirementsThresholdGroup>(ob.marsMissionRequirements, "@marsMissionRequirements");
            helper.PutObjectArray<Valrovel.Data.MissionResource>(ob.initialResources, "@initialResources");
            helper.PutObjectArray<Valrovel.Data.MissionTemplate.Phase.Task.TurnBonus>(ob.turnBonusesLegacy, "@turnBonusesLegacy");
            helper.PutObjectArray<Valrovel.Data.MissionTemplate.Phase.Task.TaskReward>(ob.taskRewards, "@taskRewards");
            helper.PutObject<Valrovel.Data.MissionTemplate.MissionPenalty>(ob.missionPenaltyOverride, "@missionPenaltyOverride");
            helper.Put(ob.taskIndex, "@taskIndex");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Reads a task back with the same keys and in the same order as the writer. name,
    /// backgroundId, turnCount, actionCount and isFatal are filled in place as out arguments. The
    /// enum, the enum arrays and taskIndex go through locals and are copied onto ob.
    /// missionRulesIds is read as a string array with Get&lt;string&gt;, the counterpart of the
    /// object[] Put.
    /// </summary>
    static private Valrovel.Data.MissionTemplate.Phase.Task UnserializeImpl_Valrovel_Data_MissionTemplate_Phase_Task(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.MissionTemplate.Phase.Task ob = new Valrovel.Data.MissionTemplate.Phase.Task();
        Valrovel.Data.PlanetaryBody cinematicPlanetaryBodyOverride;;
        Valrovel.View.Cinematics.CinematicSetup.ECategory[] cinematicIntroSequence;;
        Valrovel.View.Cinematics.CinematicSetup.ECategory[] cinematicSuccessSequence;;
        Valrovel.View.Cinematics.CinematicSetup.ECategory[] cinematicFailureSequence;;
        Valrovel.Data.Payload.Module.EType[] validModuleTypes;;
        int taskIndex;;
        helper.Get(out ob.name, "@name");
        helper.Get(out ob.backgroundId, "@backgroundId");
        // Object arrays come back as GetObjectArray's return value, unlike single nested objects,
        // which arrive through callbacks.
        ob.payloadModelOverrides = helper.GetObjectArray<Valrovel.Data.Payload.ModelOverride>("@payloadModelOverrides");
        helper.Get<Valrovel.Data.PlanetaryBody>(out cinematicPlanetaryBodyOverride, "@cinematicPlanetaryBodyOverride");
        ob.cinematicPlanetaryBodyOverride = cinematicPlanetaryBodyOverride;
        // GetFastArray mirrors PutFastArray. Its element type argument, here the cinematic
        // category enum, must match what the writer stored.
        helper.GetFastArray<Valrovel.View.Cinematics.CinematicSetup.ECategory>(out cinematicIntroSequence, "@cinematicIntroSequence");
        ob.cinematicIntroSequence = cinematicIntroSequence;
        helper.GetFastArray<Valrovel.View.Cinematics.CinematicSetup.ECategory>(out cinematicSuccessSequence, "@cinematicSuccessSequence");
        ob.cinematicSuccessSequence = cinematicSuccessSequence;
        helper.GetFastArray<Valrovel.View.Cinematics.CinematicSetup.ECategory>(out cinematicFailureSequence, "@cinematicFailureSequence");
        ob.cinematicFailureSequence = cinematicFailureSequence;
        helper.Get(out ob.turnCount, "@turnCount");
        helper.Get(out ob.actionCount, "@actionCount");
        helper.Get(out ob.isFatal, "@isFatal");
        // Module types are another enum array, read the same way as the cinematic sequences and
        // copied onto ob.
        helper.GetFastArray<Valrovel.Data.Payload.Module.EType>(out validModuleTypes, "@validModuleTypes");
        ob.validModuleTypes = validModuleTypes;
        {var arr_missionRulesIds = new string[0];helper.Get<string>(out arr_missionRulesIds, "@missionRulesIds");ob.missionRulesIds = arr_missionRulesIds;}
        helper.GetObject<Valrovel.Data.MissionTemplate.MissionRulesVariationGroup>((o) => { ob.missionRulesVariations = o; }, "@missionRulesVariations");
        ob.requirements = helper.GetObjectArray<Valrovel.Data.MissionResource>("@requirements");
        helper.GetObject<Valrovel.Data.MissionTemplate.RequirementsVariationGroup>((o) => { ob.requirementVariations = o; }, "@requirementVariations");
        // requirementVariations and marsMissionRequirements have different group types. Each
        // GetObject call names the same type argument as its matching PutObject call on the writer
        // side.
        helper.GetObject<Valrovel.Data.MissionTemplate.RequirementsThresholdGroup>((o) => { ob.marsMissionRequirements = o; }, "@marsMissionRequirements");
        ob.initialResources = helper.GetObjectArray<Valrovel.Data.MissionResource>("@initialResources");
        ob.turnBonusesLegacy = helper.GetObjectArray<Valrovel.Data.MissionTemplate.Phase.Task.TurnBonus>("@turnBonusesLegacy");
        ob.taskRewards = helper.GetObjectArray<Valrovel.Data.MissionTemplate.Phase.Task.TaskReward>("@taskRewards");
        helper.GetObject<Valrovel.Data.MissionTemplate.MissionPenalty>((o) => { ob.missionPenaltyOverride = o; }, "@missionPenaltyOverride");
        // taskIndex is the last value written and the last value read.
        helper.Get(out taskIndex, "@taskIndex");
        ob.taskIndex = taskIndex;
        return ob;
    }
    /// <summary>
    /// Stores the all flag and the eventNames string array. The array is passed as object[] to
    /// reach the same Put overload used for the other string arrays here.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.MissionAction.EventMapper ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.Put(ob.all, "@all");
            object[] arr_eventNames = ob.eventNames;helper.Put(arr_eventNames, "@eventNames");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Starts from default(...) and fills both members. eventNames is read with Get&lt;string&gt;
    /// into a local string array and then assigned to the mapper.
    /// </summary>
    static private Valrovel.Data.MissionAction.EventMapper UnserializeImpl_Valrovel_Data_MissionAction_EventMapper(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.MissionAction.EventMapper ob = default(Valrovel.Data.MissionAction.EventMapper);
        bool all;;
        helper.Get(out all, "@all");
        ob.all = all;
        {var arr_eventNames = new string[0];helper.Get<string>(out arr_eventNames, "@eventNames");ob.eventNames = arr_eventNames;}
        return ob;
    }
    /// <summary>
    /// Writes agency tuning values in a fixed order: the multipliers, the three research chances,
    /// the suboptimal-launch flag, the launch window range, and the Mars readiness target and
    /// fluctuation. Every member is keyed by its own name, which lets the reader fill each field
    /// directly as an out argument.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.AgencyBehaviour ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.Put(ob.reliabilityMultiplier, "@reliabilityMultiplier");
            helper.Put(ob.buildCostMultiplier, "@buildCostMultiplier");
            helper.Put(ob.buildTimeMultiplier, "@buildTimeMultiplier");
            helper.Put(ob.vehicleCapacityMultiplier, "@vehicleCapacityMultiplier");
            helper.Put(ob.scienceRewardMultiplier, "@scienceRewardMultiplier");
            helper.Put(ob.fundsRewardMultiplier, "@fundsRewardMultiplier");
            helper.Put(ob.prRewardMultiplier, "@prRewardMultiplier");
            helper.Put(ob.nextFundingTierRewardValue, "@nextFundingTierRewardValue");
            helper.Put(ob.missionResearchChance, "@missionResearchChance");
            helper.Put(ob.buildingResearchChance, "@buildingResearchChance");
            helper.Put(ob.vehicleResearchChance, "@vehicleResearchChance");
            // The training weightings and milestone targets are arrays of nested types and go
            // through PutObjectArray. Every other member in this method is a single value written
            // with Put.
            helper.PutObjectArray<Valrovel.Data.AgencyBehaviour.AIMissionTrainingWeighting>(ob.missionTrainingWeightings, "@missionTrainingWeightings");
            helper.Put(ob.considerSuboptimalLaunch, "@considerSuboptimalLaunch");
            helper.Put(ob.minLaunchWindowRange, "@minLaunchWindowRange");
            helper.Put(ob.maxLaunchWindowRange, "@maxLaunchWindowRange");
            helper.Put(ob.marsReadinessTargetPercentage, "@marsReadinessTargetPercentage");
            helper.Put(ob.marsReadinessTargetFluctuation, "@marsReadinessTargetFluctuation");
            helper.PutObjectArray<Valrovel.Data.AgencyBehaviour.AIPath>(ob.milestoneTargets, "@milestoneTargets");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Reads every member back in writer order straight into the new instance's fields. The two
    /// nested arrays are assigned from GetObjectArray's return value.
    /// </summary>
    static private Valrovel.Data.AgencyBehaviour UnserializeImpl_Valrovel_Data_AgencyBehaviour(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.AgencyBehaviour ob = new Valrovel.Data.AgencyBehaviour();
        helper.Get(out ob.reliabilityMultiplier, "@reliabilityMultiplier");
        helper.Get(out ob.buildCostMultiplier, "@buildCostMultiplier");
        helper.Get(out ob.buildTimeMultiplier, "@buildTimeMultiplier");
        helper.Get(out ob.vehicleCapacityMultiplier, "@vehicleCapacityMultiplier");
        helper.Get(out ob.scienceRewardMultiplier, "@scienceRewardMultiplier");
        helper.Get(out ob.fundsRewardMultiplier, "@fundsRewardMultiplier");
        helper.Get(out ob.prRewardMultiplier, "@prRewardMultiplier");
        helper.Get(out ob.nextFundingTierRewardValue, "@nextFundingTierRewardValue");
        helper.Get(out ob.missionResearchChance, "@missionResearchChance");
        helper.Get(out ob.buildingResearchChance, "@buildingResearchChance");
        helper.Get(out ob.vehicleResearchChance, "@vehicleResearchChance");
        ob.missionTrainingWeightings = helper.GetObjectArray<Valrovel.Data.AgencyBehaviour.AIMissionTrainingWeighting>("@missionTrainingWeightings");
        helper.Get(out ob.considerSuboptimalLaunch, "@considerSuboptimalLaunch");
        helper.Get(out ob.minLaunchWindowRange, "@minLaunchWindowRange");
        helper.Get(out ob.maxLaunchWindowRange, "@maxLaunchWindowRange");
        helper.Get(out ob.marsReadinessTargetPercentage, "@marsReadinessTargetPercentage");
        helper.Get(out ob.marsReadinessTargetFluctuation, "@marsReadinessTargetFluctuation");
        ob.milestoneTargets = helper.GetObjectArray<Valrovel.Data.AgencyBehaviour.AIPath>("@milestoneTargets");
        return ob;
    }
    /// <summary>
    /// Writes the condition enum as its int value, then the requirement, then the target milestone
    /// names as object[].
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.Scenario.WinCondition ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.PutEnum((int)ob.condition, "@condition");
            helper.Put(ob.requirement, "@requirement");
            object[] arr_targetMilestones = ob.targetMilestones;helper.Put(arr_targetMilestones, "@targetMilestones");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// The reader does all three reads inside one block. condition goes through a typed local,
    /// requirement goes straight into its field, and targetMilestones is read as a string array
    /// with Get&lt;string&gt;.
    /// </summary>
    static private Valrovel.Data.Scenario.WinCondition UnserializeImpl_Valrovel_Data_Scenario_WinCondition(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.Scenario.WinCondition ob = new Valrovel.Data.Scenario.WinCondition();
        Valrovel.Data.Scenario.WinCondition.Condition condition;;
        {var arr_targetMilestones = new string[0];helper.Get<Valrovel.Data.Scenario.WinCondition.Condition>(out condition, "@condition");ob.condition = condition;helper.Get(out ob.requirement, "@requirement");helper.Get<string>(out arr_targetMilestones, "@targetMilestones");ob.targetMilestones = arr_targetMilestones;}
        return ob;
    }
    static private byte[] SerializeImpl(Valrovel.Mission.LaunchResult.LaunchEvent.EventData ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.Put(ob.target, "@target");
            helper.Put(ob.value, "@value");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Reads the pair back into an instance that starts from default(...). Both values go straight
    /// into fields as out arguments.
    /// </summary>
    static private Valrovel.Mission.LaunchResult.LaunchEvent.EventData UnserializeImpl_Valrovel_Mission_LaunchResult_LaunchEvent_EventData(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Mission.LaunchResult.LaunchEvent.EventData ob = default(Valrovel.Mission.LaunchResult.LaunchEvent.EventData);
        helper.Get(out ob.target, "@target");
        helper.Get(out ob.value, "@value");
        return ob;
    }
    /// <summary>
    /// Writes an event context: the turn number, two agencies as nested objects, then six arrays of
    /// game objects through PutObjectArray. The arrays are buildings, vehicles, crew, mission
    /// requests, scheduled missions and science incomes.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.Event.Context ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.Put(ob.turn, "@turn");
            helper.PutObject<Valrovel.Agency>(ob.agency1, "@agency1");
            helper.PutObject<Valrovel.Agency>(ob.agency2, "@agency2");
            helper.PutObjectArray<Valrovel.Data.Building>(ob.buildings, "@buildings");
            helper.PutObjectArray<Valrovel.Vehicle>(ob.vehicles, "@vehicles");
            helper.PutObjectArray<Valrovel.CrewMember>(ob.crew, "@crew");
            helper.PutObjectArray<Valrovel.Data.RequestMissionData>(ob.missionRequests, "@missionRequests");
            helper.PutObjectArray<Valrovel.Mission>(ob.scheduledMissions, "@scheduledMissions");
            helper.PutObjectArray<Valrovel.Agency.EventIncome>(ob.scienceIncomes, "@scienceIncomes");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Reads the context back. agency1 and agency2 share the Agency type, so only their keys decide
    /// which slot each fills. The six arrays are assigned from GetObjectArray's return value.
    /// </summary>
    static private Valrovel.Data.Event.Context UnserializeImpl_Valrovel_Data_Event_Context(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.Event.Context ob = new Valrovel.Data.Event.Context();
        helper.Get(out ob.turn, "@turn");
        helper.GetObject<Valrovel.Agency>((o) => { ob.agency1 = o; }, "@agency1");
        helper.GetObject<Valrovel.Agency>((o) => { ob.agency2 = o; }, "@agency2");
        ob.buildings = helper.GetObjectArray<Valrovel.Data.Building>("@buildings");
        ob.vehicles = helper.GetObjectArray<Valrovel.Vehicle>("@vehicles");
        ob.crew = helper.GetObjectArray<Valrovel.CrewMember>("@crew");
        ob.missionRequests = helper.GetObjectArray<Valrovel.Data.RequestMissionData>("@missionRequests");
        ob.scheduledMissions = helper.GetObjectArray<Valrovel.Mission>("@scheduledMissions");
        ob.scienceIncomes = helper.GetObjectArray<Valrovel.Agency.EventIncome>("@scienceIncomes");
        return ob;
    }
    /// <summary>
    /// Writes target and type as ints, the int arguments as a fast array, and the string arguments
    /// as object[]. The int and string arguments are stored under separate keys, so each list keeps
    /// its own length.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.Event.Condition ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.PutEnum((int)ob.target, "@target");
            helper.PutEnum((int)ob.type, "@type");
            helper.PutFastArray(ob.intArguments, "@intArguments");
            object[] arr_strArguments = ob.strArguments;helper.Put(arr_strArguments, "@strArguments");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Reads target, type and intArguments through locals and copies each onto the condition.
    /// strArguments is then read as a string array with Get&lt;string&gt;.
    /// </summary>
    static private Valrovel.Data.Event.Condition UnserializeImpl_Valrovel_Data_Event_Condition(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.Event.Condition ob = new Valrovel.Data.Event.Condition();
        Valrovel.Data.Event.Target target;;
        Valrovel.Data.Event.Condition.Type type;
        int[] intArguments;;
        helper.Get<Valrovel.Data.Event.Target>(out target, "@target");
        ob.target = target;
        helper.Get<Valrovel.Data.Event.Condition.Type>(out type, "@type");
        ob.type = type;
        helper.GetFastArray<int>(out intArguments, "@intArguments");
        ob.intArguments = intArguments;
        {var arr_strArguments = new string[0];helper.Get<string>(out arr_strArguments, "@strArguments");ob.strArguments = arr_strArguments;}
        return ob;
    }
    /// <summary>
    /// Writes the option's description, its list of effects as a nested List object, the popup flag
    /// and four tag strings.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.Event.Option ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.Put(ob.description, "@description");
            helper.PutObject<System.Collections.Generic.List<Valrovel.Data.Event.Effect>>(ob.effects, "@effects");
            helper.Put(ob.showEffectPopup, "@showEffectPopup");
            helper.Put(ob.successTag, "@successTag");
            helper.Put(ob.failureTag, "@failureTag");
            helper.Put(ob.successPromptTag, "@successPromptTag");
            helper.Put(ob.failurePromptTag, "@failurePromptTag");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// The effects list arrives through a GetObject callback. Every other member is read straight
    /// into its field in writer order.
    /// </summary>
    static private Valrovel.Data.Event.Option UnserializeImpl_Valrovel_Data_Event_Option(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.Event.Option ob = new Valrovel.Data.Event.Option();
        helper.Get(out ob.description, "@description");
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.Event.Effect>>((o) => { ob.effects = o; }, "@effects");
        helper.Get(out ob.showEffectPopup, "@showEffectPopup");
        helper.Get(out ob.successTag, "@successTag");
        helper.Get(out ob.failureTag, "@failureTag");
        helper.Get(out ob.successPromptTag, "@successPromptTag");
        helper.Get(out ob.failurePromptTag, "@failurePromptTag");
        return ob;
    }
    /// <summary>
    /// Writes probability first, then type before target, which is the reverse of Condition, where
    /// target comes before type. The reader below keeps this effect's own order.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.Event.Effect ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.Put(ob.probability, "@probability");
            helper.PutEnum((int)ob.type, "@type");
            helper.PutEnum((int)ob.target, "@target");
            helper.PutFastArray(ob.intArguments, "@intArguments");
            object[] arr_strArguments = ob.strArguments;helper.Put(arr_strArguments, "@strArguments");
            helper.Put(ob.summaryContext, "@summaryContext");
            helper.Put(ob.determinesSuccess, "@determinesSuccess");
            helper.Put(ob.scaledIntArgument, "@scaledIntArgument");
            // The cast to Array makes the call bind to Put's array overload, so eraScaler is
            // stored as an array rather than as a single value.
            helper.Put((Array)ob.eraScaler, "@eraScaler");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Reads an effect back. type, target and intArguments go through locals; probability,
    /// summaryContext, determinesSuccess and scaledIntArgument are filled in place. strArguments is
    /// read as a string array, and eraScaler is read last, as on the writer side.
    /// </summary>
    static private Valrovel.Data.Event.Effect UnserializeImpl_Valrovel_Data_Event_Effect(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.Event.Effect ob = new Valrovel.Data.Event.Effect();
        Valrovel.Data.Event.Target target;;
        Valrovel.Data.Event.Effect.Type type;;
        int[] intArguments;;
        helper.Get(out ob.probability, "@probability");
        helper.Get<Valrovel.Data.Event.Effect.Type>(out type, "@type");
        ob.type = type;
        helper.Get<Valrovel.Data.Event.Target>(out target, "@target");
        ob.target = target;
        helper.GetFastArray<int>(out intArguments, "@intArguments");
        ob.intArguments = intArguments;
        {var arr_strArguments = new string[0];helper.Get<string>(out arr_strArguments, "@strArguments");ob.strArguments = arr_strArguments;}
        helper.Get(out ob.summaryContext, "@summaryContext");
        helper.Get(out ob.determinesSuccess, "@determinesSuccess");
        helper.Get(out ob.scaledIntArgument, "@scaledIntArgument");
        // Get<float> names float as the element type for eraScaler, matching the Array cast used
        // when it was written.
        helper.Get<float>(out ob.eraScaler, "@eraScaler");
        return ob;
    }
    /// <summary>
    /// Writes the three readiness percentages and then the threshold type as its int value.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.MarsReadiness.MarsReadinessThreshold ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.Put(ob.experiencePercentage, "@experiencePercentage");
            helper.Put(ob.expertisePercentage, "@expertisePercentage");
            helper.Put(ob.preparationPercentage, "@preparationPercentage");
            helper.PutEnum((int)ob.thresholdType, "@thresholdType");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Reads the three percentages straight into fields. The threshold type is read into a local of
    /// type Threshold.EThreshold and then copied onto the instance.
    /// </summary>
    static private Valrovel.Data.MarsReadiness.MarsReadinessThreshold UnserializeImpl_Valrovel_Data_MarsReadiness_MarsReadinessThreshold(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.MarsReadiness.MarsReadinessThreshold ob = new Valrovel.Data.MarsReadiness.MarsReadinessThreshold();
        Valrovel.Data.Threshold.EThreshold thresholdType;;
        helper.Get(out ob.experiencePercentage, "@experiencePercentage");
        helper.Get(out ob.expertisePercentage, "@expertisePercentage");
        helper.Get(out ob.preparationPercentage, "@preparationPercentage");
        helper.Get<Valrovel.Data.Threshold.EThreshold>(out thresholdType, "@thresholdType");
        ob.thresholdType = thresholdType;
        return ob;
    }
    /// <summary>
    /// Writes the reliability value and the threshold type; the enum is again stored as its int
    /// value through PutEnum.
    /// </summary>
    static private byte[] SerializeImpl(Valrovel.Data.Payload.PayloadReliabilityThreshold ob, int objectReference)
    {
        var helper = BinarySerializerHelper.Get(objectReference);
            helper.Put(ob.reliability, "@reliability");
            helper.PutEnum((int)ob.thresholdType, "@thresholdType");
        return helper.GetSerializedData();
    }
}
