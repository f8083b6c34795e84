/*
 * Converts game definition objects to and from byte arrays through BinarySerializerHelper. Each
 * SerializeImpl overload gets a helper writer for an object reference number, puts each field
 * under a key made of "@" plus the field name, and returns the collected bytes. Each
 * UnserializeImpl_ method gets a reader over a byte array, creates a fresh object and fills it
 * field by field under the same keys. Scalars go through Get/Put, arrays and lists through the
 * Fast, Primitive and Object array calls, and nested types through GetObject/PutObject. For a
 * given type, the write and read sides use the same keys in the same order, so an edit on one side
 * belongs on the other.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
			

public partial class BinarySerializer : MonoBehaviour  {
		
    /// <summary>
    /// Rebuilds a Rules object from bytes. C# can't overload on return type alone, so each reader
    /// carries its target type in its name, while the writers share the SerializeImpl name. Scalars
    /// are read into a local and then copied. Nested and list types arrive through GetObject
    /// callbacks. Arrays of objects come back directly from GetObjectArray.
    /// </summary>
    private static Valrovel.Data.Rules UnserializeImpl_Valrovel_Data_Rules (byte[] data)
    {
		// The reader is created once over the whole byte array, and every following call for this
		// object pulls from this one instance.
		var serializer = BinarySerializerHelper.Get (data);
		// Starts from the parameterless constructor; a field is only overwritten by its read
		// below, so a field whose GetObject callback never runs keeps whatever the constructor
		// gave it.
		var result = new Valrovel.Data.Rules();

		// The value is handed to a lambda instead of being returned, so the field is assigned only
		// when the helper invokes that callback.
		serializer.GetObject<Valrovel.Data.Date>(o => result.startingDate = o, "@startingDate");

		{
			// Each braced block declares its own v, so the same name can be reused with a
			// different type per field (int here, List<Rect> or string[] further down) without
			// clashing.
			int v;
			serializer.Get(out v, "@fallOfSovietUnionTurn");

			result.fallOfSovietUnionTurn = v;
		}

		serializer.GetObject<Valrovel.Data.Rules.Research>(o => result.research = o, "@research");

		serializer.GetObject<Valrovel.Data.Rules.Building>(o => result.building = o, "@building");

		serializer.GetObject<Valrovel.Data.Rules.Blocker>(o => result.blocker = o, "@blocker");

		{
			System.Collections.Generic.List<UnityEngine.Rect> v;
			// Rects are read as a primitive list, not as nested objects, so no per-element
			// GetObject call is involved.
			serializer.GetPrimitiveList(out v, "@landPlots");

			result.landPlots = v;
		}

		serializer.GetObject<Valrovel.Data.Rules.FuelCostMultipliers>(o => result.fuelCostMultipliers = o, "@fuelCostMultipliers");

		{
			int v;
			serializer.Get(out v, "@maximumMissionSlots");

			result.maximumMissionSlots = v;
		}

		{
			int v;
			serializer.Get(out v, "@fundingReviewInterval");

			result.fundingReviewInterval = v;
		}

		{
			int v;
			serializer.Get(out v, "@maxAgencyTraitPoints");

			result.maxAgencyTraitPoints = v;
		}

		{
			int v;
			serializer.Get(out v, "@maxAgencyTraitSlots");

			result.maxAgencyTraitSlots = v;
		}

		// A whole List of AgencyTraitsMapper is read as one object through GetObject, unlike
		// landPlots, which uses GetPrimitiveList.
		serializer.GetObject<System.Collections.Generic.List<Valrovel.Data.Rules.AgencyTraitsMapper>>(o => result.defaultAgencyTraits = o, "@defaultAgencyTraits");

		serializer.GetObject<Valrovel.Data.Rules.MissionGameplayRules>(o => result.missionGameplayRules = o, "@missionGameplayRules");

		serializer.GetObject<Valrovel.Data.Rules.LaunchWindowDefault>(o => result.defaultLaunchWindow = o, "@defaultLaunchWindow");

		// GetObjectArray returns the array, so this assignment happens right here, unlike the
		// callback-based GetObject fields around it.
		result.primaryBodyLaunchWindows = serializer.GetObjectArray<Valrovel.Data.Rules.LaunchWindowDefault>("@primaryBodyLaunchWindows");

		serializer.GetObject<Valrovel.Data.Rules.Launch>(o => result.launch = o, "@launch");

		{
			float v;
			serializer.Get(out v, "@eventGenerationProbability");

			result.eventGenerationProbability = v;
		}

		{
			string v;
			serializer.Get(out v, "@contractorUnlockResearch");

			result.contractorUnlockResearch = v;
		}

		{
			int v;
			serializer.Get(out v, "@partSophisticationChange");

			result.partSophisticationChange = v;
		}

		{
			int v;
			serializer.Get(out v, "@maxRequestMissionsPerPlanet");

			result.maxRequestMissionsPerPlanet = v;
		}

		{
			int[] v;
			// Int arrays go through GetFastArray, while string[] fields such as
			// marsRequiredResearch use plain Get; each array kind has its own call pair on the
			// write and read side.
			serializer.GetFastArray(out v, "@eraRequestLimit");

			result.eraRequestLimit = v;
		}

        // From here through the fluctuation fields, the locals are declared without braces, so
        // they live in method scope and each needs a distinct name. A local named v declared at
        // this level would conflict with the v in the braced blocks and fail to compile.
        float generationChance;
		serializer.Get(out generationChance, "@requestGenerationChance");

		result.requestGenerationChance = generationChance;

        int minExpiryTurns;
		serializer.Get(out minExpiryTurns, "@requestMinExpiryTurns");

		result.requestMinExpiryTurns = minExpiryTurns;

        int maxExpiryTurns;
		serializer.Get(out maxExpiryTurns, "@requestMaxExpiryTurns");

		result.requestMaxExpiryTurns = maxExpiryTurns;

        float jointChance;
		serializer.Get(out jointChance, "@jointMissionChance");

		result.jointMissionChance = jointChance;

        float officeIncrease;
		serializer.Get(out officeIncrease, "@diplomacyOfficeIncrease");

		result.diplomacyOfficeIncrease = officeIncrease;

        float upgradeRewardChance;
		serializer.Get(out upgradeRewardChance, "@vehicleUpgradeRewardChance");

		result.vehicleUpgradeRewardChance = upgradeRewardChance;

        string unlockBuildingId;
		serializer.Get(out unlockBuildingId, "@jointMissionPromptUnlockBuildingId");

		result.jointMissionPromptUnlockBuildingId = unlockBuildingId;

        int turnsBlocked;
		serializer.Get(out turnsBlocked, "@jointMissionPromptTurnsBlocked");

		result.jointMissionPromptTurnsBlocked = turnsBlocked;

        int requestTurnsMin;
		serializer.Get(out requestTurnsMin, "@turnsUntilNextMissionRequestMin");

		result.turnsUntilNextMissionRequestMin = requestTurnsMin;

        int requestTurnsMax;
		serializer.Get(out requestTurnsMax, "@turnsUntilNextMissionRequestMax");

		result.turnsUntilNextMissionRequestMax = requestTurnsMax;

        // The min and max fluctuation bounds are read as separate values, and whatever ordering
        // they have in the data is kept as is.
        float rewardFluctuationMin;
		serializer.Get(out rewardFluctuationMin, "@requestMissionRewardFluctuationMin");

		result.requestMissionRewardFluctuationMin = rewardFluctuationMin;

        float rewardFluctuationMax;
		serializer.Get(out rewardFluctuationMax, "@requestMissionRewardFluctuationMax");

		result.requestMissionRewardFluctuationMax = rewardFluctuationMax;

        float requirementsFluctuationMin;
		serializer.Get(out requirementsFluctuationMin, "@requestMissionRequirementsFluctuationMin");

		result.requestMissionRequirementsFluctuationMin = requirementsFluctuationMin;

        float requirementsFluctuationMax;
		serializer.Get(out requirementsFluctuationMax, "@requestMissionRequirementsFluctuationMax");

		result.requestMissionRequirementsFluctuationMax = requirementsFluctuationMax;

		// Like the other Rules.* types, RequestMissionTypeRules is a nested type of Rules and is
		// read whole under a single key.
		serializer.GetObject<Valrovel.Data.Rules.RequestMissionTypeRules>(o => result.requestMissionTypeRules = o, "@requestMissionTypeRules");

		{
			int v;
			serializer.Get(out v, "@startingAstronautRecruits");

			result.startingAstronautRecruits = v;
		}

		{
			int v;
			serializer.Get(out v, "@astronautRecruitPoolLimit");

			result.astronautRecruitPoolLimit = v;
		}

		{
			int v;
			serializer.Get(out v, "@astronautRecruitTierIncrease");

			result.astronautRecruitTierIncrease = v;
		}

		serializer.GetObject<Valrovel.Data.Rules.RecruitGeneration>(o => result.astronautRecruitGeneration = o, "@astronautRecruitGeneration");

		{
			int v;
			serializer.Get(out v, "@crewRecuperationLength");

			result.crewRecuperationLength = v;
		}

		{
			int v;
			serializer.Get(out v, "@crewSpaceStationLength");

			result.crewSpaceStationLength = v;
		}

		{
			int v;
			serializer.Get(out v, "@crewMarsStayLength");

			result.crewMarsStayLength = v;
		}

		{
			int v;
			serializer.Get(out v, "@crewMarsReturnLength");

			result.crewMarsReturnLength = v;
		}

		// Scenario elements are rebuilt as a complete array in one call, rather than assigned
		// through a callback.
		result.scenarios = serializer.GetObjectArray<Valrovel.Data.Scenario>("@scenarios");

		{
			int[] v;
			serializer.GetFastArray(out v, "@diplomacyBoundaries");

			result.diplomacyBoundaries = v;
		}

		// A single AIDiplomaticFluctuation object, followed by two object arrays,
		// DiplomaticEffects and DiplomaticEffectLocaliation, each under its own key.
		serializer.GetObject<Valrovel.Data.Rules.AIDiplomaticFluctuation>(o => result.aiDiplomaticFluctuation = o, "@aiDiplomaticFluctuation");

		result.diplomaticEffects = serializer.GetObjectArray<Valrovel.Data.Rules.DiplomaticEffects>("@diplomaticEffects");

		result.diplomacyEffectLocalisations = serializer.GetObjectArray<Valrovel.Data.Rules.DiplomaticEffectLocaliation>("@diplomacyEffectLocalisations");

		{
			float v;
			serializer.Get(out v, "@diplomacyFundingFluctuation");

			result.diplomacyFundingFluctuation = v;
		}

		// marsReadinessTarget and marsReadinessThresholds use two different types, MarsReadiness
		// and its nested MarsReadinessThresholds, so each GetObject call names its own type
		// argument.
		serializer.GetObject<Valrovel.Data.MarsReadiness>(o => result.marsReadinessTarget = o, "@marsReadinessTarget");

		serializer.GetObject<Valrovel.Data.MarsReadiness.MarsReadinessThresholds>(o => result.marsReadinessThresholds = o, "@marsReadinessThresholds");

		{
			int v;
			serializer.Get(out v, "@marsUnlockEra");

			result.marsUnlockEra = v;
		}

		{
			// String arrays use the same generic Get as single strings, unlike int arrays, which
			// use GetFastArray.
			string[] v;
			serializer.Get(out v, "@marsRequiredResearch");

			result.marsRequiredResearch = v;
		}

		{
			int v;
			serializer.Get(out v, "@marsRequiredDiplomacyPoints");

			result.marsRequiredDiplomacyPoints = v;
		}

		{
			int v;
			serializer.Get(out v, "@marsMinRecommended");

			result.marsMinRecommended = v;
		}

		{
			int v;
			serializer.Get(out v, "@marsLowThreshold");

			result.marsLowThreshold = v;
		}

		{
			int v;
			serializer.Get(out v, "@marsAverageThreshold");

			result.marsAverageThreshold = v;
		}

		{
			int v;
			serializer.Get(out v, "@marsHighThreshold");

			result.marsHighThreshold = v;
		}

		serializer.GetObject<System.Collections.Generic.List<Valrovel.Data.MissionResource>>(o => result.unusedActionBonus = o, "@unusedActionBonus");

		{
			float v;
			serializer.Get(out v, "@vehicleFittingTime");

			result.vehicleFittingTime = v;
		}

		{
			float v;
			serializer.Get(out v, "@shuttleFittingTime");

			result.shuttleFittingTime = v;
		}

		{
			float v;
			serializer.Get(out v, "@vehicleFittingCost");

			result.vehicleFittingCost = v;
		}

		{
			float v;
			serializer.Get(out v, "@shuttleFittingCost");

			result.shuttleFittingCost = v;
		}

		{
			float v;
			serializer.Get(out v, "@milestoneFirstBonus");

			result.milestoneFirstBonus = v;
		}

		{
			float v;
			serializer.Get(out v, "@milestoneSecondBonus");

			result.milestoneSecondBonus = v;
		}

		{
			float v;
			serializer.Get(out v, "@milestoneThirdBonus");

			result.milestoneThirdBonus = v;
		}

		{
			float v;
			serializer.Get(out v, "@aiScienceIncomeMultiplier");

			result.aiScienceIncomeMultiplier = v;
		}

		{
			float v;
			serializer.Get(out v, "@aiFundsIncomeMultiplier");

			result.aiFundsIncomeMultiplier = v;
		}

		{
			float v;
			serializer.Get(out v, "@aiLaunchSuccessChanceIncrease");

			result.aiLaunchSuccessChanceIncrease = v;
		}

		{
			float v;
			serializer.Get(out v, "@aiLaunchSuccessChanceIncrement");

			result.aiLaunchSuccessChanceIncrement = v;
		}

		{
			float v;
			serializer.Get(out v, "@aiMissionSuccessChanceIncrease");

			result.aiMissionSuccessChanceIncrease = v;
		}

		{
			float v;
			serializer.Get(out v, "@aiMissionSuccessChanceIncrement");

			result.aiMissionSuccessChanceIncrement = v;
		}

		{
			float v;
			serializer.Get(out v, "@aiMissionSuccessBonusChance");

			result.aiMissionSuccessBonusChance = v;
		}

		{
			float v;
			serializer.Get(out v, "@aiPayloadReliabiltyPhaseIncrement");

			result.aiPayloadReliabiltyPhaseIncrement = v;
		}

		{
			int v;
			serializer.Get(out v, "@aiMaxPlannedNonPriorityResearch");

			result.aiMaxPlannedNonPriorityResearch = v;
		}

		{
			int v;
			serializer.Get(out v, "@aiMaxPlannedNonPriorityMilestoneMissions");

			result.aiMaxPlannedNonPriorityMilestoneMissions = v;
		}

		{
			int v;
			serializer.Get(out v, "@aiMaxPlannedNonPriorityRequestMissions");

			result.aiMaxPlannedNonPriorityRequestMissions = v;
		}

		{
			int v;
			serializer.Get(out v, "@aiMaxPlannedNonPriorityBuildings");

			result.aiMaxPlannedNonPriorityBuildings = v;
		}

		{
			int[] v;
			serializer.GetFastArray(out v, "@eraMaxMissionSlots");

			result.eraMaxMissionSlots = v;
		}

		// Each difficulty-scaled setting is its own DifficultyInt, DifficultyUint or
		// DifficultyFloat object. Many share a type, so only the key tells them apart, and
		// swapping two keys would silently swap their values.
		serializer.GetObject<Valrovel.Data.DifficultyInt>(o => result.aiVehicleReliablityModifier = o, "@aiVehicleReliablityModifier");

		serializer.GetObject<Valrovel.Data.DifficultyInt>(o => result.aiPayloadReliabilityModifier = o, "@aiPayloadReliabilityModifier");

		serializer.GetObject<Valrovel.Data.DifficultyInt>(o => result.aiLaunchRangeModifier = o, "@aiLaunchRangeModifier");

		serializer.GetObject<Valrovel.Data.DifficultyInt>(o => result.aiFinalMarsMissionSuccessModifier = o, "@aiFinalMarsMissionSuccessModifier");

		// The funding-tier and era difference settings use the unsigned DifficultyUint; the type
		// argument given to GetObject has to match the kind stored under each key.
		serializer.GetObject<Valrovel.Data.DifficultyUint>(o => result.aiFundingTierDifferenceNegative = o, "@aiFundingTierDifferenceNegative");

		serializer.GetObject<Valrovel.Data.DifficultyUint>(o => result.aiFundingTierDifferencePositive = o, "@aiFundingTierDifferencePositive");

		serializer.GetObject<Valrovel.Data.DifficultyUint>(o => result.aiEraDifferenceNegative = o, "@aiEraDifferenceNegative");

		serializer.GetObject<Valrovel.Data.DifficultyUint>(o => result.aiEraDifferencePositive = o, "@aiEraDifferencePositive");

		serializer.GetObject<Valrovel.Data.DifficultyInt>(o => result.aiEra1MinLaunchRangeIncrease = o, "@aiEra1MinLaunchRangeIncrease");

		serializer.GetObject<Valrovel.Data.DifficultyInt>(o => result.aiPerEraMaxLaunchRangeDecrease = o, "@aiPerEraMaxLaunchRangeDecrease");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.playerFundingTierIncomeMultiplier = o, "@playerFundingTierIncomeMultiplier");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.aiFundingTierIncomeMultiplier = o, "@aiFundingTierIncomeMultiplier");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.playerResearchCostMultiplier = o, "@playerResearchCostMultiplier");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.aiResearchCostMultiplier = o, "@aiResearchCostMultiplier");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.playerMissionRewardMultiplier = o, "@playerMissionRewardMultiplier");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.aiMissionRewardMultiplier = o, "@aiMissionRewardMultiplier");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.playerMissionPenaltyMultiplier = o, "@playerMissionPenaltyMultiplier");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.aiMissionPenaltyMultiplier = o, "@aiMissionPenaltyMultiplier");

		serializer.GetObject<Valrovel.Data.DifficultyInt>(o => result.playerVehicleReliablityModifier = o, "@playerVehicleReliablityModifier");

		serializer.GetObject<Valrovel.Data.DifficultyInt>(o => result.playerPayloadReliabilityModifier = o, "@playerPayloadReliabilityModifier");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.playerTaskRequirementsMultiplier = o, "@playerTaskRequirementsMultiplier");

		serializer.GetObject<Valrovel.Data.DifficultyInt>(o => result.playerLaunchRollBonus = o, "@playerLaunchRollBonus");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.playerFinalTurnRollBonus = o, "@playerFinalTurnRollBonus");

		serializer.GetObject<Valrovel.Data.DifficultyFloat>(o => result.playerPreviousErrorRollBonus = o, "@playerPreviousErrorRollBonus");

		{
			// The autoresolve values close the Rules read; a field added to Rules gets no value
			// from the data until a matching read is added in this method.
			float v;
			serializer.Get(out v, "@autoresolveChallengingModifier");

			result.autoresolveChallengingModifier = v;
		}

		{
			float v;
			serializer.Get(out v, "@autoresolvePerMissionIncrease");

			result.autoresolvePerMissionIncrease = v;
		}

		{
			int v;
			serializer.Get(out v, "@autoresolvePerMissionMax");

			result.autoresolvePerMissionMax = v;
		}

		{
			float v;
			serializer.Get(out v, "@autoresolveNegativeLaunchModifier");

			result.autoresolveNegativeLaunchModifier = v;
		}

		{
			float v;
			serializer.Get(out v, "@autoresolvePositiveLaunchModifier");

			result.autoresolvePositiveLaunchModifier = v;
		}
		return result;
    }

    /// <summary>
    /// Writes a VehiclePart. objectReference is passed straight to the helper and used nowhere else
    /// here. The overload is chosen by the argument's static type, so a VehiclePart held in a
    /// variable typed as object would not select this method.
    /// </summary>
    private static byte[] SerializeImpl (Valrovel.Data.VehiclePart ob, int objectReference)
    {
		// Unlike the readers, the writer helper is created from an integer reference, not from
		// bytes; the bytes only come out when GetSerializedData is called at the end.
		var serializer = BinarySerializerHelper.Get (objectReference);

		serializer.Put(ob.id, "@id");

		serializer.Put(ob.researchDependencies, "@researchDependencies");

		// The reader shows this field is a HashSet of Agency.Type, written here as a primitive
		// list; a set holds no duplicates, and its iteration order isn't guaranteed, so element
		// order in the output may vary.
		serializer.PutPrimitiveList(ob.agencyTypeDependencies, "@agencyTypeDependencies");

		serializer.Put(ob.validSupplementaries, "@validSupplementaries");

		serializer.Put(ob.launchpad, "@launchpad");

		serializer.Put(ob.missionGameplayShuttleOverride, "@missionGameplayShuttleOverride");

		// Enums are written as their integer value, and the reader reads straight back into the
		// enum type, so stored data depends on the numbers. If a Size member with value 2 were
		// renumbered, data saved with 2 would load as whichever member then had 2.
		serializer.PutEnum((int)ob.type, "@type");

		serializer.PutEnum((int)ob.size, "@size");

		serializer.PutEnum((int)ob.fuel, "@fuel");

		// maxDistance is a Valrovel.Data.Distance enum, cast to int the same way as type, size and
		// fuel.
		serializer.PutEnum((int)ob.maxDistance, "@maxDistance");

		serializer.Put(ob.mass, "@mass");

		serializer.Put(ob.capacity, "@capacity");

		serializer.Put(ob.reliability, "@reliability");

		serializer.Put(ob.buildCost, "@buildCost");

		serializer.Put(ob.buildTime, "@buildTime");

		serializer.Put(ob.ratingIncrease, "@ratingIncrease");

		serializer.Put(ob.supplementaryCount, "@supplementaryCount");

		serializer.Put(ob.upgradePoints, "@upgradePoints");

		serializer.Put(ob.sophistication, "@sophistication");

		// Returns the bytes built by the Puts above; the matching reader below expects the same
		// nineteen keys in this order.
		return serializer.GetSerializedData ();
    }

    /// <summary>
    /// Mirror of the writer above: the same nineteen keys in the same order, each read into a typed
    /// local and copied onto the new VehiclePart.
    /// </summary>
    private static Valrovel.Data.VehiclePart UnserializeImpl_Valrovel_Data_VehiclePart (byte[] data)
    {
		var serializer = BinarySerializerHelper.Get (data);
		var result = new Valrovel.Data.VehiclePart();

		{
			string v;
			serializer.Get(out v, "@id");

			result.id = v;
		}

		{
			string[] v;
			serializer.Get(out v, "@researchDependencies");

			result.researchDependencies = v;
		}

		{
			// Reads into a HashSet, so a repeated agency type in the data would end up as a single
			// entry.
			System.Collections.Generic.HashSet<Valrovel.Agency.Type> v;
			serializer.GetPrimitiveList(out v, "@agencyTypeDependencies");

			result.agencyTypeDependencies = v;
		}

		{
			string[] v;
			serializer.Get(out v, "@validSupplementaries");

			result.validSupplementaries = v;
		}

		{
			string v;
			serializer.Get(out v, "@launchpad");

			result.launchpad = v;
		}

		{
			string v;
			serializer.Get(out v, "@missionGameplayShuttleOverride");

			result.missionGameplayShuttleOverride = v;
		}

		{
			// The enum is read back through the generic Get; the integer written by PutEnum maps
			// onto whichever member of this enum has that value.
			Valrovel.Data.VehiclePart.Type v;
			serializer.Get(out v, "@type");

			result.type = v;
		}

		{
			Valrovel.Data.VehiclePart.Size v;
			serializer.Get(out v, "@size");

			result.size = v;
		}

		{
			Valrovel.Data.VehiclePart.Fuel v;
			serializer.Get(out v, "@fuel");

			result.fuel = v;
		}

		{
			// Distance is read directly as an enum as well, pairing with the int cast in the
			// writer.
			Valrovel.Data.Distance v;
			serializer.Get(out v, "@maxDistance");

			result.maxDistance = v;
		}

		{
			int v;
			serializer.Get(out v, "@mass");

			result.mass = v;
		}

		{
			int v;
			serializer.Get(out v, "@capacity");

			result.capacity = v;
		}

		{
			int v;
			serializer.Get(out v, "@reliability");

			result.reliability = v;
		}

		{
			int v;
			serializer.Get(out v, "@buildCost");

			result.buildCost = v;
		}

		{
			int v;
			serializer.Get(out v, "@buildTime");

			result.buildTime = v;
		}

		{
			int v;
			serializer.Get(out v, "@ratingIncrease");

			result.ratingIncrease = v;
		}

		{
			int v;
			serializer.Get(out v, "@supplementaryCount");

			result.supplementaryCount = v;
		}

		{
			int v;
			serializer.Get(out v, "@upgradePoints");

			result.upgradePoints = v;
		}

		{
			int v;
			serializer.Get(out v, "@sophistication");

			result.sophistication = v;
		}
		return result;
    }

    /// <summary>
    /// Writes a VehicleUpgrade: four scalar fields and a string array via Put, and effect as a
    /// nested object via PutObject.
    /// </summary>
    private static byte[] SerializeImpl (Valrovel.Data.VehicleUpgrade ob, int objectReference)
    {
		var serializer = BinarySerializerHelper.Get (objectReference);

		serializer.Put(ob.id, "@id");

		serializer.Put(ob.era, "@era");

		serializer.Put(ob.points, "@points");

		serializer.Put(ob.cost, "@cost");

		// effect is written as its own nested object, and the reader gets it back through
		// GetObject with a callback.
		serializer.PutObject(ob.effect, "@effect");

		serializer.Put(ob.researchDependencies, "@researchDependencies");

		return serializer.GetSerializedData ();
    }

    /// <summary>
    /// Reads the six keys written by the VehicleUpgrade writer, in the same order; effect is the
    /// only field set through a callback.
    /// </summary>
    private static Valrovel.Data.VehicleUpgrade UnserializeImpl_Valrovel_Data_VehicleUpgrade (byte[] data)
    {
		var serializer = BinarySerializerHelper.Get (data);
		var result = new Valrovel.Data.VehicleUpgrade();

		{
			string v;
			serializer.Get(out v, "@id");

			result.id = v;
		}

		{
			int v;
			serializer.Get(out v, "@era");

			result.era = v;
		}

		{
			int v;
			serializer.Get(out v, "@points");

			result.points = v;
		}

		{
			int v;
			serializer.Get(out v, "@cost");

			result.cost = v;
		}

		serializer.GetObject<Valrovel.Data.VehicleUpgrade.Effect>(o => result.effect = o, "@effect");

		{
			string[] v;
			serializer.Get(out v, "@researchDependencies");

			result.researchDependencies = v;
		}
		return result;
    }

    /// <summary>
    /// Writes a Payload, mixing scalar Puts, a fast array, object arrays and nested objects.
    /// reliability, maxCrew and powerCapacity each have a plain value put directly and a
    /// Mars-mission counterpart written through PutObject.
    /// </summary>
    private static byte[] SerializeImpl (Valrovel.Data.Payload ob, int objectReference)
    {
		var serializer = BinarySerializerHelper.Get (objectReference);

		serializer.Put(ob.id, "@id");

		serializer.Put(ob.guid, "@guid");

		serializer.Put(ob.modelName, "@modelName");

		serializer.Put(ob.modelNamePreviewOverride, "@modelNamePreviewOverride");

		serializer.Put(ob.researchIdOverride, "@researchIdOverride");

		// Here agencyTypeDependencies goes through PutFastArray, whereas VehiclePart writes its
		// field of the same name with PutPrimitiveList; each type's reader has to use the call
		// matching its own writer.
		serializer.PutFastArray(ob.agencyTypeDependencies, "@agencyTypeDependencies");

		serializer.Put(ob.researchDependencies, "@researchDependencies");

		serializer.Put(ob.moduleIds, "@moduleIds");

		// cinematicOverrides, and variants further down, are arrays whose elements are each
		// written as nested objects via PutObjectArray.
		serializer.PutObjectArray(ob.cinematicOverrides, "@cinematicOverrides");

		serializer.Put(ob.fairing, "@fairing");

		serializer.Put(ob.isMarsMissionPayload, "@isMarsMissionPayload");

		serializer.Put(ob.buildTime, "@buildTime");

		serializer.Put(ob.modifiedBuildTime, "@modifiedBuildTime");

		serializer.Put(ob.cost, "@cost");

		serializer.Put(ob.weight, "@weight");

		serializer.Put(ob.reliability, "@reliability");

		// The Mars-mission variants are separate objects written after their plain counterparts,
		// so each value has its own key and can differ from the base number.
		serializer.PutObject(ob.marsMissionReliability, "@marsMissionReliability");

		serializer.Put(ob.maxCrew, "@maxCrew");

		serializer.PutObject(ob.marsMissionMaxCrew, "@marsMissionMaxCrew");

		serializer.Put(ob.powerCapacity, "@powerCapacity");

		serializer.PutObject(ob.marsMissionPowerCapacity, "@marsMissionPowerCapacity");

		serializer.PutObjectArray(ob.variants, "@variants");

		serializer.PutObject(ob.constructionTrait, "@constructionTrait");

		// variantIndex is a plain value written right after the variants array it refers to.
		serializer.Put(ob.variantIndex, "@variantIndex");

		// modifiedBuildTime and remainingConstructionTime are stored alongside the base buildTime,
		// so the base value and the adjusted values are all kept in the output.
		serializer.Put(ob.remainingConstructionTime, "@remainingConstructionTime");

		return serializer.GetSerializedData ();
    }
}
