/*
 * Converts save summaries, the game's data tables, the running universe, game statistics and the
 * rule set into byte arrays made of tagged fields, and reads the first four back. Each
 * SerializeImpl overload gets a writer from BinarySerializerHelper.Get(objectReference), puts each
 * field under an "@"-prefixed tag and returns GetSerializedData(). For SaveInfo, Data, Universe
 * and GameStats, a matching UnserializeImpl_ method gets a reader from
 * BinarySerializerHelper.Get(data), creates an empty instance and fills each field from the same
 * tag. Scalars use Put/Get, enums go out through PutEnum as int, primitive lists and fast arrays
 * have their own calls, and nested objects and object arrays use PutObject/GetObject and
 * PutObjectArray/GetObjectArray, so a field's write call and read call have to be of the same
 * kind.
 */
using Valrovel;
using Valrovel.Model;
using static Valrovel.Mission.LaunchResult;

public partial class BinarySerializer
{
    /// <summary>
    /// Writes a save summary as tagged fields; the reader mirrors this field list, so a field
    /// added, renamed or removed here needs the same change in
    /// UnserializeImpl_Valrovel_View_SaveInfo, with the same tag string.
    /// </summary>
    static byte[] SerializeImpl(Valrovel.View.SaveInfo ob, int objectReference)
    {
        // The objectReference argument goes straight to BinarySerializerHelper.Get; this method
        // makes no other use of it.
        var writer = BinarySerializerHelper.Get(objectReference);
        writer.Put(ob.name, "@name");
        writer.Put(ob.time, "@time");
        // The enum is written as its underlying int. Changing the numeric values of its members
        // therefore changes which member previously written bytes map to.
        writer.PutEnum((int)ob.type, "@type");
        writer.Put(ob.turn, "@turn");
        writer.Put(ob.era, "@era");
        writer.Put(ob.count, "@count");
        writer.Put(ob.scenario, "@scenario");
        writer.Put(ob.midMission, "@midMission");
        writer.PutEnum((int)ob.human, "@human");
        // These are two separate primitive lists under their own tags. This method writes each as
        // it is and does not compare their lengths.
        writer.PutPrimitiveList(ob.ai, "@ai");
        writer.PutPrimitiveList(ob.aiMarsReadiness, "@aiMarsReadiness");
        writer.Put(ob.customName, "@customName");
        writer.Put(ob.customSprite, "@customSprite");
        writer.Put(ob.funds, "@funds");
        writer.Put(ob.income, "@income");
        writer.Put(ob.support, "@support");
        writer.Put(ob.science, "@science");
        writer.Put(ob.scienceIncome, "@scienceIncome");
        writer.Put(ob.saveNumber, "@saveNumber");
        writer.Put(ob.version, "@version");
        writer.Put(ob.displayName, "@displayName");
        writer.Put(ob.missionLocalisationTag, "@missionLocalisationTag");
        writer.Put(ob.lastLocalisationTag, "@lastLocalisationTag");
        writer.Put(ob.researchLocalisationTag, "@researchLocalisationTag");
        writer.Put(ob.researchAmount, "@researchAmount");
        writer.Put(ob.targetResearchAmount, "@targetResearchAmount");
        writer.Put(ob.marsReadiness, "@marsReadiness");
        // completedMilestonePositions goes through the fast-array call, so the reader has to use
        // GetFastArray for it and not a primitive-list call.
        writer.PutFastArray(ob.completedMilestonePositions, "@completedMilestonePositions");

        return writer.GetSerializedData();
    }
    /// <summary>
    /// Rebuilds a SaveInfo from bytes made by the SerializeImpl above. Each field is assigned
    /// through an out argument, in the same sequence and under the same tag as it was written.
    /// </summary>
    static Valrovel.View.SaveInfo UnserializeImpl_Valrovel_View_SaveInfo(byte[] data)
    {
      var reader = BinarySerializerHelper.Get(data);
      // The instance is made with its parameterless constructor before any field is read, and the
      // Get calls then overwrite its fields in place.
      var ob = new Valrovel.View.SaveInfo();
      reader.Get(out ob.name, "@name");
      reader.Get(out ob.time, "@time");
      // type is read with plain Get into its enum-typed field, although the writer stored it with
      // PutEnum as an int.
      reader.Get(out ob.type, "@type");
      reader.Get(out ob.turn, "@turn");
      reader.Get(out ob.era, "@era");
      reader.Get(out ob.count, "@count");
      reader.Get(out ob.scenario, "@scenario");
      reader.Get(out ob.midMission, "@midMission");
      reader.Get(out ob.human, "@human");
      reader.GetPrimitiveList(out ob.ai, "@ai");
      reader.GetPrimitiveList(out ob.aiMarsReadiness, "@aiMarsReadiness");
      reader.Get(out ob.customName, "@customName");
      reader.Get(out ob.customSprite, "@customSprite");
      reader.Get(out ob.funds, "@funds");
      reader.Get(out ob.income, "@income");
      reader.Get(out ob.support, "@support");
      reader.Get(out ob.science, "@science");
      reader.Get(out ob.scienceIncome, "@scienceIncome");
      reader.Get(out ob.saveNumber, "@saveNumber");
      reader.Get(out ob.version, "@version");
      reader.Get(out ob.displayName, "@displayName");
      reader.Get(out ob.missionLocalisationTag, "@missionLocalisationTag");
      reader.Get(out ob.lastLocalisationTag, "@lastLocalisationTag");
      reader.Get(out ob.researchLocalisationTag, "@researchLocalisationTag");
      reader.Get(out ob.researchAmount, "@researchAmount");
      reader.Get(out ob.targetResearchAmount, "@targetResearchAmount");
      reader.Get(out ob.marsReadiness, "@marsReadiness");
      reader.GetFastArray(out ob.completedMilestonePositions, "@completedMilestonePositions");

      return ob;
    }

    /// <summary>
    /// Writes the whole data set: a version value, one nested rules object and one object array for
    /// each table, each under a tag equal to its field name.
    /// </summary>
    static byte[] SerializeImpl(Valrovel.Data ob, int objectReference)
    {
      var writer = BinarySerializerHelper.Get(objectReference);
      writer.Put(ob.version, "@version");
      // rules is a single nested object, so it uses PutObject rather than PutObjectArray. The
      // reader uses GetObject with a Valrovel.Data.Rules setter to match.
      writer.PutObject(ob.rules, "@rules");
      writer.PutObjectArray(ob.vehicleParts, "@vehicleParts");
      writer.PutObjectArray(ob.vehicleUpgrades, "@vehicleUpgrades");
      writer.PutObjectArray(ob.payloads, "@payloads");
      writer.PutObjectArray(ob.researchRework, "@researchRework");
      writer.PutObjectArray(ob.blueprints, "@blueprints");
      writer.PutObjectArray(ob.agencyTraits, "@agencyTraits");
      writer.PutObjectArray(ob.astronautTraits, "@astronautTraits");
      writer.PutObjectArray(ob.constructionTraits, "@constructionTraits");
      writer.PutObjectArray(ob.milestoneChallenges, "@milestoneChallenges");
      writer.PutObjectArray(ob.missionTrainings, "@missionTrainings");
      writer.PutObjectArray(ob.creditData, "@creditData");
      writer.PutObjectArray(ob.missionTemplates, "@missionTemplates");
      writer.PutObjectArray(ob.missionEvents, "@missionEvents");
      writer.PutObjectArray(ob.customResources, "@customResources");
      writer.PutObjectArray(ob.missionRules, "@missionRules");
      writer.PutObjectArray(ob.installations, "@installations");
      writer.PutObjectArray(ob.milestones, "@milestones");
      writer.PutObjectArray(ob.eventPacks, "@eventPacks");
      writer.PutObjectArray(ob.techTrees, "@techTrees");
      writer.PutObjectArray(ob.historicalEvents, "@historicalEvents");
      writer.PutObjectArray(ob.modules, "@modules");
      writer.PutObjectArray(ob.scenarios, "@scenarios");
      writer.PutObjectArray(ob.contractors, "@contractors");
      writer.PutObjectArray(ob.launchEvents, "@launchEvents");

      return writer.GetSerializedData();
    }
    /// <summary>
    /// Reads the data set back in the writer's field sequence. The element type given to each
    /// GetObjectArray call has to be the type that array was written with.
    /// </summary>
    static Valrovel.Data UnserializeImpl_Valrovel_Data(byte[] data)
    {
      var reader = BinarySerializerHelper.Get(data);
      var ob = new Valrovel.Data();
      reader.Get(out ob.version, "@version");
      // GetObject does not return the value; it passes it to the lambda, which stores it in
      // ob.rules. The lambda's declared parameter type is the only place in this call where the
      // expected type appears.
      reader.GetObject((Valrovel.Data.Rules o) => ob.rules = o, "@rules");
      ob.vehicleParts = reader.GetObjectArray<Valrovel.Data.VehiclePart>("@vehicleParts");
      ob.vehicleUpgrades = reader.GetObjectArray<Valrovel.Data.VehicleUpgrade>("@vehicleUpgrades");
      ob.payloads = reader.GetObjectArray<Valrovel.Data.Payload>("@payloads");
      ob.researchRework = reader.GetObjectArray<Valrovel.Data.Research>("@researchRework");
      ob.blueprints = reader.GetObjectArray<Valrovel.Data.Blueprint>("@blueprints");
      ob.agencyTraits = reader.GetObjectArray<Valrovel.Data.AgencyTrait>("@agencyTraits");
      // Several tables use element types from Valrovel.Model rather than Valrovel.Data,
      // and the same types have to be used when they are read back.
      ob.astronautTraits = reader.GetObjectArray<Valrovel.Model.AstronautTraits.AstronautTrait>("@astronautTraits");
      ob.constructionTraits = reader.GetObjectArray<Valrovel.Model.ConstructionTraits.ConstructionTrait>("@constructionTraits");
      ob.milestoneChallenges = reader.GetObjectArray<Valrovel.Model.MilestoneChallenge.MilestoneChallenge>("@milestoneChallenges");
      ob.missionTrainings = reader.GetObjectArray<Valrovel.Data.MissionTraining>("@missionTrainings");
      ob.creditData = reader.GetObjectArray<Valrovel.Model.GameCreditData.GameCreditData>("@creditData");
      ob.missionTemplates = reader.GetObjectArray<Valrovel.Data.MissionTemplate>("@missionTemplates");
      ob.missionEvents = reader.GetObjectArray<Valrovel.Data.MissionEvent>("@missionEvents");
      ob.customResources = reader.GetObjectArray<Valrovel.Data.CustomMissionResource>("@customResources");
      ob.missionRules = reader.GetObjectArray<Valrovel.Data.MissionRule>("@missionRules");
      // installations, techTrees and launchEvents take element types from outside Valrovel.Data,
      // and modules uses the Module type nested in Payload, not Payload itself; each has to stay
      // as written for these tables to read back.
      ob.installations = reader.GetObjectArray<Valrovel.Installation>("@installations");
      ob.milestones = reader.GetObjectArray<Valrovel.Data.Milestone>("@milestones");
      ob.eventPacks = reader.GetObjectArray<Valrovel.Data.EventPack>("@eventPacks");
      ob.techTrees = reader.GetObjectArray<Valrovel.TechTrees.Runtime.TechTreeData>("@techTrees");
      ob.historicalEvents = reader.GetObjectArray<Valrovel.Data.HistoricalEvent>("@historicalEvents");
      ob.modules = reader.GetObjectArray<Valrovel.Data.Payload.Module>("@modules");
      ob.scenarios = reader.GetObjectArray<Valrovel.Data.Scenario>("@scenarios");
      ob.contractors = reader.GetObjectArray<Valrovel.Data.Contractor>("@contractors");
      // The element type is named in full here even though LaunchResult is imported with using
      // static; both forms refer to the same nested type.
      ob.launchEvents = reader.GetObjectArray<Valrovel.Mission.LaunchResult.LaunchEvent>("@launchEvents");

      return ob;
    }

    /// <summary>
    /// Writes the live game universe: the scenario and its modification, agencies and diplomacies,
    /// several event collections, the turn state, and the memory tables.
    /// </summary>
    static byte[] SerializeImpl(Valrovel.Universe ob, int objectReference)
    {
      var writer = BinarySerializerHelper.Get(objectReference);
      writer.PutObject(ob.scenario, "@scenario");
      writer.PutObject(ob.scenarioModification, "@scenarioModification");
      // Lists and dictionaries such as agencies and diplomacies go through PutObject as single
      // values. The two Event arrays below use PutObjectArray instead.
      writer.PutObject(ob.agencies, "@agencies");
      writer.PutObject(ob.diplomacies, "@diplomacies");
      // currentEvents and eventsHappened share one element type, and so do upcomingEvents and
      // expiredEvents, so only the tag strings tell each pair apart. Swapping two of these tags in
      // the writer or the reader would swap the lists with no type mismatch to reveal it.
      writer.PutObject(ob.currentEvents, "@currentEvents");
      writer.PutObject(ob.eventsHappened, "@eventsHappened");
      writer.PutObject(ob.milestoneAgencyCompletion, "@milestoneAgencyCompletion");
      writer.PutObjectArray(ob.backgroundEvents, "@backgroundEvents");
      writer.PutObjectArray(ob.foregroundEvents, "@foregroundEvents");
      // state is written as its int value, which ties previously written bytes to the enum's
      // current numbering.
      writer.PutEnum((int)ob.state, "@state");
      writer.Put(ob.turn, "@turn");
      // memorySwitches is a primitive list, while memoryValues (string to float) and memoryExpiry
      // (string to int) are dictionaries, each written as one object under its own tag.
      writer.PutPrimitiveList(ob.memorySwitches, "@memorySwitches");
      writer.PutObject(ob.memoryValues, "@memoryValues");
      writer.PutObject(ob.memoryExpiry, "@memoryExpiry");
      writer.PutObject(ob.upcomingEvents, "@upcomingEvents");
      writer.PutObject(ob.expiredEvents, "@expiredEvents");

      return writer.GetSerializedData();
    }
    /// <summary>
    /// Rebuilds a Universe in the writer's field sequence. Every collection field is set through a
    /// GetObject setter lambda, and the two Event arrays are assigned from GetObjectArray.
    /// </summary>
    static Valrovel.Universe UnserializeImpl_Valrovel_Universe(byte[] data)
    {
      var reader = BinarySerializerHelper.Get(data);
      var ob = new Valrovel.Universe();
      reader.GetObject((Valrovel.Data.Scenario o) => ob.scenario = o, "@scenario");
      reader.GetObject((Valrovel.Data.Scenario.Modification o) => ob.scenarioModification = o, "@scenarioModification");
      // Each setter lambda spells out the full collection type, for example List<Valrovel.Agency>
      // for agencies. It has to name the same collection type the field was written as.
      reader.GetObject((System.Collections.Generic.List<Valrovel.Agency> o) => ob.agencies = o, "@agencies");
      reader.GetObject((System.Collections.Generic.List<Valrovel.Data.Diplomacy> o) => ob.diplomacies = o, "@diplomacies");
      reader.GetObject((System.Collections.Generic.List<Valrovel.View.NetMessages.EventOccurance> o) => ob.currentEvents = o, "@currentEvents");
      reader.GetObject((System.Collections.Generic.List<Valrovel.View.NetMessages.EventOccurance> o) => ob.eventsHappened = o, "@eventsHappened");
      // milestoneAgencyCompletion is a dictionary from string to a list of agencies, read back as
      // one nested object.
      reader.GetObject((System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Valrovel.Agency>> o) => ob.milestoneAgencyCompletion = o, "@milestoneAgencyCompletion");
      ob.backgroundEvents = reader.GetObjectArray<Valrovel.Data.Event>("@backgroundEvents");
      ob.foregroundEvents = reader.GetObjectArray<Valrovel.Data.Event>("@foregroundEvents");
      // state is read with plain Get into the enum field, pairing with the PutEnum int write
      // above.
      reader.Get(out ob.state, "@state");
      reader.Get(out ob.turn, "@turn");
      reader.GetPrimitiveList(out ob.memorySwitches, "@memorySwitches");
      reader.GetObject((System.Collections.Generic.Dictionary<string, float> o) => ob.memoryValues = o, "@memoryValues");
      reader.GetObject((System.Collections.Generic.Dictionary<string, int> o) => ob.memoryExpiry = o, "@memoryExpiry");
      reader.GetObject((System.Collections.Generic.List<Valrovel.Control.GameEventLog.GameEvent> o) => ob.upcomingEvents = o, "@upcomingEvents");
      reader.GetObject((System.Collections.Generic.List<Valrovel.Control.GameEventLog.GameEvent> o) => ob.expiredEvents = o, "@expiredEvents");

      return ob;
    }

    /// <summary>
    /// GameStats carries a single field, the entriesLookup dictionary, which is written as one
    /// object.
    /// </summary>
    static byte[] SerializeImpl(Valrovel.GameStats ob, int objectReference)
    {
      var writer = BinarySerializerHelper.Get(objectReference);
      writer.PutObject(ob.entriesLookup, "@entriesLookup");

      return writer.GetSerializedData();
    }
    /// <summary>
    /// Reads entriesLookup back as a Dictionary&lt;string, GameStats.Entry&gt;; it is the only
    /// field this method sets on the new instance.
    /// </summary>
    static Valrovel.GameStats UnserializeImpl_Valrovel_GameStats(byte[] data)
    {
      var reader = BinarySerializerHelper.Get(data);
      var ob = new Valrovel.GameStats();
      reader.GetObject((System.Collections.Generic.Dictionary<string, Valrovel.GameStats.Entry> o) => ob.entriesLookup = o, "@entriesLookup");

      return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.Rules ob, int objectReference)
    {
      var writer = BinarySerializerHelper.Get(objectReference);
      writer.PutObject(ob.startingDate, "@startingDate");
      // Plain values use Put, settings held in nested objects use PutObject, and exactly three
      // fields use PutFastArray: eraRequestLimit, diplomacyBoundaries and eraMaxMissionSlots.
      writer.Put(ob.fallOfSovietUnionTurn, "@fallOfSovietUnionTurn");
      writer.PutObject(ob.research, "@research");
      writer.PutObject(ob.building, "@building");
      writer.PutObject(ob.blocker, "@blocker");
      // landPlots is the only primitive list among the rules.
      writer.PutPrimitiveList(ob.landPlots, "@landPlots");
      writer.PutObject(ob.fuelCostMultipliers, "@fuelCostMultipliers");
      writer.Put(ob.maximumMissionSlots, "@maximumMissionSlots");
      writer.Put(ob.fundingReviewInterval, "@fundingReviewInterval");
      writer.Put(ob.maxAgencyTraitPoints, "@maxAgencyTraitPoints");
      writer.Put(ob.maxAgencyTraitSlots, "@maxAgencyTraitSlots");
      writer.PutObject(ob.defaultAgencyTraits, "@defaultAgencyTraits");
      writer.PutObject(ob.missionGameplayRules, "@missionGameplayRules");
      writer.PutObject(ob.defaultLaunchWindow, "@defaultLaunchWindow");
      // primaryBodyLaunchWindows is an object array, while defaultLaunchWindow just above is a
      // single object, so the two need different write calls.
      writer.PutObjectArray(ob.primaryBodyLaunchWindows, "@primaryBodyLaunchWindows");
      writer.PutObject(ob.launch, "@launch");
      writer.Put(ob.eventGenerationProbability, "@eventGenerationProbability");
      writer.Put(ob.contractorUnlockResearch, "@contractorUnlockResearch");
      writer.Put(ob.partSophisticationChange, "@partSophisticationChange");
      writer.Put(ob.maxRequestMissionsPerPlanet, "@maxRequestMissionsPerPlanet");
      writer.PutFastArray(ob.eraRequestLimit, "@eraRequestLimit");
      writer.Put(ob.requestGenerationChance, "@requestGenerationChance");
      writer.Put(ob.requestMinExpiryTurns, "@requestMinExpiryTurns");
      writer.Put(ob.requestMaxExpiryTurns, "@requestMaxExpiryTurns");
      writer.Put(ob.jointMissionChance, "@jointMissionChance");
      writer.Put(ob.diplomacyOfficeIncrease, "@diplomacyOfficeIncrease");
      writer.Put(ob.vehicleUpgradeRewardChance, "@vehicleUpgradeRewardChance");
      writer.Put(ob.jointMissionPromptUnlockBuildingId, "@jointMissionPromptUnlockBuildingId");
      writer.Put(ob.jointMissionPromptTurnsBlocked, "@jointMissionPromptTurnsBlocked");
      // Each minimum and maximum is stored under its own tag. This method writes both as given and
      // does not compare them.
      writer.Put(ob.turnsUntilNextMissionRequestMin, "@turnsUntilNextMissionRequestMin");
      writer.Put(ob.turnsUntilNextMissionRequestMax, "@turnsUntilNextMissionRequestMax");
      writer.Put(ob.requestMissionRewardFluctuationMin, "@requestMissionRewardFluctuationMin");
      writer.Put(ob.requestMissionRewardFluctuationMax, "@requestMissionRewardFluctuationMax");
      writer.Put(ob.requestMissionRequirementsFluctuationMin, "@requestMissionRequirementsFluctuationMin");
      writer.Put(ob.requestMissionRequirementsFluctuationMax, "@requestMissionRequirementsFluctuationMax");
      writer.PutObject(ob.requestMissionTypeRules, "@requestMissionTypeRules");
      writer.Put(ob.startingAstronautRecruits, "@startingAstronautRecruits");
      writer.Put(ob.astronautRecruitPoolLimit, "@astronautRecruitPoolLimit");
      writer.Put(ob.astronautRecruitTierIncrease, "@astronautRecruitTierIncrease");
      writer.PutObject(ob.astronautRecruitGeneration, "@astronautRecruitGeneration");
      writer.Put(ob.crewRecuperationLength, "@crewRecuperationLength");
      writer.Put(ob.crewSpaceStationLength, "@crewSpaceStationLength");
      writer.Put(ob.crewMarsStayLength, "@crewMarsStayLength");
      writer.Put(ob.crewMarsReturnLength, "@crewMarsReturnLength");
      // The tag @scenarios also appears in the Data writer, but here it is put on the separate
      // writer this method got from BinarySerializerHelper.Get.
      writer.PutObjectArray(ob.scenarios, "@scenarios");
      writer.PutFastArray(ob.diplomacyBoundaries, "@diplomacyBoundaries");
      writer.PutObject(ob.aiDiplomaticFluctuation, "@aiDiplomaticFluctuation");
      writer.PutObjectArray(ob.diplomaticEffects, "@diplomaticEffects");
      writer.PutObjectArray(ob.diplomacyEffectLocalisations, "@diplomacyEffectLocalisations");
      writer.Put(ob.diplomacyFundingFluctuation, "@diplomacyFundingFluctuation");
      writer.PutObject(ob.marsReadinessTarget, "@marsReadinessTarget");
      writer.PutObject(ob.marsReadinessThresholds, "@marsReadinessThresholds");
      writer.Put(ob.marsUnlockEra, "@marsUnlockEra");
      writer.Put(ob.marsRequiredResearch, "@marsRequiredResearch");
      writer.Put(ob.marsRequiredDiplomacyPoints, "@marsRequiredDiplomacyPoints");
      writer.Put(ob.marsMinRecommended, "@marsMinRecommended");
      writer.Put(ob.marsLowThreshold, "@marsLowThreshold");
      writer.Put(ob.marsAverageThreshold, "@marsAverageThreshold");
      writer.Put(ob.marsHighThreshold, "@marsHighThreshold");
      writer.PutObject(ob.unusedActionBonus, "@unusedActionBonus");
      writer.Put(ob.vehicleFittingTime, "@vehicleFittingTime");
      writer.Put(ob.shuttleFittingTime, "@shuttleFittingTime");
      writer.Put(ob.vehicleFittingCost, "@vehicleFittingCost");
      writer.Put(ob.shuttleFittingCost, "@shuttleFittingCost");
      writer.Put(ob.milestoneFirstBonus, "@milestoneFirstBonus");
      writer.Put(ob.milestoneSecondBonus, "@milestoneSecondBonus");
      writer.Put(ob.milestoneThirdBonus, "@milestoneThirdBonus");
      writer.Put(ob.aiScienceIncomeMultiplier, "@aiScienceIncomeMultiplier");
      writer.Put(ob.aiFundsIncomeMultiplier, "@aiFundsIncomeMultiplier");
      writer.Put(ob.aiLaunchSuccessChanceIncrease, "@aiLaunchSuccessChanceIncrease");
      writer.Put(ob.aiLaunchSuccessChanceIncrement, "@aiLaunchSuccessChanceIncrement");
      writer.Put(ob.aiMissionSuccessChanceIncrease, "@aiMissionSuccessChanceIncrease");
      writer.Put(ob.aiMissionSuccessChanceIncrement, "@aiMissionSuccessChanceIncrement");
      writer.Put(ob.aiMissionSuccessBonusChance, "@aiMissionSuccessBonusChance");
      // Each tag is an independent string literal that copies the field name character for
      // character. Renaming the field alone leaves the tag, and so the stored key, unchanged.
      writer.Put(ob.aiPayloadReliabiltyPhaseIncrement, "@aiPayloadReliabiltyPhaseIncrement");
      writer.Put(ob.aiMaxPlannedNonPriorityResearch, "@aiMaxPlannedNonPriorityResearch");
      writer.Put(ob.aiMaxPlannedNonPriorityMilestoneMissions, "@aiMaxPlannedNonPriorityMilestoneMissions");
      writer.Put(ob.aiMaxPlannedNonPriorityRequestMissions, "@aiMaxPlannedNonPriorityRequestMissions");
      writer.Put(ob.aiMaxPlannedNonPriorityBuildings, "@aiMaxPlannedNonPriorityBuildings");
      writer.PutFastArray(ob.eraMaxMissionSlots, "@eraMaxMissionSlots");
      // From here through the roll bonuses, every modifier and multiplier is a nested object
      // written with PutObject. Many come in ai and player pairs, such as aiResearchCostMultiplier
      // and playerResearchCostMultiplier.
      writer.PutObject(ob.aiVehicleReliablityModifier, "@aiVehicleReliablityModifier");
      writer.PutObject(ob.aiPayloadReliabilityModifier, "@aiPayloadReliabilityModifier");
      writer.PutObject(ob.aiLaunchRangeModifier, "@aiLaunchRangeModifier");
      writer.PutObject(ob.aiFinalMarsMissionSuccessModifier, "@aiFinalMarsMissionSuccessModifier");
      writer.PutObject(ob.aiFundingTierDifferenceNegative, "@aiFundingTierDifferenceNegative");
      writer.PutObject(ob.aiFundingTierDifferencePositive, "@aiFundingTierDifferencePositive");
      writer.PutObject(ob.aiEraDifferenceNegative, "@aiEraDifferenceNegative");
      writer.PutObject(ob.aiEraDifferencePositive, "@aiEraDifferencePositive");
      writer.PutObject(ob.aiEra1MinLaunchRangeIncrease, "@aiEra1MinLaunchRangeIncrease");
      writer.PutObject(ob.aiPerEraMaxLaunchRangeDecrease, "@aiPerEraMaxLaunchRangeDecrease");
      writer.PutObject(ob.playerFundingTierIncomeMultiplier, "@playerFundingTierIncomeMultiplier");
      writer.PutObject(ob.aiFundingTierIncomeMultiplier, "@aiFundingTierIncomeMultiplier");
      writer.PutObject(ob.playerResearchCostMultiplier, "@playerResearchCostMultiplier");
      writer.PutObject(ob.aiResearchCostMultiplier, "@aiResearchCostMultiplier");
      writer.PutObject(ob.playerMissionRewardMultiplier, "@playerMissionRewardMultiplier");
      writer.PutObject(ob.aiMissionRewardMultiplier, "@aiMissionRewardMultiplier");
      writer.PutObject(ob.playerMissionPenaltyMultiplier, "@playerMissionPenaltyMultiplier");
      writer.PutObject(ob.aiMissionPenaltyMultiplier, "@aiMissionPenaltyMultiplier");
      writer.PutObject(ob.playerVehicleReliablityModifier, "@playerVehicleReliablityModifier");
      writer.PutObject(ob.playerPayloadReliabilityModifier, "@playerPayloadReliabilityModifier");
      writer.PutObject(ob.playerTaskRequirementsMultiplier, "@playerTaskRequirementsMultiplier");
      writer.PutObject(ob.playerLaunchRollBonus, "@playerLaunchRollBonus");
      writer.PutObject(ob.playerFinalTurnRollBonus, "@playerFinalTurnRollBonus");
      writer.PutObject(ob.playerPreviousErrorRollBonus, "@playerPreviousErrorRollBonus");
      // The autoresolve settings at the end are plain values written with Put.
      writer.Put(ob.autoresolveChallengingModifier, "@autoresolveChallengingModifier");
      writer.Put(ob.autoresolvePerMissionIncrease, "@autoresolvePerMissionIncrease");
      writer.Put(ob.autoresolvePerMissionMax, "@autoresolvePerMissionMax");
      writer.Put(ob.autoresolveNegativeLaunchModifier, "@autoresolveNegativeLaunchModifier");
      writer.Put(ob.autoresolvePositiveLaunchModifier, "@autoresolvePositiveLaunchModifier");

      return writer.GetSerializedData();
    }
}
