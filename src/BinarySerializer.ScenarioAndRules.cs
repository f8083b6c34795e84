/*
 * Converts scenario, contractor, launch-event, date, readiness and rule data to byte arrays and
 * back, with one SerializeImpl overload and one matching UnserializeImpl_ method per type. Each
 * writer asks BinarySerializerHelper for a helper tied to the caller's objectReference, stores
 * every field under an "@"-prefixed string key, and returns the bytes from GetSerializedData. Each
 * reader builds a helper over the byte array, creates a fresh instance, and pulls every key back
 * into its field. Scalars, strings and enums go through Put and Get, nested objects through
 * PutObject or PutObjectArray, and lists of plain numbers through PutPrimitiveList. All of these
 * methods are private static members of BinarySerializer, so they can be reached only from inside
 * that class.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public partial class BinarySerializer : MonoBehaviour
{

	/// <summary>
	/// Writes a Scenario as keyed fields. Every key string here must match the key read back in
	/// UnserializeImpl_Valrovel_Data_Scenario. Renaming a key on one side only leaves that
	/// field unread when loading.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Scenario ob, int objectReference)
	{
		// objectReference is used only to obtain this helper. Every Put below goes to that helper,
		// and GetSerializedData at the end returns the bytes for all of the fields.
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.id, "@id");
		helper.Put(ob.startTurn, "@startTurn");
		helper.Put(ob.startFunds, "@startFunds");
		helper.Put(ob.endTurn, "@endTurn");
		helper.Put(ob.targetPoints, "@targetPoints");
		// targetMilestones is a string[], and the cast picks the helper's object[] overload. Array
		// covariance lets a string[] pass as object[] without copying. The reader gets it back
		// through the string[] Get overload under the same key.
		helper.Put((object[])ob.targetMilestones, "@targetMilestones");
		// diplomacy and agencies hold nested setup objects, so they go through PutObjectArray
		// instead of a plain Put. The reader restores each one with GetObjectArray and names the
		// element type explicitly.
		helper.PutObjectArray(ob.diplomacy, "@diplomacy");
		helper.PutObjectArray(ob.agencies, "@agencies");
		// winConditions is a List and is written as a single nested object under one key. On
		// reading, the List comes back through a GetObject callback rather than as a return value.
		helper.PutObject(ob.winConditions, "@winConditions");
		helper.Put((object[])ob.eventPacks, "@eventPacks");
		helper.Put((object[])ob.initialEventMemory, "@initialEventMemory");
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Rebuilds a Scenario from the keys written above. Each scalar or array is read into a typed
	/// local through an out parameter and then copied to its field. Because an out parameter is
	/// always assigned, each of these fields is overwritten with whatever value the helper produces
	/// for its key.
	/// </summary>
	private static Valrovel.Data.Scenario UnserializeImpl_Valrovel_Data_Scenario(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		// A new instance is created on each call, so no state is shared between loads. Fields
		// filled through a callback keep the value this constructor gives them until that callback
		// runs.
		Valrovel.Data.Scenario result = new Valrovel.Data.Scenario();
		string id;
		helper.Get(out id, "@id");
		result.id = id;
		int startTurn;
		helper.Get(out startTurn, "@startTurn");
		result.startTurn = startTurn;
		int startFunds;
		helper.Get(out startFunds, "@startFunds");
		result.startFunds = startFunds;
		int endTurn;
		helper.Get(out endTurn, "@endTurn");
		result.endTurn = endTurn;
		int targetPoints;
		helper.Get(out targetPoints, "@targetPoints");
		result.targetPoints = targetPoints;
		string[] targetMilestones;
		// This uses the string[] overload, which pairs with the (object[]) cast in the writer.
		// Both sides must use the same key for the array to come back.
		helper.Get(out targetMilestones, "@targetMilestones");
		result.targetMilestones = targetMilestones;
		// The type argument is the element type to rebuild, and it mirrors Scenario.diplomacy's
		// element type. If that field's element type changes, this argument must change with it.
		result.diplomacy = helper.GetObjectArray<Valrovel.Data.Scenario.DiplomacySetup>("@diplomacy");
		result.agencies = helper.GetObjectArray<Valrovel.Data.Scenario.AgencySetup>("@agencies");
		// winConditions is assigned inside the delegate, not from a return value. The delegate
		// captures result and sets the field when the helper calls it. If that call has not
		// happened by the time this method returns, the field still holds its constructor value.
		helper.GetObject<System.Collections.Generic.List<Valrovel.Data.Scenario.WinCondition>>(delegate (System.Collections.Generic.List<Valrovel.Data.Scenario.WinCondition> o) { result.winConditions = o; }, "@winConditions");
		string[] eventPacks;
		helper.Get(out eventPacks, "@eventPacks");
		result.eventPacks = eventPacks;
		string[] initialEventMemory;
		helper.Get(out initialEventMemory, "@initialEventMemory");
		result.initialEventMemory = initialEventMemory;
		return result;
	}

	/// <summary>
	/// Writes a Contractor's id, two flags, agency and effect array.
	/// UnserializeImpl_Valrovel_Data_Contractor reads back the same five keys.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Contractor ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.id, "@id");
		helper.Put(ob.isState, "@isState");
		helper.Put(ob.isUnlockedByTrait, "@isUnlockedByTrait");
		// PutEnum receives the enum cast to int, so only the number is stored, not the member
		// name. Reordering or renumbering the members of Valrovel.Agency.Type changes which agency
		// an already-written number stands for.
		helper.PutEnum((int)ob.agency, "@agency");
		helper.PutObjectArray(ob.effects, "@effects");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Contractor UnserializeImpl_Valrovel_Data_Contractor(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Contractor result = new Valrovel.Data.Contractor();
		string id;
		helper.Get(out id, "@id");
		result.id = id;
		bool isState;
		helper.Get(out isState, "@isState");
		result.isState = isState;
		bool isUnlockedByTrait;
		helper.Get(out isUnlockedByTrait, "@isUnlockedByTrait");
		result.isUnlockedByTrait = isUnlockedByTrait;
		// The writer cast agency to int, but here it is read straight into the enum type. The
		// pairing depends on the helper's generic Get mapping the stored number back onto
		// Valrovel.Agency.Type.
		Valrovel.Agency.Type agency;
		helper.Get(out agency, "@agency");
		result.agency = agency;
		// The type argument is Contractor.Effect, which is the element type of the effects array
		// written by PutObjectArray.
		result.effects = helper.GetObjectArray<Valrovel.Data.Contractor.Effect>("@effects");
		return result;
	}

	/// <summary>
	/// Stores a LaunchEvent. Its three enums (type, rating and requirement) are each written as an
	/// integer, and the eventDatas list is written as a single nested object.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Mission.LaunchResult.LaunchEvent ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.id, "@id");
		helper.PutEnum((int)ob.type, "@type");
		// eventDatas is a List of EventData, written whole under one key rather than element by
		// element.
		helper.PutObject(ob.eventDatas, "@eventDatas");
		helper.Put(ob.isFirstTurnOnly, "@isFirstTurnOnly");
		helper.PutEnum((int)ob.rating, "@rating");
		helper.PutEnum((int)ob.requirement, "@requirement");
		helper.Put(ob.launchChance, "@launchChance");
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads the seven keys written above. Each of the three enums is read into its own nested enum
	/// type under LaunchEvent.
	/// </summary>
	private static Valrovel.Mission.LaunchResult.LaunchEvent UnserializeImpl_Valrovel_Mission_LaunchResult_LaunchEvent(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Mission.LaunchResult.LaunchEvent result = new Valrovel.Mission.LaunchResult.LaunchEvent();
		string id;
		helper.Get(out id, "@id");
		result.id = id;
		Valrovel.Mission.LaunchResult.LaunchEvent.Type type;
		helper.Get(out type, "@type");
		result.type = type;
		// As with the other callback reads, eventDatas is set only when the helper invokes this
		// delegate. Until then it keeps whatever the LaunchEvent constructor gave it.
		helper.GetObject<System.Collections.Generic.List<Valrovel.Mission.LaunchResult.LaunchEvent.EventData>>(delegate (System.Collections.Generic.List<Valrovel.Mission.LaunchResult.LaunchEvent.EventData> o) { result.eventDatas = o; }, "@eventDatas");
		bool isFirstTurnOnly;
		helper.Get(out isFirstTurnOnly, "@isFirstTurnOnly");
		result.isFirstTurnOnly = isFirstTurnOnly;
		Valrovel.Mission.LaunchResult.LaunchEvent.Rating rating;
		helper.Get(out rating, "@rating");
		result.rating = rating;
		Valrovel.Mission.LaunchResult.LaunchEvent.Requirement requirement;
		helper.Get(out requirement, "@requirement");
		result.requirement = requirement;
		int launchChance;
		helper.Get(out launchChance, "@launchChance");
		result.launchChance = launchChance;
		return result;
	}

	/// <summary>
	/// Stores a Modification: the active agencies as a fast array, the player's custom agency data
	/// as a nested object, and the difficulty, diplomacy-generation, player-agency and auto-resolve
	/// choices as enum numbers.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Scenario.Modification ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		// activeAgencies is an array of Valrovel.Agency.Type written with PutFastArray rather than
		// PutObjectArray. The reader must use GetFastArray with the same key to get it back.
		helper.PutFastArray(ob.activeAgencies, "@activeAgencies");
		// playerAgencyCustomData is an AgencySetup.CustomData object and is stored nested under
		// its own key.
		helper.PutObject(ob.playerAgencyCustomData, "@playerAgencyCustomData");
		// All three difficulty fields share the EDifficulty enum but are stored under separate
		// keys, so each one round-trips independently.
		helper.PutEnum((int)ob.missionDifficulty, "@missionDifficulty");
		helper.PutEnum((int)ob.resourceDifficulty, "@resourceDifficulty");
		helper.PutEnum((int)ob.aiDifficulty, "@aiDifficulty");
		helper.Put(ob.tutorialEnabled, "@tutorialEnabled");
		helper.Put(ob.startingEra, "@startingEra");
		helper.PutEnum((int)ob.diplomacyGeneration, "@diplomacyGeneration");
		helper.PutEnum((int)ob.humanAgencyType, "@humanAgencyType");
		helper.PutEnum((int)ob.autoResolve, "@autoResolve");
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads the Modification keys written above. Each enum is read into its declared type, and
	/// playerAgencyCustomData is read through a callback.
	/// </summary>
	private static Valrovel.Data.Scenario.Modification UnserializeImpl_Valrovel_Data_Scenario_Modification(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Scenario.Modification result = new Valrovel.Data.Scenario.Modification();
		Valrovel.Agency.Type[] activeAgencies;
		helper.GetFastArray(out activeAgencies, "@activeAgencies");
		result.activeAgencies = activeAgencies;
		// The delegate captures result and fills playerAgencyCustomData when the helper calls it.
		// Until then the field keeps its constructor value.
		helper.GetObject<Valrovel.Data.Scenario.AgencySetup.CustomData>(delegate (Valrovel.Data.Scenario.AgencySetup.CustomData o) { result.playerAgencyCustomData = o; }, "@playerAgencyCustomData");
		Valrovel.Data.EDifficulty missionDifficulty;
		helper.Get(out missionDifficulty, "@missionDifficulty");
		result.missionDifficulty = missionDifficulty;
		Valrovel.Data.EDifficulty resourceDifficulty;
		helper.Get(out resourceDifficulty, "@resourceDifficulty");
		result.resourceDifficulty = resourceDifficulty;
		Valrovel.Data.EDifficulty aiDifficulty;
		helper.Get(out aiDifficulty, "@aiDifficulty");
		result.aiDifficulty = aiDifficulty;
		bool tutorialEnabled;
		helper.Get(out tutorialEnabled, "@tutorialEnabled");
		result.tutorialEnabled = tutorialEnabled;
		int startingEra;
		helper.Get(out startingEra, "@startingEra");
		result.startingEra = startingEra;
		Valrovel.Data.Scenario.DiplomacyGeneration diplomacyGeneration;
		helper.Get(out diplomacyGeneration, "@diplomacyGeneration");
		result.diplomacyGeneration = diplomacyGeneration;
		Valrovel.Agency.Type humanAgencyType;
		helper.Get(out humanAgencyType, "@humanAgencyType");
		result.humanAgencyType = humanAgencyType;
		Valrovel.Data.EAutoResolve autoResolve;
		helper.Get(out autoResolve, "@autoResolve");
		result.autoResolve = autoResolve;
		return result;
	}

	/// <summary>
	/// A Date is stored as month, year and turn under three keys. None of the three is derived from
	/// the others here, so each is written and read back exactly as given.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Date ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		// month is a Valrovel.Data.Month written as its integer value, so changing the order of
		// that enum's members changes which month stored data refers to.
		helper.PutEnum((int)ob.month, "@month");
		helper.Put(ob.year, "@year");
		helper.Put(ob.turn, "@turn");
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads month, year and turn back in the same form they were written.
	/// </summary>
	private static Valrovel.Data.Date UnserializeImpl_Valrovel_Data_Date(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Date result = new Valrovel.Data.Date();
		Valrovel.Data.Month month;
		helper.Get(out month, "@month");
		result.month = month;
		int year;
		helper.Get(out year, "@year");
		result.year = year;
		int turn;
		helper.Get(out turn, "@turn");
		result.turn = turn;
		return result;
	}

	/// <summary>
	/// Research rules carry a single float, eraUnlockPercentage, under one key.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.Research ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.eraUnlockPercentage, "@eraUnlockPercentage");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.Research UnserializeImpl_Valrovel_Data_Rules_Research(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.Research result = new Valrovel.Data.Rules.Research();
		float eraUnlockPercentage;
		helper.Get(out eraUnlockPercentage, "@eraUnlockPercentage");
		result.eraUnlockPercentage = eraUnlockPercentage;
		return result;
	}

	/// <summary>
	/// Building rules carry a single float, rebuildCostMultiplier, under one key.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.Building ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.rebuildCostMultiplier, "@rebuildCostMultiplier");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.Building UnserializeImpl_Valrovel_Data_Rules_Building(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.Building result = new Valrovel.Data.Rules.Building();
		float rebuildCostMultiplier;
		helper.Get(out rebuildCostMultiplier, "@rebuildCostMultiplier");
		result.rebuildCostMultiplier = rebuildCostMultiplier;
		return result;
	}

	/// <summary>
	/// Stores Blocker rules: an array of CostMapper objects and a single int blockerFallbackCost.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.Blocker ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutObjectArray(ob.costMappings, "@costMappings");
		helper.Put(ob.blockerFallbackCost, "@blockerFallbackCost");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.Blocker UnserializeImpl_Valrovel_Data_Rules_Blocker(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		// Because of the object initializer, GetObjectArray runs while the instance is being
		// created. costMappings is therefore read before blockerFallbackCost, and the two reads
		// use different keys.
		Valrovel.Data.Rules.Blocker result = new Valrovel.Data.Rules.Blocker
		{
			costMappings = helper.GetObjectArray<Valrovel.Data.Rules.Blocker.CostMapper>("@costMappings")
		};
		int blockerFallbackCost;
		helper.Get(out blockerFallbackCost, "@blockerFallbackCost");
		result.blockerFallbackCost = blockerFallbackCost;
		return result;
	}

	/// <summary>
	/// Stores one float multiplier for each of the four fuel kinds, each under its own key.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.FuelCostMultipliers ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.solid, "@solid");
		helper.Put(ob.liquid, "@liquid");
		helper.Put(ob.hypergolic, "@hypergolic");
		helper.Put(ob.cryogenic, "@cryogenic");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.FuelCostMultipliers UnserializeImpl_Valrovel_Data_Rules_FuelCostMultipliers(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.FuelCostMultipliers result = new Valrovel.Data.Rules.FuelCostMultipliers();
		float solid;
		helper.Get(out solid, "@solid");
		result.solid = solid;
		float liquid;
		helper.Get(out liquid, "@liquid");
		result.liquid = liquid;
		float hypergolic;
		helper.Get(out hypergolic, "@hypergolic");
		result.hypergolic = hypergolic;
		float cryogenic;
		helper.Get(out cryogenic, "@cryogenic");
		result.cryogenic = cryogenic;
		return result;
	}

	/// <summary>
	/// Stores four float mission rules. The min and max failure rewards are separate keys, and the
	/// serializer keeps them exactly as given without comparing them.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.MissionGameplayRules ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.positiveEventOccurrence, "@positiveEventOccurrence");
		helper.Put(ob.minMaxFailureThreshold, "@minMaxFailureThreshold");
		helper.Put(ob.maxFailureReward, "@maxFailureReward");
		helper.Put(ob.minFailureReward, "@minFailureReward");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.MissionGameplayRules UnserializeImpl_Valrovel_Data_Rules_MissionGameplayRules(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.MissionGameplayRules result = new Valrovel.Data.Rules.MissionGameplayRules();
		float positiveEventOccurrence;
		helper.Get(out positiveEventOccurrence, "@positiveEventOccurrence");
		result.positiveEventOccurrence = positiveEventOccurrence;
		float minMaxFailureThreshold;
		helper.Get(out minMaxFailureThreshold, "@minMaxFailureThreshold");
		result.minMaxFailureThreshold = minMaxFailureThreshold;
		float maxFailureReward;
		helper.Get(out maxFailureReward, "@maxFailureReward");
		result.maxFailureReward = maxFailureReward;
		float minFailureReward;
		helper.Get(out minFailureReward, "@minFailureReward");
		result.minFailureReward = minFailureReward;
		return result;
	}

	/// <summary>
	/// Pairs a PlanetaryBody, written as an enum number, with a nested MissionTemplate.LaunchWindow
	/// object.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.LaunchWindowDefault ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutEnum((int)ob.body, "@body");
		helper.PutObject(ob.window, "@window");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.LaunchWindowDefault UnserializeImpl_Valrovel_Data_Rules_LaunchWindowDefault(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.LaunchWindowDefault result = new Valrovel.Data.Rules.LaunchWindowDefault();
		Valrovel.Data.PlanetaryBody body;
		helper.Get(out body, "@body");
		result.body = body;
		// window is set through the callback. If the helper never calls it, the field keeps the
		// LaunchWindowDefault constructor's value.
		helper.GetObject<Valrovel.Data.MissionTemplate.LaunchWindow>(delegate (Valrovel.Data.MissionTemplate.LaunchWindow o) { result.window = o; }, "@window");
		return result;
	}

	/// <summary>
	/// Stores launch rules: six int range and band limits, two floats, and an array of
	/// LaunchReliabilityBonusMapper objects.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.Launch ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.launchConditionsModifierUpperRange, "@launchConditionsModifierUpperRange");
		helper.Put(ob.launchConditionsModifierLowerRange, "@launchConditionsModifierLowerRange");
		helper.Put(ob.launchConditionsPositiveUpperBand, "@launchConditionsPositiveUpperBand");
		helper.Put(ob.launchConditionsPositiveLowerBand, "@launchConditionsPositiveLowerBand");
		helper.Put(ob.launchConditionsNegativeUpperBand, "@launchConditionsNegativeUpperBand");
		helper.Put(ob.launchConditionsNegativeLowerBand, "@launchConditionsNegativeLowerBand");
		// This key repeats the field name exactly as it is spelled. Keys are plain strings, so
		// renaming the field alone does not require changing the key. Editing the key on either
		// side stops data written under the old key from being found.
		helper.Put(ob.subOptimalReliabilityMultipier, "@subOptimalReliabilityMultipier");
		helper.Put(ob.reschedulingCostPercentage, "@reschedulingCostPercentage");
		helper.PutObjectArray(ob.launchReliabilityMultipliers, "@launchReliabilityMultipliers");
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads the nine launch keys back in the same types the writer used: ints for the ranges and
	/// bands, floats for the two multipliers, and an object array for the reliability mappers.
	/// </summary>
	private static Valrovel.Data.Rules.Launch UnserializeImpl_Valrovel_Data_Rules_Launch(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.Launch result = new Valrovel.Data.Rules.Launch();
		int launchConditionsModifierUpperRange;
		helper.Get(out launchConditionsModifierUpperRange, "@launchConditionsModifierUpperRange");
		result.launchConditionsModifierUpperRange = launchConditionsModifierUpperRange;
		int launchConditionsModifierLowerRange;
		helper.Get(out launchConditionsModifierLowerRange, "@launchConditionsModifierLowerRange");
		result.launchConditionsModifierLowerRange = launchConditionsModifierLowerRange;
		int launchConditionsPositiveUpperBand;
		helper.Get(out launchConditionsPositiveUpperBand, "@launchConditionsPositiveUpperBand");
		result.launchConditionsPositiveUpperBand = launchConditionsPositiveUpperBand;
		int launchConditionsPositiveLowerBand;
		helper.Get(out launchConditionsPositiveLowerBand, "@launchConditionsPositiveLowerBand");
		result.launchConditionsPositiveLowerBand = launchConditionsPositiveLowerBand;
		int launchConditionsNegativeUpperBand;
		helper.Get(out launchConditionsNegativeUpperBand, "@launchConditionsNegativeUpperBand");
		result.launchConditionsNegativeUpperBand = launchConditionsNegativeUpperBand;
		int launchConditionsNegativeLowerBand;
		helper.Get(out launchConditionsNegativeLowerBand, "@launchConditionsNegativeLowerBand");
		result.launchConditionsNegativeLowerBand = launchConditionsNegativeLowerBand;
		float subOptimalReliabilityMultipier;
		helper.Get(out subOptimalReliabilityMultipier, "@subOptimalReliabilityMultipier");
		result.subOptimalReliabilityMultipier = subOptimalReliabilityMultipier;
		float reschedulingCostPercentage;
		helper.Get(out reschedulingCostPercentage, "@reschedulingCostPercentage");
		result.reschedulingCostPercentage = reschedulingCostPercentage;
		// The type argument Launch.LaunchReliabilityBonusMapper must stay in step with the element
		// type of launchReliabilityMultipliers.
		result.launchReliabilityMultipliers = helper.GetObjectArray<Valrovel.Data.Rules.Launch.LaunchReliabilityBonusMapper>("@launchReliabilityMultipliers");
		return result;
	}

	private static byte[] SerializeImpl(Valrovel.Data.Rules.RequestMissionTypeRules ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutObjectArray(ob.rules, "@rules");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.RequestMissionTypeRules UnserializeImpl_Valrovel_Data_Rules_RequestMissionTypeRules(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		// The whole object is built in one initializer because rules is its only stored field.
		Valrovel.Data.Rules.RequestMissionTypeRules result = new Valrovel.Data.Rules.RequestMissionTypeRules
		{
			rules = helper.GetObjectArray<Valrovel.Data.Rules.RequestMissionTypeRules.RuleMapping>("@rules")
		};
		return result;
	}

	/// <summary>
	/// Stores recruit generation rules. The min and max pairs for amount, age, retirement age and
	/// fluctuation are separate keys, and the serializer keeps each pair exactly as given.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.RecruitGeneration ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.chancePerTurn, "@chancePerTurn");
		helper.Put(ob.minAmount, "@minAmount");
		helper.Put(ob.maxAmount, "@maxAmount");
		helper.Put(ob.minAge, "@minAge");
		helper.Put(ob.maxAge, "@maxAge");
		helper.Put(ob.minRetirementAge, "@minRetirementAge");
		helper.Put(ob.maxRetirementAge, "@maxRetirementAge");
		helper.Put(ob.baseSalary, "@baseSalary");
		helper.Put(ob.minFluctuation, "@minFluctuation");
		helper.Put(ob.maxFluctuation, "@maxFluctuation");
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads the ten recruit keys. chancePerTurn, baseSalary and the two fluctuation values are
	/// floats, and the amounts and ages are ints, matching the writer's types.
	/// </summary>
	private static Valrovel.Data.Rules.RecruitGeneration UnserializeImpl_Valrovel_Data_Rules_RecruitGeneration(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.RecruitGeneration result = new Valrovel.Data.Rules.RecruitGeneration();
		float chancePerTurn;
		helper.Get(out chancePerTurn, "@chancePerTurn");
		result.chancePerTurn = chancePerTurn;
		int minAmount;
		helper.Get(out minAmount, "@minAmount");
		result.minAmount = minAmount;
		int maxAmount;
		helper.Get(out maxAmount, "@maxAmount");
		result.maxAmount = maxAmount;
		int minAge;
		helper.Get(out minAge, "@minAge");
		result.minAge = minAge;
		int maxAge;
		helper.Get(out maxAge, "@maxAge");
		result.maxAge = maxAge;
		int minRetirementAge;
		helper.Get(out minRetirementAge, "@minRetirementAge");
		result.minRetirementAge = minRetirementAge;
		int maxRetirementAge;
		helper.Get(out maxRetirementAge, "@maxRetirementAge");
		result.maxRetirementAge = maxRetirementAge;
		float baseSalary;
		helper.Get(out baseSalary, "@baseSalary");
		result.baseSalary = baseSalary;
		float minFluctuation;
		helper.Get(out minFluctuation, "@minFluctuation");
		result.minFluctuation = minFluctuation;
		float maxFluctuation;
		helper.Get(out maxFluctuation, "@maxFluctuation");
		result.maxFluctuation = maxFluctuation;
		return result;
	}

	/// <summary>
	/// A single int, maxStatusPointChange, is the only field stored for AI diplomatic fluctuation.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.AIDiplomaticFluctuation ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.maxStatusPointChange, "@maxStatusPointChange");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.AIDiplomaticFluctuation UnserializeImpl_Valrovel_Data_Rules_AIDiplomaticFluctuation(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.AIDiplomaticFluctuation result = new Valrovel.Data.Rules.AIDiplomaticFluctuation();
		int maxStatusPointChange;
		helper.Get(out maxStatusPointChange, "@maxStatusPointChange");
		result.maxStatusPointChange = maxStatusPointChange;
		return result;
	}

	/// <summary>
	/// Links a Diplomacy.Status value, stored as an int, to an array of AppliedEffect objects.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.DiplomaticEffects ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutEnum((int)ob.diplomaticStatus, "@diplomaticStatus");
		helper.PutObjectArray(ob.effects, "@effects");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.DiplomaticEffects UnserializeImpl_Valrovel_Data_Rules_DiplomaticEffects(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.DiplomaticEffects result = new Valrovel.Data.Rules.DiplomaticEffects();
		Valrovel.Data.Diplomacy.Status diplomaticStatus;
		helper.Get(out diplomaticStatus, "@diplomaticStatus");
		result.diplomaticStatus = diplomaticStatus;
		result.effects = helper.GetObjectArray<Valrovel.Data.Rules.DiplomaticEffects.AppliedEffect>("@effects");
		return result;
	}

	/// <summary>
	/// Pairs an effect type with a localisation tag string. The effect type is stored as the
	/// integer value of DiplomaticEffects.EffectType.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Rules.DiplomaticEffectLocaliation ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutEnum((int)ob.effectType, "@effectType");
		helper.Put(ob.localisationTag, "@localisationTag");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.Rules.DiplomaticEffectLocaliation UnserializeImpl_Valrovel_Data_Rules_DiplomaticEffectLocaliation(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Rules.DiplomaticEffectLocaliation result = new Valrovel.Data.Rules.DiplomaticEffectLocaliation();
		// The enum type here is nested in DiplomaticEffects, not in this class, so renumbering
		// DiplomaticEffects.EffectType also changes how this stored value is read.
		Valrovel.Data.Rules.DiplomaticEffects.EffectType effectType;
		helper.Get(out effectType, "@effectType");
		result.effectType = effectType;
		string localisationTag;
		helper.Get(out localisationTag, "@localisationTag");
		result.localisationTag = localisationTag;
		return result;
	}

	/// <summary>
	/// MarsReadiness is stored as three nested objects (experience, expertise and preparation),
	/// each under its own key.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.MarsReadiness ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutObject(ob.experience, "@experience");
		helper.PutObject(ob.expertise, "@expertise");
		helper.PutObject(ob.preparation, "@preparation");
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Each of the three parts is restored through its own callback. A part whose callback has not
	/// run stays at the MarsReadiness constructor's value.
	/// </summary>
	private static Valrovel.Data.MarsReadiness UnserializeImpl_Valrovel_Data_MarsReadiness(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.MarsReadiness result = new Valrovel.Data.MarsReadiness();
		helper.GetObject<Valrovel.Data.MarsReadiness.Experience>(delegate (Valrovel.Data.MarsReadiness.Experience o) { result.experience = o; }, "@experience");
		helper.GetObject<Valrovel.Data.MarsReadiness.Expertise>(delegate (Valrovel.Data.MarsReadiness.Expertise o) { result.expertise = o; }, "@expertise");
		helper.GetObject<Valrovel.Data.MarsReadiness.Preparation>(delegate (Valrovel.Data.MarsReadiness.Preparation o) { result.preparation = o; }, "@preparation");
		return result;
	}

	/// <summary>
	/// The thresholds wrapper stores only its items list, as one nested object.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.MarsReadiness.MarsReadinessThresholds ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutObject(ob.items, "@items");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.MarsReadiness.MarsReadinessThresholds UnserializeImpl_Valrovel_Data_MarsReadiness_MarsReadinessThresholds(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.MarsReadiness.MarsReadinessThresholds result = new Valrovel.Data.MarsReadiness.MarsReadinessThresholds();
		// items is set only inside the callback, where the helper supplies a List of
		// MarsReadinessThreshold.
		helper.GetObject<System.Collections.Generic.List<Valrovel.Data.MarsReadiness.MarsReadinessThreshold>>(delegate (System.Collections.Generic.List<Valrovel.Data.MarsReadiness.MarsReadinessThreshold> o) { result.items = o; }, "@items");
		return result;
	}

	private static byte[] SerializeImpl(Valrovel.Data.DifficultyInt ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutPrimitiveList(ob.values, "@values");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.DifficultyInt UnserializeImpl_Valrovel_Data_DifficultyInt(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.DifficultyInt result = new Valrovel.Data.DifficultyInt();
		System.Collections.Generic.List<int> values;
		// GetPrimitiveList pairs with the writer's PutPrimitiveList and yields a List of int here.
		helper.GetPrimitiveList(out values, "@values");
		result.values = values;
		return result;
	}

	private static byte[] SerializeImpl(Valrovel.Data.DifficultyUint ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutPrimitiveList(ob.values, "@values");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.DifficultyUint UnserializeImpl_Valrovel_Data_DifficultyUint(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.DifficultyUint result = new Valrovel.Data.DifficultyUint();
		System.Collections.Generic.List<uint> values;
		// Same key and layout as DifficultyInt, but here the list is read as uint.
		helper.GetPrimitiveList(out values, "@values");
		result.values = values;
		return result;
	}

	private static byte[] SerializeImpl(Valrovel.Data.DifficultyFloat ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.PutPrimitiveList(ob.values, "@values");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.DifficultyFloat UnserializeImpl_Valrovel_Data_DifficultyFloat(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.DifficultyFloat result = new Valrovel.Data.DifficultyFloat();
		System.Collections.Generic.List<float> values;
		// Same key and layout again, but here the list is read as float.
		helper.GetPrimitiveList(out values, "@values");
		result.values = values;
		return result;
	}

	/// <summary>
	/// Stores a vehicle upgrade effect: its upgrade id, its type and polarity as enum numbers, a
	/// float value, and the other agency as an enum number.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.VehicleUpgrade.Effect ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
		helper.Put(ob.upgradeId, "@upgradeId");
		helper.PutEnum((int)ob.type, "@type");
		helper.PutEnum((int)ob.polarity, "@polarity");
		helper.Put(ob.value, "@value");
		helper.PutEnum((int)ob.otherAgency, "@otherAgency");
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.VehicleUpgrade.Effect UnserializeImpl_Valrovel_Data_VehicleUpgrade_Effect(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.VehicleUpgrade.Effect result = new Valrovel.Data.VehicleUpgrade.Effect();
		string upgradeId;
		helper.Get(out upgradeId, "@upgradeId");
		result.upgradeId = upgradeId;
		Valrovel.Data.VehicleUpgrade.Effect.EType type;
		helper.Get(out type, "@type");
		result.type = type;
		Valrovel.Data.VehicleUpgrade.Effect.EPolarity polarity;
		helper.Get(out polarity, "@polarity");
		result.polarity = polarity;
		// A local named value is legal here because value is only a contextual keyword inside
		// property and event accessors.
		float value;
		helper.Get(out value, "@value");
		result.value = value;
		Valrovel.Agency.Type otherAgency;
		helper.Get(out otherAgency, "@otherAgency");
		result.otherAgency = otherAgency;
		return result;
	}
}
