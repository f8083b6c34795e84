/*
 * Converts several game data types to and from byte arrays through BinarySerializerHelper. Each
 * type gets a SerializeImpl overload and an UnserializeImpl method named after the type. A writer
 * gets a helper for the object reference number, puts each field under an "@"-prefixed tag and
 * returns the helper's serialized bytes. A reader gets a helper over the bytes, creates a fresh
 * instance and fills its fields from the same tags. Scalars and strings use Put/Get and enums
 * travel as ints, while nested objects, lists and dictionaries go through PutObject/GetObject,
 * which hand the value to a setter callback instead of returning it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public partial class BinarySerializer : MonoBehaviour
{
    /// <summary>
    /// Writes the category enum as its underlying int, then the id string;
    /// UnserializeImpl_Valrovel_Data_Payload_CinematicOverride asks for the same two tags, so
    /// renaming a tag means changing both methods.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Data.Payload.CinematicOverride ob, int objectReference)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(objectReference);
        // The cast stores the member's underlying number, so a member with value 2 is written as
        // 2; renumbering or reordering the enum would change what existing bytes decode to.
        h.PutEnum((int)ob.category, "@category");
        h.Put(ob.cinematicId, "@cinematicId");
        return h.GetSerializedData();
    }
    /// <summary>
    /// Rebuilds the object from bytes made by the SerializeImpl overload above, starting from a
    /// default-constructed instance and overwriting its two fields.
    /// </summary>
    private static Valrovel.Data.Payload.CinematicOverride UnserializeImpl_Valrovel_Data_Payload_CinematicOverride(byte[] data)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(data);
        Valrovel.Data.Payload.CinematicOverride ob = new Valrovel.Data.Payload.CinematicOverride();
        Valrovel.View.Cinematics.CinematicSetup.ECategory tm0;
        // Reads back the int written by PutEnum, typed as CinematicSetup.ECategory, so the
        // writer's field and this enum type must share one numbering.
        h.Get<Valrovel.View.Cinematics.CinematicSetup.ECategory>(out tm0, "@category");
        ob.category = tm0;
        string tm1;
        h.Get(out tm1, "@cinematicId");
        ob.cinematicId = tm1;
        return ob;
    }
    private static byte[] SerializeImpl(Valrovel.Data.Payload.PayloadReliabilityThresholdGroup ob, int objectReference)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(objectReference);
        // The generic argument names the element type; the reader must ask GetObject for the same
        // List type.
        h.PutObject<System.Collections.Generic.List<Valrovel.Data.Payload.PayloadReliabilityThreshold>>(ob.items, "@items");
        return h.GetSerializedData();
    }
    private static Valrovel.Data.Payload.PayloadReliabilityThresholdGroup UnserializeImpl_Valrovel_Data_Payload_PayloadReliabilityThresholdGroup(byte[] data)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(data);
        Valrovel.Data.Payload.PayloadReliabilityThresholdGroup ob = new Valrovel.Data.Payload.PayloadReliabilityThresholdGroup();
        // The list comes back through the lambda rather than a return value, so ob.items is set
        // only when the helper invokes the callback; otherwise it keeps the value the constructor
        // gave it.
        h.GetObject<System.Collections.Generic.List<Valrovel.Data.Payload.PayloadReliabilityThreshold>>((System.Collections.Generic.List<Valrovel.Data.Payload.PayloadReliabilityThreshold> o) => { ob.items = o; }, "@items");
        return ob;
    }
    /// <summary>
    /// Same layout as the reliability group, with PayloadCrewThreshold elements instead.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Data.Payload.PayloadCrewThresholdGroup ob, int objectReference)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(objectReference);
        h.PutObject<System.Collections.Generic.List<Valrovel.Data.Payload.PayloadCrewThreshold>>(ob.items, "@items");
        return h.GetSerializedData();
    }
    private static Valrovel.Data.Payload.PayloadCrewThresholdGroup UnserializeImpl_Valrovel_Data_Payload_PayloadCrewThresholdGroup(byte[] data)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(data);
        Valrovel.Data.Payload.PayloadCrewThresholdGroup ob = new Valrovel.Data.Payload.PayloadCrewThresholdGroup();
        // The lambda captures ob, so the callback writes into the instance this method returns.
        h.GetObject<System.Collections.Generic.List<Valrovel.Data.Payload.PayloadCrewThreshold>>((System.Collections.Generic.List<Valrovel.Data.Payload.PayloadCrewThreshold> o) => { ob.items = o; }, "@items");
        return ob;
    }
    /// <summary>
    /// Same layout again, with PayloadPowerThreshold elements.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Data.Payload.PayloadPowerThresholdGroup ob, int objectReference)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(objectReference);
        h.PutObject<System.Collections.Generic.List<Valrovel.Data.Payload.PayloadPowerThreshold>>(ob.items, "@items");
        return h.GetSerializedData();
    }
    private static Valrovel.Data.Payload.PayloadPowerThresholdGroup UnserializeImpl_Valrovel_Data_Payload_PayloadPowerThresholdGroup(byte[] data)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(data);
        Valrovel.Data.Payload.PayloadPowerThresholdGroup ob = new Valrovel.Data.Payload.PayloadPowerThresholdGroup();
        h.GetObject<System.Collections.Generic.List<Valrovel.Data.Payload.PayloadPowerThreshold>>((System.Collections.Generic.List<Valrovel.Data.Payload.PayloadPowerThreshold> o) => { ob.items = o; }, "@items");
        return ob;
    }
    /// <summary>
    /// Writes the variant's type enum, three int stats, the nested modules object and two more
    /// ints, each under its own tag.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Model.PayloadVariation.PayloadVariant ob, int objectReference)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(objectReference);
        h.PutEnum((int)ob.type, "@type");
        h.Put(ob.maxCrew, "@maxCrew");
        h.Put(ob.buildTime, "@buildTime");
        h.Put(ob.cost, "@cost");
        // Modules is a type nested inside PayloadVariant and is written as its own object, not
        // flattened into this record.
        h.PutObject<Valrovel.Model.PayloadVariation.PayloadVariant.Modules>(ob.modules, "@modules");
        h.Put(ob.reliability, "@reliability");
        h.Put(ob.powerCapacity, "@powerCapacity");
        return h.GetSerializedData();
    }
    /// <summary>
    /// Reads the same seven tags that SerializeImpl writes, in the same order.
    /// </summary>
    private static Valrovel.Model.PayloadVariation.PayloadVariant UnserializeImpl_Valrovel_Model_PayloadVariation_PayloadVariant(byte[] data)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(data);
        Valrovel.Model.PayloadVariation.PayloadVariant ob = new Valrovel.Model.PayloadVariation.PayloadVariant();
        Valrovel.Model.PayloadVariation.PayloadVariant.Type tm0;
        h.Get<Valrovel.Model.PayloadVariation.PayloadVariant.Type>(out tm0, "@type");
        ob.type = tm0;
        int tm1;
        h.Get(out tm1, "@maxCrew");
        ob.maxCrew = tm1;
        int tm2;
        h.Get(out tm2, "@buildTime");
        ob.buildTime = tm2;
        int tm3;
        h.Get(out tm3, "@cost");
        ob.cost = tm3;
        // Unlike the int fields, which are assigned right after their out reads, modules is set
        // only through the callback, so it can stay at its constructor default.
        h.GetObject<Valrovel.Model.PayloadVariation.PayloadVariant.Modules>((Valrovel.Model.PayloadVariation.PayloadVariant.Modules o) => { ob.modules = o; }, "@modules");
        int tm4;
        h.Get(out tm4, "@reliability");
        ob.reliability = tm4;
        int tm5;
        h.Get(out tm5, "@powerCapacity");
        ob.powerCapacity = tm5;
        return ob;
    }
    /// <summary>
    /// A shape is a list of IntVector2 cells plus a minimum and a maximum size.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Shape ob, int objectReference)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(objectReference);
        h.PutObject<System.Collections.Generic.List<IntVector2>>(ob.cells, "@cells");
        // IntVector2 goes through PutObject rather than Put, so the helper handles it as a nested
        // value.
        h.PutObject<IntVector2>(ob.minSize, "@minSize");
        h.PutObject<IntVector2>(ob.maxSize, "@maxSize");
        return h.GetSerializedData();
    }
    private static Valrovel.Shape UnserializeImpl_Valrovel_Shape(byte[] data)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(data);
        Valrovel.Shape ob = new Valrovel.Shape();
        // Each of the three lambdas captures the same ob and sets a different field, so a missed
        // callback leaves only that field at its default.
        h.GetObject<System.Collections.Generic.List<IntVector2>>((System.Collections.Generic.List<IntVector2> o) => { ob.cells = o; }, "@cells");
        h.GetObject<IntVector2>((IntVector2 o) => { ob.minSize = o; }, "@minSize");
        h.GetObject<IntVector2>((IntVector2 o) => { ob.maxSize = o; }, "@maxSize");
        return ob;
    }
    /// <summary>
    /// An effect is a type enum plus an int strength.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Data.Effect ob, int objectReference)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(objectReference);
        h.PutEnum((int)ob.type, "@type");
        h.Put(ob.strength, "@strength");
        return h.GetSerializedData();
    }
    private static Valrovel.Data.Effect UnserializeImpl_Valrovel_Data_Effect(byte[] data)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(data);
        Valrovel.Data.Effect ob = new Valrovel.Data.Effect();
        Valrovel.Data.Effect.Type tm0;
        // Reads the int from PutEnum back as Effect.Type, so the writer and reader depend on the
        // same enum numbering.
        h.Get<Valrovel.Data.Effect.Type>(out tm0, "@type");
        ob.type = tm0;
        int tm1;
        h.Get(out tm1, "@strength");
        ob.strength = tm1;
        return ob;
    }
    /// <summary>
    /// Writes the building id string and a nested Effect; the Effect's layout is defined by its own
    /// pair of methods above.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Data.Blueprint.AdjacencyBonus ob, int objectReference)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(objectReference);
        h.Put(ob.buildingID, "@buildingID");
        h.PutObject<Valrovel.Data.Effect>(ob.effect, "@effect");
        return h.GetSerializedData();
    }
    private static Valrovel.Data.Blueprint.AdjacencyBonus UnserializeImpl_Valrovel_Data_Blueprint_AdjacencyBonus(byte[] data)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(data);
        Valrovel.Data.Blueprint.AdjacencyBonus ob = new Valrovel.Data.Blueprint.AdjacencyBonus();
        string tm0;
        h.Get(out tm0, "@buildingID");
        ob.buildingID = tm0;
        // The effect arrives through the callback after buildingID has already been assigned from
        // its out local.
        h.GetObject<Valrovel.Data.Effect>((Valrovel.Data.Effect o) => { ob.effect = o; }, "@effect");
        return ob;
    }
    /// <summary>
    /// Writes every persisted Agency field in one fixed order; a field added to Agency needs its
    /// own Put call and tag here before it is written into these bytes.
    /// </summary>
    private static byte[] SerializeImpl(Valrovel.Agency ob, int objectReference)
    {
        BinarySerializerHelper h = BinarySerializerHelper.Get(objectReference);
        // The owning universe is written as a nested object under "@universe".
        h.PutObject<Valrovel.Universe>(ob.universe, "@universe");
        h.PutEnum((int)ob.type, "@type");
        h.Put(ob.assigned, "@assigned");
        h.Put(ob.isAI, "@isAI");
        // aiMilestoneTargetsPathIndex is an int?, so it goes through PutNullable<int> instead of
        // Put, which writes only the int type used for most other numeric fields.
        h.PutNullable<int>(ob.aiMilestoneTargetsPathIndex, "@aiMilestoneTargetsPathIndex");
        h.PutObject<Valrovel.AIStrategy>(ob.aiStrategy, "@aiStrategy");
        h.Put(ob.victorious, "@victorious");
        h.Put(ob.failed, "@failed");
        h.Put(ob.committedTurn, "@committedTurn");
        h.Put(ob.fundingTier, "@fundingTier");
        h.Put(ob.science, "@science");
        h.Put(ob.funds, "@funds");
        h.Put(ob.support, "@support");
        h.Put(ob.scienceIncomeMultiplier, "@scienceIncomeMultiplier");
        h.Put(ob.fundsIncomeMultiplier, "@fundsIncomeMultiplier");
        h.Put(ob.monthlyIncomeMultiplier, "@monthlyIncomeMultiplier");
        h.Put(ob.researchCostMultiplier, "@researchCostMultiplier");
        h.Put(ob.taskRequirementMultiplier, "@taskRequirementMultiplier");
        h.Put(ob.turnsUntilNextMissionRequest, "@turnsUntilNextMissionRequest");
        h.Put(ob.previousJointPromptTurn, "@previousJointPromptTurn");
        // The active and previous milestone challenges share a type but have separate tags, so the
        // two references are stored apart.
        h.PutObject<Valrovel.Model.MilestoneChallenge.MilestoneChallenge>(ob.activeMilestoneChallenge, "@activeMilestoneChallenge");
        h.PutObject<Valrovel.Model.MilestoneChallenge.MilestoneChallenge>(ob.previousMilestoneChallenge, "@previousMilestoneChallenge");
        h.Put(ob.allMilestoneChallengesComplete, "@allMilestoneChallengesComplete");
        h.Put(ob.challengeTasksCompleted, "@challengeTasksCompleted");
        h.Put(ob.milestoneChallengeTurnsElapsed, "@milestoneChallengeTurnsElapsed");
        h.PutObject<Valrovel.Model.MilestoneChallenge.MilestoneChallengeResearchBonus>(ob.milestoneChallengeResearchBonus, "@milestoneChallengeResearchBonus");
        h.Put(ob.hasNewChallenge, "@hasNewChallenge");
        h.Put(ob.vehicleUpgradesUsageCounter, "@vehicleUpgradesUsageCounter");
        h.Put(ob.contractorsUsageCounter, "@contractorsUsageCounter");
        h.Put(ob.turnsSinceLastFundingReview, "@turnsSinceLastFundingReview");
        h.Put(ob.governmentFunding, "@governmentFunding");
        h.PutObject<Valrovel.Data.MarsReadiness>(ob.marsReadinessCurrent, "@marsReadinessCurrent");
        h.PutObject<Valrovel.Data.BaseLayout>(ob.baseLayout, "@baseLayout");
        // Active, lost and recruitable crew are three separate lists of CrewMember under distinct
        // tags.
        h.PutObject<System.Collections.Generic.List<Valrovel.CrewMember>>(ob.astronauts, "@astronauts");
        h.PutObject<System.Collections.Generic.List<Valrovel.CrewMember>>(ob.lostCrew, "@lostCrew");
        h.PutObject<System.Collections.Generic.List<Valrovel.CrewMember>>(ob.astronautRecruitPool, "@astronautRecruitPool");
        h.PutObject<System.Collections.Generic.List<Valrovel.Data.VehicleDesign>>(ob.vehicleDesigns, "@vehicleDesigns");
        h.PutObject<System.Collections.Generic.List<Valrovel.Data.VehicleDesign>>(ob.templateVehicleDesigns, "@templateVehicleDesigns");
        h.PutObject<System.Collections.Generic.List<Valrovel.Mission>>(ob.missions, "@missions");
        h.PutObject<System.Collections.Generic.List<Valrovel.Data.RequestMissionData>>(ob.missionRequests, "@missionRequests");
        h.PutObject<System.Collections.Generic.List<Valrovel.Data.RequestMissionData>>(ob.jointMissionRequests, "@jointMissionRequests");
        // Lists of strings use PutPrimitiveList, while lists of class instances such as
        // notifications use PutObject.
        h.PutPrimitiveList<System.String>(ob.milestonesCompleted, "@milestonesCompleted");
        h.PutObject<System.Collections.Generic.List<Valrovel.Data.Notification>>(ob.notifications, "@notifications");
        // Dictionaries go through PutObject with both key and value types in the generic argument;
        // this one maps strings to ints.
        h.PutObject<System.Collections.Generic.Dictionary<System.String, System.Int32>>(ob.milestoneTurnCompletion, "@milestoneTurnCompletion");
        h.PutObject<System.Collections.Generic.Dictionary<System.String, System.Int32>>(ob.vehiclePartLevels, "@vehiclePartLevels");
        // supportHistory is keyed by int and holds nested SupportHistory values.
        h.PutObject<System.Collections.Generic.Dictionary<System.Int32, Valrovel.Agency.SupportHistory>>(ob.supportHistory, "@supportHistory");
        h.Put(ob.customAgencyName, "@customAgencyName");
        h.Put(ob.customSpriteName, "@customSpriteName");
        h.Put(ob.customBaseName, "@customBaseName");
        // Arrays go through PutObjectArray, not the list-oriented PutObject.
        h.PutObjectArray<Valrovel.Data.AgencyTrait>(ob.customAgencyTraits, "@customAgencyTraits");
        h.PutObjectArray<Valrovel.Data.Scenario.DiplomacySetup>(ob.customDiplomacySetups, "@customDiplomacySetups");
        h.Put(ob.era, "@era");
        h.Put(ob.missionResearchEra, "@missionResearchEra");
        h.Put(ob.missionResearchCompletedCount, "@missionResearchCompletedCount");
        h.Put(ob.vehicleResearchEra, "@vehicleResearchEra");
        h.Put(ob.vehicleResearchCompletedCount, "@vehicleResearchCompletedCount");
        h.Put(ob.baseResearchEra, "@baseResearchEra");
        h.Put(ob.baseResearchCompletedCount, "@baseResearchCompletedCount");
        h.Put(ob.otherResearchCompletedCount, "@otherResearchCompletedCount");
        h.PutObject<Valrovel.Data.Research>(ob.activeResearch, "@activeResearch");
        // Research progress and completion turns are string-to-int dictionaries, while the
        // completed research ids form a plain string list.
        h.PutObject<System.Collections.Generic.Dictionary<System.String, System.Int32>>(ob.researchProgress, "@researchProgress");
        h.PutPrimitiveList<System.String>(ob.researchCompleted, "@researchCompleted");
        h.PutObject<System.Collections.Generic.Dictionary<System.String, System.Int32>>(ob.researchTurnCompleted, "@researchTurnCompleted");
        h.Put(ob.cachedScience, "@cachedScience");
        // This list holds enum values, yet it goes through PutPrimitiveList like the string lists.
        h.PutPrimitiveList<Valrovel.Data.Event.Condition.Type>(ob.recentEventTags, "@recentEventTags");
        h.PutPrimitiveList<System.String>(ob.memorySwitches, "@memorySwitches");
        // memoryValues maps strings to floats, unlike the int-valued dictionaries above.
        h.PutObject<System.Collections.Generic.Dictionary<System.String, System.Single>>(ob.memoryValues, "@memoryValues");
        h.PutObject<System.Collections.Generic.List<Valrovel.Agency.EventIncome>>(ob.fundsIncomes, "@fundsIncomes");
        h.PutObject<System.Collections.Generic.List<Valrovel.Agency.EventIncome>>(ob.scienceIncomes, "@scienceIncomes");
        h.PutObject<System.Collections.Generic.List<Valrovel.View.NetMessages.CreateMissionPath>>(ob.missionPaths, "@missionPaths");
        h.PutPrimitiveList<System.String>(ob.vehicleUpgradeRewardIds, "@vehicleUpgradeRewardIds");
        // Each string key maps to a HashSet of Building objects, so the whole nested structure is
        // handed to PutObject in one call.
        h.PutObject<System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.HashSet<Valrovel.Data.Building>>>(ob.buildingAdjacencies, "@buildingAdjacencies");
        // The cheat list is written with PutPrimitiveList, the same call used for strings and
        // event tags.
        h.PutPrimitiveList<Valrovel.View.Simulation.Cheat>(ob.agencyCheats, "@agencyCheats");
        h.PutObject<System.Collections.Generic.Dictionary<System.String, System.Int32>>(ob.preparationMissionsCompleted, "@preparationMissionsCompleted");
        h.Put(ob.minDifficulty, "@minDifficulty");
        // The three initial difficulty settings are enums cast to int, with the same renumbering
        // risk as the other enums.
        h.PutEnum((int)ob.initialAIDifficulty, "@initialAIDifficulty");
        h.PutEnum((int)ob.initialMissionDifficulty, "@initialMissionDifficulty");
        h.PutEnum((int)ob.initialResourceDifficulty, "@initialResourceDifficulty");
        // Returns the helper's bytes after all fields have been put.
        return h.GetSerializedData();
    }
}
