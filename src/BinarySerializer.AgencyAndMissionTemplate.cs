/*
 * Converts game data objects to and from byte arrays through BinarySerializerHelper, one method
 * per direction and per type. Each SerializeImpl gets a helper for the given object reference,
 * writes every field under an "@"-prefixed key and returns the helper's serialized bytes. Each
 * UnserializeImpl_ method gets a helper over a byte array, builds a new object with its
 * parameterless constructor and fills its fields by reading the same keys back. Enums are written
 * as plain ints and read back with a typed Get, while nested objects, lists, dictionaries and
 * arrays go through the object-level Put/Get variants, so the writer and reader for a type must
 * agree on each key and on which variant handles each field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class BinarySerializer : MonoBehaviour
{
	/// <summary>
	/// Rebuilds an Agency from bytes by reading each field under its own key; the field names
	/// double as the keys, so renaming a field here without changing the matching writer's key
	/// would stop that value from being read back.
	/// </summary>
	static Valrovel.Agency UnserializeImpl_Valrovel_Agency(byte[] data)
	{
		// The helper is obtained from the raw bytes, so every read below works on the data passed
		// in rather than on an object reference.
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Agency();
		// Reference-type members come back through a setter callback instead of an out parameter,
		// so the field gets its value whenever the helper calls that lambda, not from a return
		// value.
		helper.GetObject<Valrovel.Universe>(o => ob.universe = o, "@universe");
		// The enum type is given explicitly so the stored int is turned back into an Agency.Type;
		// the writer side stores enums through PutEnum as an int cast.
		helper.Get<Valrovel.Agency.Type>(out ob.type, "@type");
		helper.Get(out ob.assigned, "@assigned");
		helper.Get(out ob.isAI, "@isAI");
		// Unlike the other value reads, GetNullable hands back its result directly and it is
		// assigned to the field, so this path index can come back with no value instead of a
		// default int.
		ob.aiMilestoneTargetsPathIndex = helper.GetNullable<int>("@aiMilestoneTargetsPathIndex");
		helper.GetObject<Valrovel.AIStrategy>(o => ob.aiStrategy = o, "@aiStrategy");
		helper.Get(out ob.victorious, "@victorious");
		helper.Get(out ob.failed, "@failed");
		helper.Get(out ob.committedTurn, "@committedTurn");
		helper.Get(out ob.fundingTier, "@fundingTier");
		helper.Get(out ob.science, "@science");
		helper.Get(out ob.funds, "@funds");
		helper.Get(out ob.support, "@support");
		helper.Get(out ob.scienceIncomeMultiplier, "@scienceIncomeMultiplier");
		helper.Get(out ob.fundsIncomeMultiplier, "@fundsIncomeMultiplier");
		helper.Get(out ob.monthlyIncomeMultiplier, "@monthlyIncomeMultiplier");
		helper.Get(out ob.researchCostMultiplier, "@researchCostMultiplier");
		helper.Get(out ob.taskRequirementMultiplier, "@taskRequirementMultiplier");
		helper.Get(out ob.turnsUntilNextMissionRequest, "@turnsUntilNextMissionRequest");
		helper.Get(out ob.previousJointPromptTurn, "@previousJointPromptTurn");
		// The active and previous challenges share a type but are kept apart purely by their keys,
		// so swapping the keys would swap the two challenges after loading.
		helper.GetObject<Valrovel.Model.MilestoneChallenge.MilestoneChallenge>(o => ob.activeMilestoneChallenge = o, "@activeMilestoneChallenge");
		helper.GetObject<Valrovel.Model.MilestoneChallenge.MilestoneChallenge>(o => ob.previousMilestoneChallenge = o, "@previousMilestoneChallenge");
		helper.Get(out ob.allMilestoneChallengesComplete, "@allMilestoneChallengesComplete");
		helper.Get(out ob.challengeTasksCompleted, "@challengeTasksCompleted");
		helper.Get(out ob.milestoneChallengeTurnsElapsed, "@milestoneChallengeTurnsElapsed");
		helper.GetObject<Valrovel.Model.MilestoneChallenge.MilestoneChallengeResearchBonus>(o => ob.milestoneChallengeResearchBonus = o, "@milestoneChallengeResearchBonus");
		helper.Get(out ob.hasNewChallenge, "@hasNewChallenge");
		helper.Get(out ob.vehicleUpgradesUsageCounter, "@vehicleUpgradesUsageCounter");
		helper.Get(out ob.contractorsUsageCounter, "@contractorsUsageCounter");
		helper.Get(out ob.turnsSinceLastFundingReview, "@turnsSinceLastFundingReview");
		helper.Get(out ob.governmentFunding, "@governmentFunding");
		helper.GetObject<Valrovel.Data.MarsReadiness>(o => ob.marsReadinessCurrent = o, "@marsReadinessCurrent");
		helper.GetObject<Valrovel.Data.BaseLayout>(o => ob.baseLayout = o, "@baseLayout");
		// Three crew lists of the same element type are told apart only by key: current
		// astronauts, lost crew and the recruit pool.
		helper.GetObject<List<Valrovel.CrewMember>>(o => ob.astronauts = o, "@astronauts");
		helper.GetObject<List<Valrovel.CrewMember>>(o => ob.lostCrew = o, "@lostCrew");
		helper.GetObject<List<Valrovel.CrewMember>>(o => ob.astronautRecruitPool = o, "@astronautRecruitPool");
		helper.GetObject<List<Valrovel.Data.VehicleDesign>>(o => ob.vehicleDesigns = o, "@vehicleDesigns");
		helper.GetObject<List<Valrovel.Data.VehicleDesign>>(o => ob.templateVehicleDesigns = o, "@templateVehicleDesigns");
		helper.GetObject<List<Valrovel.Mission>>(o => ob.missions = o, "@missions");
		helper.GetObject<List<Valrovel.Data.RequestMissionData>>(o => ob.missionRequests = o, "@missionRequests");
		helper.GetObject<List<Valrovel.Data.RequestMissionData>>(o => ob.jointMissionRequests = o, "@jointMissionRequests");
		// Lists of strings go through GetPrimitiveList with an out parameter, while lists of
		// objects use GetObject with a callback; a field must use the variant that matches how its
		// list was written.
		helper.GetPrimitiveList<string>(out ob.milestonesCompleted, "@milestonesCompleted");
		helper.GetObject<List<Valrovel.Data.Notification>>(o => ob.notifications = o, "@notifications");
		helper.GetObject<Dictionary<string, int>>(o => ob.milestoneTurnCompletion = o, "@milestoneTurnCompletion");
		helper.GetObject<Dictionary<string, int>>(o => ob.vehiclePartLevels = o, "@vehiclePartLevels");
		helper.GetObject<Dictionary<int, Valrovel.Agency.SupportHistory>>(o => ob.supportHistory = o, "@supportHistory");
		helper.Get(out ob.customAgencyName, "@customAgencyName");
		helper.Get(out ob.customSpriteName, "@customSpriteName");
		helper.Get(out ob.customBaseName, "@customBaseName");
		// Arrays of objects are returned by GetObjectArray and assigned directly, in contrast to
		// lists, which arrive through a callback.
		ob.customAgencyTraits = helper.GetObjectArray<Valrovel.Data.AgencyTrait>("@customAgencyTraits");
		ob.customDiplomacySetups = helper.GetObjectArray<Valrovel.Data.Scenario.DiplomacySetup>("@customDiplomacySetups");
		helper.Get(out ob.era, "@era");
		helper.Get(out ob.missionResearchEra, "@missionResearchEra");
		helper.Get(out ob.missionResearchCompletedCount, "@missionResearchCompletedCount");
		helper.Get(out ob.vehicleResearchEra, "@vehicleResearchEra");
		helper.Get(out ob.vehicleResearchCompletedCount, "@vehicleResearchCompletedCount");
		helper.Get(out ob.baseResearchEra, "@baseResearchEra");
		helper.Get(out ob.baseResearchCompletedCount, "@baseResearchCompletedCount");
		helper.Get(out ob.otherResearchCompletedCount, "@otherResearchCompletedCount");
		helper.GetObject<Valrovel.Data.Research>(o => ob.activeResearch = o, "@activeResearch");
		helper.GetObject<Dictionary<string, int>>(o => ob.researchProgress = o, "@researchProgress");
		helper.GetPrimitiveList<string>(out ob.researchCompleted, "@researchCompleted");
		helper.GetObject<Dictionary<string, int>>(o => ob.researchTurnCompleted = o, "@researchTurnCompleted");
		helper.Get(out ob.cachedScience, "@cachedScience");
		// A list of enum values is read as a primitive list, with the enum type fixing how each
		// stored value is interpreted.
		helper.GetPrimitiveList<Valrovel.Data.Event.Condition.Type>(out ob.recentEventTags, "@recentEventTags");
		helper.GetPrimitiveList<string>(out ob.memorySwitches, "@memorySwitches");
		helper.GetObject<Dictionary<string, float>>(o => ob.memoryValues = o, "@memoryValues");
		helper.GetObject<List<Valrovel.Agency.EventIncome>>(o => ob.fundsIncomes = o, "@fundsIncomes");
		helper.GetObject<List<Valrovel.Agency.EventIncome>>(o => ob.scienceIncomes = o, "@scienceIncomes");
		helper.GetObject<List<Valrovel.View.NetMessages.CreateMissionPath>>(o => ob.missionPaths = o, "@missionPaths");
		helper.GetPrimitiveList<string>(out ob.vehicleUpgradeRewardIds, "@vehicleUpgradeRewardIds");
		// Nested generic containers such as a dictionary of hash sets are still read in one
		// GetObject call typed with the full generic type.
		helper.GetObject<Dictionary<string, HashSet<Valrovel.Data.Building>>>(o => ob.buildingAdjacencies = o, "@buildingAdjacencies");
		helper.GetPrimitiveList<Valrovel.View.Simulation.Cheat>(out ob.agencyCheats, "@agencyCheats");
		helper.GetObject<Dictionary<string, int>>(o => ob.preparationMissionsCompleted = o, "@preparationMissionsCompleted");
		helper.Get(out ob.minDifficulty, "@minDifficulty");
		// The three initial difficulty settings are separate enum fields, each restored to
		// EDifficulty from its own key.
		helper.Get<Valrovel.Data.EDifficulty>(out ob.initialAIDifficulty, "@initialAIDifficulty");
		helper.Get<Valrovel.Data.EDifficulty>(out ob.initialMissionDifficulty, "@initialMissionDifficulty");
		helper.Get<Valrovel.Data.EDifficulty>(out ob.initialResourceDifficulty, "@initialResourceDifficulty");
		return ob;
	}
	/// <summary>
	/// Writes a RequestMissionContext; the helper is keyed by the caller's object reference rather
	/// than by data, and the bytes it builds are returned at the end.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.RequestMissionContext ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.localisationReference, "@localisationReference");
		// The era dependencies go through PutFastArray, and the reader pairs it with GetFastArray
		// under the same key; mixing this with the plain Put/Get pair would not match.
		helper.PutFastArray(ob.eraDependencies, "@eraDependencies");
		helper.Put(ob.researchDependencies, "@researchDependencies");
		// Returns the bytes gathered by the Put calls above, which is why all writes have to
		// happen before this call.
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Reads a RequestMissionContext back using the same three keys and the same fast-array variant
	/// for the era dependencies.
	/// </summary>
	static Valrovel.Data.MissionTemplate.RequestMissionContext UnserializeImpl_Valrovel_Data_MissionTemplate_RequestMissionContext(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.MissionTemplate.RequestMissionContext();
		helper.Get(out ob.localisationReference, "@localisationReference");
		helper.GetFastArray(out ob.eraDependencies, "@eraDependencies");
		helper.Get(out ob.researchDependencies, "@researchDependencies");
		return ob;
	}
	/// <summary>
	/// Writes a RequestMissionType, including separate override settings for the positive and
	/// negative value cases.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.RequestMissionType ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		// The enum is cast to int before writing; the reader restores it with Get of EType, so the
		// numeric values of that enum must stay stable for saved data to load as the same type.
		helper.PutEnum((int)ob.type, "@type");
		helper.Put(ob.weighting, "@weighting");
		helper.PutFastArray(ob.eraDependencies, "@eraDependencies");
		helper.Put(ob.researchDependencies, "@researchDependencies");
		// Each override has a flag, a value type and a value, stored as three keys: the flag and
		// value are written with Put and the value type as an int enum.
		helper.Put(ob.usePositiveValueOverride, "@usePositiveValueOverride");
		helper.PutEnum((int)ob.positiveValueType, "@positiveValueType");
		helper.Put(ob.positiveValueOverride, "@positiveValueOverride");
		helper.Put(ob.useNegativeValueOverride, "@useNegativeValueOverride");
		helper.PutEnum((int)ob.negativeValueType, "@negativeValueType");
		helper.Put(ob.negativeValueOverride, "@negativeValueOverride");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Rebuilds a RequestMissionType by reading the keys written by its serializer and restoring
	/// both value-type fields as EValueType.
	/// </summary>
	static Valrovel.Data.MissionTemplate.RequestMissionType UnserializeImpl_Valrovel_Data_MissionTemplate_RequestMissionType(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.MissionTemplate.RequestMissionType();
		helper.Get<Valrovel.Data.MissionTemplate.RequestMissionType.EType>(out ob.type, "@type");
		helper.Get(out ob.weighting, "@weighting");
		helper.GetFastArray(out ob.eraDependencies, "@eraDependencies");
		helper.Get(out ob.researchDependencies, "@researchDependencies");
		helper.Get(out ob.usePositiveValueOverride, "@usePositiveValueOverride");
		helper.Get<Valrovel.Data.MissionTemplate.RequestMissionType.EValueType>(out ob.positiveValueType, "@positiveValueType");
		helper.Get(out ob.positiveValueOverride, "@positiveValueOverride");
		helper.Get(out ob.useNegativeValueOverride, "@useNegativeValueOverride");
		helper.Get<Valrovel.Data.MissionTemplate.RequestMissionType.EValueType>(out ob.negativeValueType, "@negativeValueType");
		helper.Get(out ob.negativeValueOverride, "@negativeValueOverride");
		return ob;
	}
	/// <summary>
	/// A PayloadThresholdGroup holds only its item list, which is written as one object under a
	/// single key.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.PayloadThresholdGroup ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		// The whole list is passed to PutObject; the reader requests it back as a List of
		// PayloadThreshold, so the element type must match on both sides.
		helper.PutObject(ob.items, "@items");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Creates the group and fills its item list through the GetObject callback.
	/// </summary>
	static Valrovel.Data.MissionTemplate.PayloadThresholdGroup UnserializeImpl_Valrovel_Data_MissionTemplate_PayloadThresholdGroup(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.MissionTemplate.PayloadThresholdGroup();
		helper.GetObject<List<Valrovel.Data.MissionTemplate.PayloadThreshold>>(o => ob.items = o, "@items");
		return ob;
	}
	/// <summary>
	/// Writes a payload localisation override: the payload id, the request contexts it applies to
	/// and the replacement name and description keys.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.Payload.LocalisationOverride ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.payloadId, "@payloadId");
		helper.Put(ob.validRequestContexts, "@validRequestContexts");
		helper.Put(ob.payloadLocalisationNameOverride, "@payloadLocalisationNameOverride");
		helper.Put(ob.payloadLocalisationDescriptionOverride, "@payloadLocalisationDescriptionOverride");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Reads the four override fields back under the same keys the serializer used.
	/// </summary>
	static Valrovel.Data.Payload.LocalisationOverride UnserializeImpl_Valrovel_Data_Payload_LocalisationOverride(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.Payload.LocalisationOverride();
		helper.Get(out ob.payloadId, "@payloadId");
		helper.Get(out ob.validRequestContexts, "@validRequestContexts");
		helper.Get(out ob.payloadLocalisationNameOverride, "@payloadLocalisationNameOverride");
		helper.Get(out ob.payloadLocalisationDescriptionOverride, "@payloadLocalisationDescriptionOverride");
		return ob;
	}
	/// <summary>
	/// Writes a MissionReward as seven scalar fields, including a separate lucrative funds amount
	/// next to the normal funds.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.MissionReward ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.primaryMilestone, "@primaryMilestone");
		helper.Put(ob.science, "@science");
		helper.Put(ob.scienceTurns, "@scienceTurns");
		helper.Put(ob.funds, "@funds");
		helper.Put(ob.lucrativeFunds, "@lucrativeFunds");
		helper.Put(ob.pr, "@pr");
		helper.Put(ob.diplomacy, "@diplomacy");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Restores a MissionReward field by field; each Get must use the exact key the serializer
	/// wrote for that field.
	/// </summary>
	static Valrovel.Data.MissionTemplate.MissionReward UnserializeImpl_Valrovel_Data_MissionTemplate_MissionReward(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.MissionTemplate.MissionReward();
		helper.Get(out ob.primaryMilestone, "@primaryMilestone");
		helper.Get(out ob.science, "@science");
		helper.Get(out ob.scienceTurns, "@scienceTurns");
		helper.Get(out ob.funds, "@funds");
		helper.Get(out ob.lucrativeFunds, "@lucrativeFunds");
		helper.Get(out ob.pr, "@pr");
		helper.Get(out ob.diplomacy, "@diplomacy");
		return ob;
	}
	/// <summary>
	/// Writes a MissionPenalty: resource losses plus the vehicle loss, repair cost and diplomatic
	/// relations fields.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.MissionPenalty ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.science, "@science");
		helper.Put(ob.funds, "@funds");
		helper.Put(ob.pr, "@pr");
		helper.Put(ob.diplomacy, "@diplomacy");
		helper.Put(ob.loseVehicle, "@loseVehicle");
		helper.Put(ob.vehicleRepairCost, "@vehicleRepairCost");
		helper.Put(ob.loseDiplomaticRelations, "@loseDiplomaticRelations");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Reads a MissionPenalty back; key strings here mirror the serializer above one for one.
	/// </summary>
	static Valrovel.Data.MissionTemplate.MissionPenalty UnserializeImpl_Valrovel_Data_MissionTemplate_MissionPenalty(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.MissionTemplate.MissionPenalty();
		helper.Get(out ob.science, "@science");
		helper.Get(out ob.funds, "@funds");
		helper.Get(out ob.pr, "@pr");
		helper.Get(out ob.diplomacy, "@diplomacy");
		helper.Get(out ob.loseVehicle, "@loseVehicle");
		helper.Get(out ob.vehicleRepairCost, "@vehicleRepairCost");
		helper.Get(out ob.loseDiplomaticRelations, "@loseDiplomaticRelations");
		return ob;
	}
	/// <summary>
	/// Experience carries a single value, so its payload is one key.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.MarsReadiness.Experience ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.value, "@value");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Builds an Experience holding only the value read from the bytes.
	/// </summary>
	static Valrovel.Data.MarsReadiness.Experience UnserializeImpl_Valrovel_Data_MarsReadiness_Experience(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.MarsReadiness.Experience();
		helper.Get(out ob.value, "@value");
		return ob;
	}
	/// <summary>
	/// Writes a mission Phase with a name, an optional planetary body override, a turn delay, a
	/// task array and two reward objects.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.Phase ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.name, "@name");
		// The planetary body is stored as an int; the reader turns it back into a PlanetaryBody.
		helper.PutEnum((int)ob.cinematicPlanetaryBodyOverride, "@cinematicPlanetaryBodyOverride");
		helper.Put(ob.turnDelay, "@turnDelay");
		// Tasks are an array and use PutObjectArray, paired with GetObjectArray of Phase.Task in
		// the reader.
		helper.PutObjectArray(ob.tasks, "@tasks");
		// Normal and bonus rewards are both MissionReward objects, kept separate only by their
		// keys and read back as MissionReward.
		helper.PutObject(ob.rewards, "@rewards");
		helper.PutObject(ob.bonusRewards, "@bonusRewards");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Rebuilds a Phase; the task array is assigned from the returned value while the two rewards
	/// arrive through callbacks.
	/// </summary>
	static Valrovel.Data.MissionTemplate.Phase UnserializeImpl_Valrovel_Data_MissionTemplate_Phase(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.MissionTemplate.Phase();
		helper.Get(out ob.name, "@name");
		helper.Get<Valrovel.Data.PlanetaryBody>(out ob.cinematicPlanetaryBodyOverride, "@cinematicPlanetaryBodyOverride");
		helper.Get(out ob.turnDelay, "@turnDelay");
		ob.tasks = helper.GetObjectArray<Valrovel.Data.MissionTemplate.Phase.Task>("@tasks");
		helper.GetObject<Valrovel.Data.MissionTemplate.MissionReward>(o => ob.rewards = o, "@rewards");
		helper.GetObject<Valrovel.Data.MissionTemplate.MissionReward>(o => ob.bonusRewards = o, "@bonusRewards");
		return ob;
	}
	/// <summary>
	/// Writes one resource modifier: its kind as an int enum, an amount and min and max values.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.MissionResourceModifier.Modifier ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutEnum((int)ob.type, "@type");
		helper.Put(ob.amount, "@amount");
		helper.Put(ob.min, "@min");
		helper.Put(ob.max, "@max");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Restores a Modifier, converting the stored int back to Modifier.EType.
	/// </summary>
	static Valrovel.Data.MissionResourceModifier.Modifier UnserializeImpl_Valrovel_Data_MissionResourceModifier_Modifier(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.MissionResourceModifier.Modifier();
		helper.Get<Valrovel.Data.MissionResourceModifier.Modifier.EType>(out ob.type, "@type");
		helper.Get(out ob.amount, "@amount");
		helper.Get(out ob.min, "@min");
		helper.Get(out ob.max, "@max");
		return ob;
	}
	/// <summary>
	/// Writes a MissionResourceModifier as a resource name plus an array of Modifier entries.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Data.MissionResourceModifier ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.resourceName, "@resourceName");
		helper.PutObjectArray(ob.modifiers, "@modifiers");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Reads the resource name and then the Modifier array, which is returned directly and assigned
	/// to the field.
	/// </summary>
	static Valrovel.Data.MissionResourceModifier UnserializeImpl_Valrovel_Data_MissionResourceModifier(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Data.MissionResourceModifier();
		helper.Get(out ob.resourceName, "@resourceName");
		ob.modifiers = helper.GetObjectArray<Valrovel.Data.MissionResourceModifier.Modifier>("@modifiers");
		return ob;
	}
	/// <summary>
	/// Writes installation data: lifetime, upkeep, science and support values under their own keys.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Installation.Data ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.lifetime, "@lifetime");
		helper.Put(ob.upkeep, "@upkeep");
		helper.Put(ob.science, "@science");
		helper.Put(ob.support, "@support");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Rebuilds installation data from the same four keys.
	/// </summary>
	static Valrovel.Installation.Data UnserializeImpl_Valrovel_Installation_Data(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Installation.Data();
		helper.Get(out ob.lifetime, "@lifetime");
		helper.Get(out ob.upkeep, "@upkeep");
		helper.Get(out ob.science, "@science");
		helper.Get(out ob.support, "@support");
		return ob;
	}
	/// <summary>
	/// Writes an installation localisation entry tying an agency, stored as an int, to a context
	/// and a station asset.
	/// </summary>
	static byte[] SerializeImpl(Valrovel.Installation.Localisations ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		// The agency enum goes out as an int and is read back as Agency.Type, the same enum the
		// Agency reader uses for its own type.
		helper.PutEnum((int)ob.agency, "@agency");
		helper.Put(ob.context, "@context");
		helper.Put(ob.stationAsset, "@stationAsset");
		return helper.GetSerializedData();
	}
	/// <summary>
	/// Restores a localisation entry, converting the stored agency value back to Agency.Type before
	/// reading the context and station asset.
	/// </summary>
	static Valrovel.Installation.Localisations UnserializeImpl_Valrovel_Installation_Localisations(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		var ob = new Valrovel.Installation.Localisations();
		helper.Get<Valrovel.Agency.Type>(out ob.agency, "@agency");
		helper.Get(out ob.context, "@context");
		helper.Get(out ob.stationAsset, "@stationAsset");
		return ob;
	}
}
