/*
 * Converts game data objects to and from byte arrays, one pair of methods per type, all as private
 * static members of the partial BinarySerializer. Each SerializeImpl overload gets a
 * BinarySerializerHelper keyed by the caller's objectReference, writes the object's members under
 * "@"-prefixed names and returns the helper's serialized bytes. Each UnserializeImpl_ method gets
 * a helper from the bytes, builds a new instance with its parameterless constructor and reads the
 * same names back into its fields. Scalars use Put/Get, enums are written as int through PutEnum
 * but read straight into the enum field, object members use PutObject/GetObject, and arrays use
 * PutObjectArray/GetObjectArray.
 */
using System;
using Valrovel;
using static Valrovel.Data;
using static Valrovel.AIStrategy;
using Environment = Valrovel.Data.Environment;
using Mission = Valrovel.Mission;
using Valrovel.Model.Modifiers;
using System.Collections.Generic;
public partial class BinarySerializer : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Rebuilds a reliability threshold from bytes by reading reliability and thresholdType, by
    /// name, into a fresh instance.
    /// </summary>
    private static Payload.PayloadReliabilityThreshold UnserializeImpl_Valrovel_Data_Payload_PayloadReliabilityThreshold(byte[] data)
    {
        // The helper is built from the raw bytes, while the serializers build theirs from an
        // object reference instead.
        var h = BinarySerializerHelper.Get(data);
        Payload.PayloadReliabilityThreshold ob = new Payload.PayloadReliabilityThreshold();
        // Reading through out arguments only compiles against fields, so reliability and
        // thresholdType must stay fields; turning any member read this way into a property would
        // break this method.
        h.Get(out ob.reliability, "@reliability");
        h.Get(out ob.thresholdType, "@thresholdType");
        return ob;
    }

    /// <summary>
    /// Writes a crew threshold as two named entries, maxCrew as is and thresholdType as its int
    /// value.
    /// </summary>
    private static byte[] SerializeImpl(Payload.PayloadCrewThreshold ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.Put(ob.maxCrew, "@maxCrew");
        // The cast stores the enum's numeric value, so renumbering or reordering the enum would
        // change what previously written data reads back as.
        h.PutEnum((int) ob.thresholdType, "@thresholdType");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Mirrors the crew threshold writer: the names read here must stay identical to the ones
    /// written above for the pair to round-trip.
    /// </summary>
    private static Payload.PayloadCrewThreshold UnserializeImpl_Valrovel_Data_Payload_PayloadCrewThreshold(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        Payload.PayloadCrewThreshold ob = new Payload.PayloadCrewThreshold();
        h.Get(out ob.maxCrew, "@maxCrew");
        // thresholdType was written as an int through PutEnum and is read directly into the
        // enum-typed field.
        h.Get(out ob.thresholdType, "@thresholdType");
        return ob;
    }

    /// <summary>
    /// Same two-entry layout as the crew threshold, with powerCapacity in place of maxCrew.
    /// </summary>
    private static byte[] SerializeImpl(Payload.PayloadPowerThreshold ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.Put(ob.powerCapacity, "@powerCapacity");
        h.PutEnum((int) ob.thresholdType, "@thresholdType");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Rebuilds a power threshold, reading powerCapacity and thresholdType under the names its
    /// writer used.
    /// </summary>
    private static Payload.PayloadPowerThreshold UnserializeImpl_Valrovel_Data_Payload_PayloadPowerThreshold(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        Payload.PayloadPowerThreshold ob = new Payload.PayloadPowerThreshold();
        h.Get(out ob.powerCapacity, "@powerCapacity");
        h.Get(out ob.thresholdType, "@thresholdType");
        return ob;
    }

    /// <summary>
    /// Serializes an AI action: agency, research, mission, building and crewMember go through
    /// PutObject, while guid, id and isPriority use Put and the two enums use PutEnum.
    /// </summary>
    private static byte[] SerializeImpl(AIAction ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        // Object-valued members use PutObject rather than Put, and their readers use GetObject
        // with a callback to match.
        h.PutObject(ob.agency, "@agency");
        h.Put(ob.guid, "@guid");
        h.Put(ob.id, "@id");
        h.PutEnum((int) ob.type, "@type");
        h.PutEnum((int) ob.state, "@state");
        h.Put(ob.isPriority, "@isPriority");
        h.PutObject(ob.research, "@research");
        h.PutObject(ob.mission, "@mission");
        h.PutObject(ob.building, "@building");
        h.PutObject(ob.crewMember, "@crewMember");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Rebuilds an AI action; object members are assigned inside callbacks instead of from a return
    /// value.
    /// </summary>
    private static AIAction UnserializeImpl_Valrovel_AIStrategy_AIAction(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        AIAction ob = new AIAction();
        // GetObject hands the value to the lambda rather than returning it, so ob.agency is set
        // whenever the helper invokes that callback, not by this line itself.
        h.GetObject<Agency>(o => { ob.agency = o; }, "@agency");
        h.Get(out ob.guid, "@guid");
        h.Get(out ob.id, "@id");
        h.Get(out ob.type, "@type");
        h.Get(out ob.state, "@state");
        h.Get(out ob.isPriority, "@isPriority");
        h.GetObject<Research>(o => { ob.research = o; }, "@research");
        // The generic argument is spelled Valrovel.Mission, the same type the Mission alias names
        // elsewhere in this file.
        h.GetObject<Valrovel.Mission>(o => { ob.mission = o; }, "@mission");
        h.GetObject<Building>(o => { ob.building = o; }, "@building");
        h.GetObject<CrewMember>(o => { ob.crewMember = o; }, "@crewMember");
        return ob;
    }

    /// <summary>
    /// Writes an environment as id, position and rotation; Environment here is the Valrovel.Data
    /// type through the alias, which keeps it apart from System.Environment brought in by using
    /// System.
    /// </summary>
    private static byte[] SerializeImpl(Environment ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.Put(ob.id, "@id");
        h.Put(ob.position, "@position");
        h.Put(ob.rotation, "@rotation");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Reads id, position and rotation back into a new environment in the same order and under the
    /// same names they were written.
    /// </summary>
    private static Environment UnserializeImpl_Valrovel_Data_Environment(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        Environment ob = new Environment();
        h.Get(out ob.id, "@id");
        h.Get(out ob.position, "@position");
        h.Get(out ob.rotation, "@rotation");
        return ob;
    }

    /// <summary>
    /// Serializes a crew member: names, guid and pay figures use Put, agency, both dates and the
    /// missions list use PutObject, and type, gender, state and traitId are stored as ints.
    /// </summary>
    private static byte[] SerializeImpl(CrewMember ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.Put(ob.firstName, "@firstName");
        h.Put(ob.lastName, "@lastName");
        h.Put(ob.customName, "@customName");
        h.Put(ob.guid, "@guid");
        h.PutObject(ob.agency, "@agency");
        h.PutEnum((int) ob.type, "@type");
        h.PutEnum((int) ob.gender, "@gender");
        h.Put(ob.portraitAssetId, "@portraitAssetId");
        // birthDate and retirementDate are written as objects, and their reader uses
        // GetObject<Date> to match.
        h.PutObject(ob.birthDate, "@birthDate");
        h.PutObject(ob.retirementDate, "@retirementDate");
        h.Put(ob.monthlySalary, "@monthlySalary");
        h.Put(ob.hireCost, "@hireCost");
        h.PutEnum((int) ob.state, "@state");
        h.Put(ob.stateDuration, "@stateDuration");
        h.Put(ob.employmentLength, "@employmentLength");
        h.Put(ob.postEmploymentLength, "@postEmploymentLength");
        // The missions list is written as a single object entry rather than element by element, so
        // the reader asks for a whole List of Valrovel.Mission.
        h.PutObject(ob.missions, "@missions");
        h.PutEnum((int) ob.traitId, "@traitId");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Rebuilds a crew member; every name read here matches one written by the crew member
    /// serializer, and the enum fields take back the ints PutEnum stored.
    /// </summary>
    private static CrewMember UnserializeImpl_Valrovel_CrewMember(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        CrewMember ob = new CrewMember();
        h.Get(out ob.firstName, "@firstName");
        h.Get(out ob.lastName, "@lastName");
        h.Get(out ob.customName, "@customName");
        h.Get(out ob.guid, "@guid");
        h.GetObject<Agency>(o => { ob.agency = o; }, "@agency");
        h.Get(out ob.type, "@type");
        h.Get(out ob.gender, "@gender");
        h.Get(out ob.portraitAssetId, "@portraitAssetId");
        h.GetObject<Date>(o => { ob.birthDate = o; }, "@birthDate");
        h.GetObject<Date>(o => { ob.retirementDate = o; }, "@retirementDate");
        h.Get(out ob.monthlySalary, "@monthlySalary");
        h.Get(out ob.hireCost, "@hireCost");
        h.Get(out ob.state, "@state");
        h.Get(out ob.stateDuration, "@stateDuration");
        h.Get(out ob.employmentLength, "@employmentLength");
        h.Get(out ob.postEmploymentLength, "@postEmploymentLength");
        // The list arrives through the callback as one object, the counterpart of the PutObject
        // call on missions.
        h.GetObject<List<Valrovel.Mission>>(o => { ob.missions = o; }, "@missions");
        h.Get(out ob.traitId, "@traitId");
        return ob;
    }

    /// <summary>
    /// Serializes a vehicle design: three VehiclePart slots, the contractor and the vehicle upgrade
    /// use PutObject, and names, guid, supplementaryCount and isTemplate use Put.
    /// </summary>
    private static byte[] SerializeImpl(VehicleDesign ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.Put(ob.localisedName, "@localisedName");
        h.Put(ob.customName, "@customName");
        h.Put(ob.guid, "@guid");
        h.PutObject(ob.contractor, "@contractor");
        h.PutObject(ob.booster, "@booster");
        h.PutObject(ob.upper, "@upper");
        h.PutObject(ob.supplementary, "@supplementary");
        h.Put(ob.supplementaryCount, "@supplementaryCount");
        h.PutObject(ob.vehicleUpgrade, "@vehicleUpgrade");
        h.Put(ob.isTemplate, "@isTemplate");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Rebuilds a vehicle design; booster, upper and supplementary are all read as VehiclePart and
    /// are told apart only by their entry names.
    /// </summary>
    private static VehicleDesign UnserializeImpl_Valrovel_Data_VehicleDesign(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        VehicleDesign ob = new VehicleDesign();
        h.Get(out ob.localisedName, "@localisedName");
        h.Get(out ob.customName, "@customName");
        h.Get(out ob.guid, "@guid");
        h.GetObject<Contractor>(o => { ob.contractor = o; }, "@contractor");
        h.GetObject<VehiclePart>(o => { ob.booster = o; }, "@booster");
        h.GetObject<VehiclePart>(o => { ob.upper = o; }, "@upper");
        h.GetObject<VehiclePart>(o => { ob.supplementary = o; }, "@supplementary");
        // supplementaryCount is a separate scalar read after the supplementary part, under its own
        // name.
        h.Get(out ob.supplementaryCount, "@supplementaryCount");
        h.GetObject<VehicleUpgrade>(o => { ob.vehicleUpgrade = o; }, "@vehicleUpgrade");
        h.Get(out ob.isTemplate, "@isTemplate");
        return ob;
    }

    /// <summary>
    /// Serializes a mission, the largest layout in this file, using all four write kinds: Put for
    /// scalars, PutEnum for the four enums, PutObject for single objects and lists, and
    /// PutObjectArray for four arrays.
    /// </summary>
    private static byte[] SerializeImpl(Mission ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.PutObject(ob.endReason, "@endReason");
        h.PutObject(ob.payload, "@payload");
        h.PutObject(ob.agency, "@agency");
        h.Put(ob.canRestartTask, "@canRestartTask");
        h.PutEnum((int) ob.launchRecommendation, "@launchRecommendation");
        // launchReliabilityBonus is written through PutEnum like the other enums, so it is stored
        // as its int value.
        h.PutEnum((int) ob.launchReliabilityBonus, "@launchReliabilityBonus");
        h.PutObject(ob.marsReadiness, "@marsReadiness");
        h.PutObject(ob.templateInstance, "@templateInstance");
        h.PutObject(ob.requestMissionContext, "@requestMissionContext");
        h.PutObject(ob.requestMissionType, "@requestMissionType");
        h.PutObject(ob.missionTraining, "@missionTraining");
        h.PutEnum((int) ob.planState, "@planState");
        h.PutEnum((int) ob.missionState, "@missionState");
        h.Put(ob.initialScheduleTurn, "@initialScheduleTurn");
        h.Put(ob.initialTrainingTurn, "@initialTrainingTurn");
        h.Put(ob.launchReliabilityBonusCalculationTurn, "@launchReliabilityBonusCalculationTurn");
        h.Put(ob.launchTurn, "@launchTurn");
        h.PutObject(ob.launchResult, "@launchResult");
        h.PutObject(ob.astronauts, "@astronauts");
        h.PutObject(ob.mutatorEffects, "@mutatorEffects");
        h.Put(ob.guid, "@guid");
        h.PutObject(ob.vehicle, "@vehicle");
        h.PutObject(ob.gameplayData, "@gameplayData");
        h.Put(ob.bonusObjectiveMet, "@bonusObjectiveMet");
        h.Put(ob.missedBonuses, "@missedBonuses");
        // participatingAstronauts is written with PutObjectArray, unlike the astronauts list above
        // it, which goes through PutObject.
        h.PutObjectArray(ob.participatingAstronauts, "@participatingAstronauts");
        h.Put(ob.payloadBuildCostAtConstruction, "@payloadBuildCostAtConstruction");
        h.Put(ob.payloadBuildTimeAtConstruction, "@payloadBuildTimeAtConstruction");
        h.Put(ob.completionTurn, "@completionTurn");
        h.PutObject(ob.milestonesCompleted, "@milestonesCompleted");
        h.Put(ob.displayColour, "@displayColour");
        h.Put(ob.currentPhaseIndex, "@currentPhaseIndex");
        h.Put(ob.currentTaskIndex, "@currentTaskIndex");
        h.Put(ob.currentTurnSequenceIndex, "@currentTurnSequenceIndex");
        // resourceModifiers, contractorEffects and cachedPhaseRewards are the other arrays written
        // through PutObjectArray.
        h.PutObjectArray(ob.resourceModifiers, "@resourceModifiers");
        h.PutObjectArray(ob.contractorEffects, "@contractorEffects");
        h.PutObjectArray(ob.cachedPhaseRewards, "@cachedPhaseRewards");
        h.Put(ob.cachedMarsExperience, "@cachedMarsExperience");
        h.Put(ob.cachedMarsPreparation, "@cachedMarsPreparation");
        // Get(out ob.RequiresAttention) in the reader requires these capitalised members to be
        // fields as well.
        h.Put(ob.RequiresAttention, "@RequiresAttention");
        h.Put(ob.InstallationEndTurn, "@InstallationEndTurn");
        h.PutObject(ob.MissionActions, "@MissionActions");
        h.PutObject(ob.MissionEvents, "@MissionEvents");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Rebuilds a mission; the Mission name resolves through the alias to Valrovel.Mission, and
    /// every entry name read here matches one written by the mission serializer.
    /// </summary>
    private static Mission UnserializeImpl_Valrovel_Mission(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        Mission ob = new Mission();
        // Nested types such as Mission.EndReason and Mission.LaunchResult are read through
        // GetObject, as they were written with PutObject.
        h.GetObject<Mission.EndReason>(o => { ob.endReason = o; }, "@endReason");
        h.GetObject<Payload>(o => { ob.payload = o; }, "@payload");
        h.GetObject<Agency>(o => { ob.agency = o; }, "@agency");
        h.Get(out ob.canRestartTask, "@canRestartTask");
        h.Get(out ob.launchRecommendation, "@launchRecommendation");
        h.Get(out ob.launchReliabilityBonus, "@launchReliabilityBonus");
        h.GetObject<MarsReadiness>(o => { ob.marsReadiness = o; }, "@marsReadiness");
        h.GetObject<MissionTemplateInstance>(o => { ob.templateInstance = o; }, "@templateInstance");
        h.GetObject<MissionTemplate.RequestMissionContext>(o => { ob.requestMissionContext = o; }, "@requestMissionContext");
        h.GetObject<MissionTemplate.RequestMissionType>(o => { ob.requestMissionType = o; }, "@requestMissionType");
        h.GetObject<MissionTraining>(o => { ob.missionTraining = o; }, "@missionTraining");
        h.Get(out ob.planState, "@planState");
        h.Get(out ob.missionState, "@missionState");
        h.Get(out ob.initialScheduleTurn, "@initialScheduleTurn");
        h.Get(out ob.initialTrainingTurn, "@initialTrainingTurn");
        h.Get(out ob.launchReliabilityBonusCalculationTurn, "@launchReliabilityBonusCalculationTurn");
        h.Get(out ob.launchTurn, "@launchTurn");
        h.GetObject<Mission.LaunchResult>(o => { ob.launchResult = o; }, "@launchResult");
        // astronauts comes back as a List of CrewMember through a callback, while
        // participatingAstronauts below is returned directly as an array.
        h.GetObject<List<CrewMember>>(o => { ob.astronauts = o; }, "@astronauts");
        h.GetObject<List<Effect>>(o => { ob.mutatorEffects = o; }, "@mutatorEffects");
        h.Get(out ob.guid, "@guid");
        h.GetObject<Vehicle>(o => { ob.vehicle = o; }, "@vehicle");
        h.GetObject<Valrovel.View.MissionGameplaySimulation.GameplayData>(o => { ob.gameplayData = o; }, "@gameplayData");
        h.Get(out ob.bonusObjectiveMet, "@bonusObjectiveMet");
        h.Get(out ob.missedBonuses, "@missedBonuses");
        // GetObjectArray returns its result, so the array is assigned here at once instead of
        // inside a callback as GetObject results are.
        ob.participatingAstronauts = h.GetObjectArray<CrewMember>("@participatingAstronauts");
        h.Get(out ob.payloadBuildCostAtConstruction, "@payloadBuildCostAtConstruction");
        h.Get(out ob.payloadBuildTimeAtConstruction, "@payloadBuildTimeAtConstruction");
        h.Get(out ob.completionTurn, "@completionTurn");
        h.GetObject<List<Milestone>>(o => { ob.milestonesCompleted = o; }, "@milestonesCompleted");
        h.Get(out ob.displayColour, "@displayColour");
        h.Get(out ob.currentPhaseIndex, "@currentPhaseIndex");
        h.Get(out ob.currentTaskIndex, "@currentTaskIndex");
        h.Get(out ob.currentTurnSequenceIndex, "@currentTurnSequenceIndex");
        // Each array is read with its element type, Mission.ResourceModifier, Contractor.Effect
        // and CachedPhaseRewards, matching the three PutObjectArray writes.
        ob.resourceModifiers = h.GetObjectArray<Mission.ResourceModifier>("@resourceModifiers");
        ob.contractorEffects = h.GetObjectArray<Contractor.Effect>("@contractorEffects");
        ob.cachedPhaseRewards = h.GetObjectArray<CachedPhaseRewards>("@cachedPhaseRewards");
        h.Get(out ob.cachedMarsExperience, "@cachedMarsExperience");
        h.Get(out ob.cachedMarsPreparation, "@cachedMarsPreparation");
        h.Get(out ob.RequiresAttention, "@RequiresAttention");
        h.Get(out ob.InstallationEndTurn, "@InstallationEndTurn");
        // The action and event lists are read last, under the names they were written with.
        h.GetObject<List<MissionAction>>(o => { ob.MissionActions = o; }, "@MissionActions");
        h.GetObject<List<MissionEvent>>(o => { ob.MissionEvents = o; }, "@MissionEvents");
        return ob;
    }

    /// <summary>
    /// Writes request mission data using the same three members, entry names and write calls that
    /// the mission serializer uses for its request fields.
    /// </summary>
    private static byte[] SerializeImpl(RequestMissionData ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.PutObject(ob.templateInstance, "@templateInstance");
        h.PutObject(ob.requestMissionContext, "@requestMissionContext");
        h.PutObject(ob.requestMissionType, "@requestMissionType");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Rebuilds request mission data, reading the template instance and the request context and
    /// type as objects.
    /// </summary>
    private static RequestMissionData UnserializeImpl_Valrovel_Data_RequestMissionData(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        RequestMissionData ob = new RequestMissionData();
        h.GetObject<MissionTemplateInstance>(o => { ob.templateInstance = o; }, "@templateInstance");
        h.GetObject<MissionTemplate.RequestMissionContext>(o => { ob.requestMissionContext = o; }, "@requestMissionContext");
        h.GetObject<MissionTemplate.RequestMissionType>(o => { ob.requestMissionType = o; }, "@requestMissionType");
        return ob;
    }

    /// <summary>
    /// Serializes a notification: id, parameters, turn, resolved and lookupString go through Put,
    /// and type is stored as an int.
    /// </summary>
    private static byte[] SerializeImpl(Notification ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.Put(ob.id, "@id");
        h.Put(ob.parameters, "@parameters");
        h.PutEnum((int) ob.type, "@type");
        h.Put(ob.turn, "@turn");
        h.Put(ob.resolved, "@resolved");
        h.Put(ob.lookupString, "@lookupString");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Reads a notification back, taking type from the int that PutEnum wrote.
    /// </summary>
    private static Notification UnserializeImpl_Valrovel_Data_Notification(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        Notification ob = new Notification();
        h.Get(out ob.id, "@id");
        h.Get(out ob.parameters, "@parameters");
        h.Get(out ob.type, "@type");
        h.Get(out ob.turn, "@turn");
        h.Get(out ob.resolved, "@resolved");
        h.Get(out ob.lookupString, "@lookupString");
        return ob;
    }

    /// <summary>
    /// Writes an agency support history as two entries, support and tier.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Agency.SupportHistory ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.Put(ob.support, "@support");
        h.Put(ob.tier, "@tier");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Rebuilds a support history from its two named entries.
    /// </summary>
    private static Valrovel.Agency.SupportHistory UnserializeImpl_Valrovel_Agency_SupportHistory(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        Valrovel.Agency.SupportHistory ob = new Valrovel.Agency.SupportHistory();
        h.Get(out ob.support, "@support");
        h.Get(out ob.tier, "@tier");
        return ob;
    }

    /// <summary>
    /// Writes an agency event income; agency goes through PutObject, while value, endTurn, context
    /// and missionGuid go through Put, so the mission is recorded by its guid.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Agency.EventIncome ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.PutObject(ob.agency, "@agency");
        h.Put(ob.value, "@value");
        h.Put(ob.endTurn, "@endTurn");
        h.Put(ob.context, "@context");
        h.Put(ob.missionGuid, "@missionGuid");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Rebuilds an event income, setting agency through a callback and reading the four remaining
    /// entries directly.
    /// </summary>
    private static Valrovel.Agency.EventIncome UnserializeImpl_Valrovel_Agency_EventIncome(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        Valrovel.Agency.EventIncome ob = new Valrovel.Agency.EventIncome();
        h.GetObject<Agency>(o => { ob.agency = o; }, "@agency");
        h.Get(out ob.value, "@value");
        h.Get(out ob.endTurn, "@endTurn");
        h.Get(out ob.context, "@context");
        h.Get(out ob.missionGuid, "@missionGuid");
        return ob;
    }

    /// <summary>
    /// Writes a create-mission-path net message: agency as an object, then the mission guid, both
    /// angles and randomState through Put.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.View.NetMessages.CreateMissionPath ob, int objectReference)
    {
        var h = BinarySerializerHelper.Get(objectReference);
        h.PutObject(ob.agency, "@agency");
        h.Put(ob.missionGUID, "@missionGUID");
        h.Put(ob.launchAngle, "@launchAngle");
        h.Put(ob.planeAngle, "@planeAngle");
        h.Put(ob.randomState, "@randomState");
        return h.GetSerializedData();
    }
            
    /// <summary>
    /// Rebuilds the net message under the entry names its serializer wrote, taking agency through a
    /// callback and the other four members through out reads.
    /// </summary>
    private static Valrovel.View.NetMessages.CreateMissionPath UnserializeImpl_Valrovel_View_NetMessages_CreateMissionPath(byte[] data)
    {
        var h = BinarySerializerHelper.Get(data);
        Valrovel.View.NetMessages.CreateMissionPath ob = new Valrovel.View.NetMessages.CreateMissionPath();
        h.GetObject<Agency>(o => { ob.agency = o; }, "@agency");
        h.Get(out ob.missionGUID, "@missionGUID");
        h.Get(out ob.launchAngle, "@launchAngle");
        h.Get(out ob.planeAngle, "@planeAngle");
        h.Get(out ob.randomState, "@randomState");
        return ob;
    }

}
