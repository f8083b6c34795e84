/*
 * Converts game data and model records to and from byte arrays, one member at a time, with every
 * key being the member's name prefixed with "@". Each SerializeImpl overload gets a helper from an
 * int object reference, puts every member under its key and returns the helper's bytes. Each has a
 * matching UnserializeImpl_ method that gets a helper from those bytes, builds the record with its
 * parameterless constructor, reads each key into a local and copies it onto the record. Nested
 * records and arrays of records are passed whole to the helper's object calls, and enums travel as
 * ints.
 */
using System.Collections.Generic;

public partial class BinarySerializer : UnityEngine.MonoBehaviour
{
    //generated code

    static Valrovel.Data                                                          .Payload UnserializeImpl_Valrovel_Data_Payload(byte[] data)
    {
        // Reads every Payload member from the bytes by key. The number on each local follows the
        // member's position, so the gaps (8, 16, 18, 20, 21) mark the members filled by GetObject
        // or GetObjectArray instead of an out parameter.
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data                                                            .Payload();
        
            helper.Get(out string s0, "@id");
        ob.id = s0;
        helper.Get(out string s1, "@guid");
        ob.guid = s1;
        helper.Get(out string s2, "@modelName");
        ob.modelName = s2;
        helper.Get(out string s3, "@modelNamePreviewOverride");
        ob.modelNamePreviewOverride = s3;
        helper.Get(out string s4, "@researchIdOverride");
        ob.researchIdOverride = s4;
        // Here agencyTypeDependencies is an enum array read with the fast-array getter. On
        // Blueprint the member with the same name is a HashSet read through GetPrimitiveList, so
        // the two storage forms are not interchangeable even though the key text matches.
        helper.GetFastArray<Valrovel.Agency.Type>(out Valrovel.Agency.Type[] s5, "@agencyTypeDependencies");
        ob.agencyTypeDependencies = s5;
        // String arrays come back through the generic Get<string> overload with a string[] out
        // parameter. The writers in this class pass such members as object[], so both sides must
        // keep to that pairing.
        helper.Get<string>(out string[] s6, "@researchDependencies");
        ob.researchDependencies = s6;
        helper.Get<string>(out string[] s7, "@moduleIds");
        ob.moduleIds = s7;
        // Object arrays are the one case returned directly rather than through an out parameter or
        // a callback, so the member is assigned right here, in line with the other reads.
        ob.cinematicOverrides = helper.GetObjectArray<Valrovel.Data.Payload                                                .CinematicOverride>("@cinematicOverrides");
        helper.Get(out string s9, "@fairing");
        ob.fairing = s9;
        helper.Get(out bool s10, "@isMarsMissionPayload");
        ob.isMarsMissionPayload = s10;
        helper.Get(out int s11, "@buildTime");
        ob.buildTime = s11;
        helper.Get(out int s12, "@modifiedBuildTime");
        ob.modifiedBuildTime = s12;
        helper.Get(out int s13, "@cost");
        ob.cost = s13;
        helper.Get(out int s14, "@weight");
        ob.weight = s14;
        helper.Get(out int s15, "@reliability");
        ob.reliability = s15;
        // A single nested object arrives through a callback. The member is assigned inside the
        // lambda, so it changes only when the helper calls that lambda, not through any return
        // value of GetObject.
        helper.GetObject<Valrovel.Data.Payload                                                .PayloadReliabilityThresholdGroup>(o => ob.marsMissionReliability = o, "@marsMissionReliability");
        helper.Get(out int s17, "@maxCrew");
        ob.maxCrew = s17;
        // Each Mars mission threshold group sits beside a plain int read just before it
        // (reliability, maxCrew, powerCapacity). Both are stored under their own keys, and nothing
        // in this method links one to the other.
        helper.GetObject<Valrovel.Data.Payload                                                    .PayloadCrewThresholdGroup>(o => ob.marsMissionMaxCrew = o, "@marsMissionMaxCrew");
        helper.Get(out int s19, "@powerCapacity");
        ob.powerCapacity = s19;
        helper.GetObject<Valrovel.Data.Payload                                                   .PayloadPowerThresholdGroup>(o => ob.marsMissionPowerCapacity = o, "@marsMissionPowerCapacity");
        // The element type here comes from Valrovel.Model, not Valrovel.Data, so a variant
        // record is read with that type's own layout.
        ob.variants = helper.GetObjectArray<Valrovel.Model                                                 .PayloadVariation.PayloadVariant>("@variants");
        // ConstructionTrait also comes from Valrovel.Model, and its own SerializeImpl and
        // UnserializeImpl pair appears further down in this class.
        helper.GetObject<Valrovel.Model                                                  .ConstructionTraits.ConstructionTrait>(o => ob.constructionTrait = o, "@constructionTrait");
        // variantIndex is read as a plain int with no comparison to the length of variants, so
        // whatever number was stored is assigned as it is.
        helper.Get(out int s22, "@variantIndex");
        ob.variantIndex = s22;
        helper.Get(out int s23, "@remainingConstructionTime");
        ob.remainingConstructionTime = s23;
        return ob;
    }

    /// <summary>
    /// Every member written here must be read back under the same key in
    /// UnserializeImpl_Valrovel_Data_Research; adding a member means changing both methods.
    /// </summary>
    static byte[] SerializeImpl(Valrovel.Data.Research ob, int objectReference)
    {
        // The writer's helper is keyed by the object reference int, while every reader's helper is
        // keyed by the bytes themselves. GetSerializedData runs last, after every Put, and its
        // bytes are the method's result.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.Put(ob.id, "@id");
        helper.Put(ob.unlockAtStart, "@unlockAtStart");
        helper.Put(ob.cost, "@cost");
        helper.Put(ob.expertise, "@expertise");
        helper.Put(ob.value, "@value");
        // validAgencies is a HashSet (the reader assigns a HashSet to it), written with the
        // primitive-list call. A HashSet has no guaranteed enumeration order, so the stored
        // element order is not meaningful.
        helper.PutPrimitiveList<Valrovel.Agency.Type>(ob.validAgencies, "@validAgencies");
        // The member is handed over as object[] to reach the Put overload for object arrays. The
        // reader asks for it back as a string[] through Get<string>.
        object[] temp0 = ob.SpacepediaIDs;
        helper.Put(temp0, "@SpacepediaIDs");
        return helper.GetSerializedData();
    }
    /// <summary>
    /// Rebuilds a Research record from the bytes written by the SerializeImpl overload above, one
    /// key at a time, with no validation of the values read.
    /// </summary>
    static Valrovel.Data.Research UnserializeImpl_Valrovel_Data_Research(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.Research();
        helper.Get(out string s0, "@id");
        ob.id = s0;
        helper.Get(out bool s1, "@unlockAtStart");
        ob.unlockAtStart = s1;
        helper.Get(out int s2, "@cost");
        ob.cost = s2;
        helper.Get(out int s3, "@expertise");
        ob.expertise = s3;
        // value is a float while cost and expertise are ints. The writer and reader share only the
        // key string, so if the Put type and the Get type for a key differed, the compiler would
        // not catch it.
        helper.Get(out float s4, "@value");
        ob.value = s4;
        // Asking for a HashSet in the out parameter gives the set form here. The
        // MilestoneChallenge reader uses the same call with a List out parameter.
        helper.GetPrimitiveList<Valrovel.Agency.Type>(out HashSet<Valrovel.Agency.Type> s5, "@validAgencies");
        ob.validAgencies = s5;
        helper.Get<string>(out string[] s6, "@SpacepediaIDs");
        ob.SpacepediaIDs = s6;
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.Blueprint ob, int objectReference)
    {
        // Writes a Blueprint, with nested objects, an object array, a string array, an enum set
        // and a dictionary all in one record. Each kind goes through its own helper call.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.Put(ob.id, "@id");
        // shape and adjacent are both Shape values stored under separate keys, and each is written
        // whole as its own nested object.
        helper.PutObject<Valrovel.Shape>(ob.shape, "@shape");
        // The enum is cast to its int value before storage. For example, a category whose
        // underlying value is 3 is stored as 3 and read back as (Group)3. Renumbering or
        // reordering Group members therefore changes what bytes that are already stored mean.
        helper.PutEnum((int)ob.category, "@category");
        helper.Put(ob.buildCost, "@buildCost");
        helper.Put(ob.upkeepCost, "@upkeepCost");
        helper.Put(ob.buildTime, "@buildTime");
        helper.Put(ob.initialBuildLimit, "@initialBuildLimit");
        helper.Put(ob.isCritical, "@isCritical");
        helper.PutObject<Valrovel.Data.Effect>(ob.effect, "@effect");
        // Each AdjacencyBonus element goes to the helper as an object rather than field by field.
        // The reader gets the array back through GetObjectArray with the same element type.
        helper.PutObjectArray<Valrovel.Data.Blueprint                                              .AdjacencyBonus>(ob.adjacencyBonuses, "@adjacencyBonuses");
        object[] temp0 = ob.dependencies;
        helper.Put(temp0, "@dependencies");
        helper.PutPrimitiveList<Valrovel.Agency.Type>(ob.agencyTypeDependencies, "@agencyTypeDependencies");
        // The dictionary is passed whole as one object with its full generic type. Its keys and
        // values are not spelled out in this method.
        helper.PutObject<Dictionary<string, int>>(ob.limitDependencies, "@limitDependencies");
        helper.PutObject<Valrovel.Shape>(ob.adjacent, "@adjacent");
        return helper.GetSerializedData();
    }
    static Valrovel.Data.Blueprint UnserializeImpl_Valrovel_Data_Blueprint(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.Blueprint();
        helper.Get(out string s0, "@id");
        ob.id = s0;
        helper.GetObject<Valrovel.Shape>(o => ob.shape = o, "@shape");
        // The int stored by PutEnum is turned back into a Group value through the generic Get
        // overload.
        helper.Get<Valrovel.Data.Blueprint.Group>(out Valrovel.Data.Blueprint.Group s2, "@category");
        ob.category = s2;
        helper.Get(out int s3, "@buildCost");
        ob.buildCost = s3;
        helper.Get(out int s4, "@upkeepCost");
        ob.upkeepCost = s4;
        helper.Get(out int s5, "@buildTime");
        ob.buildTime = s5;
        helper.Get(out int s6, "@initialBuildLimit");
        ob.initialBuildLimit = s6;
        helper.Get(out bool s7, "@isCritical");
        ob.isCritical = s7;
        helper.GetObject<Valrovel.Data.Effect>(o => ob.effect = o, "@effect");
        ob.adjacencyBonuses = helper.GetObjectArray<Valrovel.Data                                              .Blueprint.AdjacencyBonus>("@adjacencyBonuses");
        helper.Get<string>(out string[] s9, "@dependencies");
        ob.dependencies = s9;
        helper.GetPrimitiveList<Valrovel.Agency.Type>(out HashSet<Valrovel.Agency.Type> s10, "@agencyTypeDependencies");
        ob.agencyTypeDependencies = s10;
        // The dictionary is assigned inside the callback, like every other nested object in this
        // class.
        helper.GetObject<Dictionary<string, int>>(o => ob.limitDependencies = o, "@limitDependencies");
        helper.GetObject<Valrovel.Shape>(o => ob.adjacent = o, "@adjacent");
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.AgencyTrait ob, int objectReference)
    {
        // Writes a flat AgencyTrait record: a string, one enum, a float, two bools and an int,
        // with no nested objects.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.Put(ob.id, "@id");
        // The trait enum is stored by its int value, so the numbering of EAgencyTrait members is
        // part of the stored format.
        helper.PutEnum((int)ob.trait, "@trait");
        helper.Put(ob.value, "@value");
        helper.Put(ob.isNegative, "@isNegative");
        // isNegative and isPercentageMultiplier are stored as separate bools. Nothing here ties
        // either flag to value when writing or reading.
        helper.Put(ob.isPercentageMultiplier, "@isPercentageMultiplier");
        helper.Put(ob.pointsCost, "@pointsCost");
        return helper.GetSerializedData();
    }
    static Valrovel.Data.AgencyTrait UnserializeImpl_Valrovel_Data_AgencyTrait(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.AgencyTrait();
        helper.Get(out string s0, "@id");
        ob.id = s0;
        helper.Get<Valrovel.Data.AgencyTrait.EAgencyTrait>(out Valrovel.Data.AgencyTrait.EAgencyTrait s1, "@trait");
        ob.trait = s1;
        // value comes back as a float, which matches the float written by Put for the same key.
        helper.Get(out float s2, "@value");
        ob.value = s2;
        helper.Get(out bool s3, "@isNegative");
        ob.isNegative = s3;
        helper.Get(out bool s4, "@isPercentageMultiplier");
        ob.isPercentageMultiplier = s4;
        helper.Get(out int s5, "@pointsCost");
        ob.pointsCost = s5;
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Model.ConstructionTraits.ConstructionTrait ob, int objectReference)
    {
        // Writes a ConstructionTrait, including two Agency objects and a read-only collection of
        // effects.
        var helper = BinarySerializerHelper.Get(objectReference);
        // crewMemberGuid is stored as a plain string, with no parsing or format check on either
        // side.
        helper.Put(ob.crewMemberGuid, "@crewMemberGuid");
        helper.Put(ob.Id, "@Id");
        helper.PutEnum((int)ob.Type, "@Type");
        helper.Put(ob.Era, "@Era");
        helper.Put(ob.Turn, "@Turn");
        helper.Put(ob.Weighting, "@Weighting");
        // Effects is a ReadOnlyCollection written as one object, with its full generic type as the
        // type argument. The reader names the same type, and the two arguments have to stay
        // identical.
        helper.PutObject<System.Collections.ObjectModel.ReadOnlyCollection<Valrovel.Model.ConstructionTraits.ConstructionTraitEffect>>(ob.Effects, "@Effects");
        helper.PutObject<Valrovel.Agency>(ob.Agency, "@Agency");
        // JointAgency is stored under its own key, separately from Agency, even though both have
        // the same type.
        helper.PutObject<Valrovel.Agency>(ob.JointAgency, "@JointAgency");
        return helper.GetSerializedData();
    }
    static Valrovel.Model.ConstructionTraits.ConstructionTrait UnserializeImpl_Valrovel_Model_ConstructionTraits_ConstructionTrait(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Model.ConstructionTraits.ConstructionTrait();
        helper.Get(out string s0, "@crewMemberGuid");
        ob.crewMemberGuid = s0;
        helper.Get(out string s1, "@Id");
        ob.Id = s1;
        // The stored int for Type is turned back into EType, so that enum's numbering is part of
        // the format.
        helper.Get<Valrovel.Model.ConstructionTraits.ConstructionTrait.EType>(out Valrovel.Model.ConstructionTraits.ConstructionTrait.EType s2, "@Type");
        ob.Type = s2;
        helper.Get(out int s3, "@Era");
        ob.Era = s3;
        helper.Get(out int s4, "@Turn");
        ob.Turn = s4;
        helper.Get(out int s5, "@Weighting");
        ob.Weighting = s5;
        helper.GetObject<System.Collections.ObjectModel.ReadOnlyCollection<Valrovel.Model.ConstructionTraits.ConstructionTraitEffect>>(o => ob.Effects = o, "@Effects");
        helper.GetObject<Valrovel.Agency>(o => ob.Agency = o, "@Agency");
        helper.GetObject<Valrovel.Agency>(o => ob.JointAgency = o, "@JointAgency");
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Model.MilestoneChallenge.MilestoneChallenge ob, int objectReference)
    {
        // Writes all 21 MilestoneChallenge members. The reader below declares one local for each
        // of them, s0 through s20.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.PutEnum((int)ob.Status, "@Status");
        helper.Put(ob.MissionID, "@MissionID");
        helper.Put(ob.MaxLevel, "@MaxLevel");
        helper.PutEnum((int)ob.Reward, "@Reward");
        // Each era list is written beside a single value for the same reward (EraFundsReward with
        // FundsReward, and so on). Both are stored, and nothing here checks a list's length.
        helper.PutPrimitiveList<int>(ob.EraFundsReward, "@EraFundsReward");
        helper.Put(ob.FundsReward, "@FundsReward");
        helper.PutPrimitiveList<int>(ob.EraScienceReward, "@EraScienceReward");
        helper.Put(ob.ScienceReward, "@ScienceReward");
        helper.PutPrimitiveList<float>(ob.EraScienceReduction, "@EraScienceReduction");
        helper.Put(ob.ScienceCostReduction, "@ScienceCostReduction");
        // rivalAgency is written as a whole Agency object, unlike HistoricalEvent, which stores
        // only an Agency.Type enum value.
        helper.PutObject<Valrovel.Agency>(ob.rivalAgency, "@rivalAgency");
        helper.Put(ob.nodeDistanceLimit, "@nodeDistanceLimit");
        helper.Put(ob.TurnBuffer, "@TurnBuffer");
        helper.Put(ob.ChallengeIsNew, "@ChallengeIsNew");
        helper.Put(ob.Id, "@Id");
        helper.PutEnum((int)ob.Type, "@Type");
        helper.Put(ob.Level, "@Level");
        helper.Put(ob.RewardMultiplier, "@RewardMultiplier");
        helper.Put(ob.MilestoneCount, "@MilestoneCount");
        helper.Put(ob.RankToAchieve, "@RankToAchieve");
        helper.Put(ob.TurnLimit, "@TurnLimit");
        return helper.GetSerializedData();
    }
    static Valrovel.Model.MilestoneChallenge.MilestoneChallenge UnserializeImpl_Valrovel_Model_MilestoneChallenge_MilestoneChallenge(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Model.MilestoneChallenge.MilestoneChallenge();
        // Status is the first key read, matching the first key written, though lookups are by key
        // string.
        helper.Get<Valrovel.Model.MilestoneChallenge.MilestoneChallenge.EStatus>(out Valrovel.Model.MilestoneChallenge.MilestoneChallenge.EStatus s0, "@Status");
        ob.Status = s0;
        helper.Get(out string s1, "@MissionID");
        ob.MissionID = s1;
        helper.Get(out int s2, "@MaxLevel");
        ob.MaxLevel = s2;
        helper.Get<Valrovel.Model.MilestoneChallenge.MilestoneChallenge.RewardType>(out Valrovel.Model.MilestoneChallenge.MilestoneChallenge.RewardType s3, "@Reward");
        ob.Reward = s3;
        // The List<int> out parameter selects the list form of GetPrimitiveList, where Research
        // and Blueprint get a HashSet from the same call.
        helper.GetPrimitiveList<int>(out List<int> s4, "@EraFundsReward");
        ob.EraFundsReward = s4;
        helper.Get(out int s5, "@FundsReward");
        ob.FundsReward = s5;
        helper.GetPrimitiveList<int>(out List<int> s6, "@EraScienceReward");
        ob.EraScienceReward = s6;
        helper.Get(out int s7, "@ScienceReward");
        ob.ScienceReward = s7;
        // EraScienceReduction holds floats, while the two other era lists hold ints, so the type
        // argument differs even though the call is the same.
        helper.GetPrimitiveList<float>(out List<float> s8, "@EraScienceReduction");
        ob.EraScienceReduction = s8;
        helper.Get(out float s9, "@ScienceCostReduction");
        ob.ScienceCostReduction = s9;
        helper.GetObject<Valrovel.Agency>(o => ob.rivalAgency = o, "@rivalAgency");
        helper.Get(out int s11, "@nodeDistanceLimit");
        ob.nodeDistanceLimit = s11;
        helper.Get(out int s12, "@TurnBuffer");
        ob.TurnBuffer = s12;
        helper.Get(out bool s13, "@ChallengeIsNew");
        ob.ChallengeIsNew = s13;
        helper.Get(out string s14, "@Id");
        ob.Id = s14;
        helper.Get<Valrovel.Model.MilestoneChallenge.MilestoneChallenge.EType>(out Valrovel.Model.MilestoneChallenge.MilestoneChallenge.EType s15, "@Type");
        ob.Type = s15;
        helper.Get(out int s16, "@Level");
        ob.Level = s16;
        helper.Get(out float s17, "@RewardMultiplier");
        ob.RewardMultiplier = s17;
        helper.Get(out int s18, "@MilestoneCount");
        ob.MilestoneCount = s18;
        helper.Get(out int s19, "@RankToAchieve");
        ob.RankToAchieve = s19;
        helper.Get(out int s20, "@TurnLimit");
        ob.TurnLimit = s20;
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.MissionTraining ob, int objectReference)
    {
        // Writes a MissionTraining record. Its two modifier members are nullable floats and go
        // through their own put call.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.PutEnum((int)ob.type, "@type");
        helper.Put(ob.monthBonus, "@monthBonus");
        helper.Put(ob.maxMonths, "@maxMonths");
        helper.Put(ob.months, "@months");
        // The member is float?, so it goes through PutNullable rather than Put, keeping the null
        // case available to the reader.
        helper.PutNullable<float>(ob.monthBonusModifier, "@monthBonusModifier");
        helper.PutNullable<float>(ob.maxMonthsModifier, "@maxMonthsModifier");
        return helper.GetSerializedData();
    }
    static Valrovel.Data.MissionTraining UnserializeImpl_Valrovel_Data_MissionTraining(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.MissionTraining();
        helper.Get<Valrovel.Data.MissionTraining.EType>(out Valrovel.Data.MissionTraining.EType s0, "@type");
        ob.type = s0;
        // monthBonus is a float while maxMonths and months are ints, matching the writer's types
        // for those keys.
        helper.Get(out float s1, "@monthBonus");
        ob.monthBonus = s1;
        helper.Get(out int s2, "@maxMonths");
        ob.maxMonths = s2;
        helper.Get(out int s3, "@months");
        ob.months = s3;
        // GetNullable returns the float? directly, so the assignment happens on this line rather
        // than through an out parameter.
        ob.monthBonusModifier = helper.GetNullable<float>("@monthBonusModifier");
        ob.maxMonthsModifier = helper.GetNullable<float>("@maxMonthsModifier");
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Model.GameCreditData.GameCreditData ob, int objectReference)
    {
        // Writes a GameCreditData record: one text string between two enums, each enum stored by
        // its int value.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.PutEnum((int)ob.objectType, "@objectType");
        helper.Put(ob.text, "@text");
        helper.PutEnum((int)ob.style, "@style");
        return helper.GetSerializedData();
    }
    static Valrovel.Model.GameCreditData.GameCreditData UnserializeImpl_Valrovel_Model_GameCreditData_GameCreditData(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Model.GameCreditData.GameCreditData();
        // objectType and style each come back through the generic enum read, so both enums'
        // numbering is part of the stored format.
        helper.Get<Valrovel.Model.GameCreditData.GameCreditData.EObjectType>(out Valrovel.Model.GameCreditData.GameCreditData.EObjectType s0, "@objectType");
        ob.objectType = s0;
        helper.Get(out string s1, "@text");
        ob.text = s1;
        helper.Get<Valrovel.Model.GameCreditData.GameCreditData.EStyle>(out Valrovel.Model.GameCreditData.GameCreditData.EStyle s2, "@style");
        ob.style = s2;
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.MissionEvent ob, int objectReference)
    {
        // Writes a MissionEvent, with three MissionResource arrays that are written separately
        // under their own keys.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.Put(ob.name, "@name");
        helper.Put(ob.description, "@description");
        helper.PutEnum((int)ob.eventAttribute, "@eventAttribute");
        helper.PutEnum((int)ob.screenEffectType, "@screenEffectType");
        // The module id array is passed as object[] for the object-array Put overload, and the
        // reader gets it back as a string[].
        object[] temp0 = ob.validModuleIds;
        helper.Put(temp0, "@validModuleIds");
        // The module type enum array uses the fast-array call, matching GetFastArray in the
        // reader.
        helper.PutFastArray<Valrovel.Data.Payload.Module.EType>(ob.validModuleTypes, "@validModuleTypes");
        helper.Put(ob.weight, "@weight");
        helper.Put(ob.unique, "@unique");
        helper.Put(ob.allowActionFailure, "@allowActionFailure");
        // resistCost, inputChanges and outputChanges share the element type but are independent
        // arrays, and each is written whole.
        helper.PutObjectArray<Valrovel.Data.MissionResource>(ob.resistCost, "@resistCost");
        helper.PutObjectArray<Valrovel.Data.MissionResource>(ob.inputChanges, "@inputChanges");
        helper.PutObjectArray<Valrovel.Data.MissionResource>(ob.outputChanges, "@outputChanges");
        return helper.GetSerializedData();
    }
    static Valrovel.Data.MissionEvent UnserializeImpl_Valrovel_Data_MissionEvent(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.MissionEvent();
        helper.Get(out string s0, "@name");
        ob.name = s0;
        helper.Get(out string s1, "@description");
        ob.description = s1;
        helper.Get<Valrovel.Data.MissionEvent.EAttribute>(out Valrovel.Data.MissionEvent.EAttribute s2, "@eventAttribute");
        ob.eventAttribute = s2;
        helper.Get<Valrovel.Data.MissionEvent.EScreenEffectType>(out Valrovel.Data.MissionEvent.EScreenEffectType s3, "@screenEffectType");
        ob.screenEffectType = s3;
        helper.Get<string>(out string[] s4, "@validModuleIds");
        ob.validModuleIds = s4;
        helper.GetFastArray<Valrovel.Data.Payload.Module.EType>(out Valrovel.Data.Payload.Module.EType[] s5, "@validModuleTypes");
        ob.validModuleTypes = s5;
        helper.Get(out float s6, "@weight");
        ob.weight = s6;
        helper.Get(out bool s7, "@unique");
        ob.unique = s7;
        helper.Get(out bool s8, "@allowActionFailure");
        ob.allowActionFailure = s8;
        ob.resistCost = helper.GetObjectArray<Valrovel.Data.MissionResource>("@resistCost");
        ob.inputChanges = helper.GetObjectArray<Valrovel.Data.MissionResource>("@inputChanges");
        ob.outputChanges = helper.GetObjectArray<Valrovel.Data.MissionResource>("@outputChanges");
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.MissionRule ob, int objectReference)
    {
        // Writes a MissionRule. Each use flag and its limit are stored separately, and every limit
        // is written whether or not its flag is set.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.Put(ob.id, "@id");
        helper.Put(ob.useMaxPowerActionsInput, "@useMaxPowerActionsInput");
        helper.Put(ob.maxPowerActionsInput, "@maxPowerActionsInput");
        helper.Put(ob.useMaxPowerActionsOutput, "@useMaxPowerActionsOutput");
        helper.Put(ob.maxPowerActionsOutput, "@maxPowerActionsOutput");
        helper.Put(ob.useMaxPowerActionsTotal, "@useMaxPowerActionsTotal");
        helper.Put(ob.maxPowerActionsTotal, "@maxPowerActionsTotal");
        // Each resource modifier goes to the helper as an object element of the array.
        helper.PutObjectArray<Valrovel.Data.MissionResourceModifier>(ob.resourceModifiers, "@resourceModifiers");
        return helper.GetSerializedData();
    }
    static Valrovel.Data.MissionRule UnserializeImpl_Valrovel_Data_MissionRule(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.MissionRule();
        helper.Get(out string s0, "@id");
        ob.id = s0;
        // Every flag and every limit is read back, so a limit keeps its stored value even when its
        // flag is false.
        helper.Get(out bool s1, "@useMaxPowerActionsInput");
        ob.useMaxPowerActionsInput = s1;
        helper.Get(out int s2, "@maxPowerActionsInput");
        ob.maxPowerActionsInput = s2;
        helper.Get(out bool s3, "@useMaxPowerActionsOutput");
        ob.useMaxPowerActionsOutput = s3;
        helper.Get(out int s4, "@maxPowerActionsOutput");
        ob.maxPowerActionsOutput = s4;
        helper.Get(out bool s5, "@useMaxPowerActionsTotal");
        ob.useMaxPowerActionsTotal = s5;
        helper.Get(out int s6, "@maxPowerActionsTotal");
        ob.maxPowerActionsTotal = s6;
        ob.resourceModifiers = helper.GetObjectArray<Valrovel.Data.MissionResourceModifier>("@resourceModifiers");
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Installation ob, int objectReference)
    {
        // Writes an Installation: its id, one nested data object, a string array and an array of
        // localisation records.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.Put(ob.id, "@id");
        // The nested data member is handed to the helper whole under its own key.
        helper.PutObject<Valrovel.Installation.Data>(ob.data, "@data");
        // The dependencies are passed as object[], and the reader gets them back as a string[].
        object[] temp0 = ob.milestoneDependencies;
        helper.Put(temp0, "@milestoneDependencies");
        helper.PutObjectArray<Valrovel.Installation.Localisations>(ob.localisations, "@localisations");
        return helper.GetSerializedData();
    }
    static Valrovel.Installation UnserializeImpl_Valrovel_Installation(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Installation();
        helper.Get(out string s0, "@id");
        ob.id = s0;
        helper.GetObject<Valrovel.Installation.Data>(o => ob.data = o, "@data");
        helper.Get<string>(out string[] s2, "@milestoneDependencies");
        ob.milestoneDependencies = s2;
        ob.localisations = helper.GetObjectArray<Valrovel.Installation.Localisations>("@localisations");
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.Milestone ob, int objectReference)
    {
        // Writes a Milestone; its location is a PlanetaryBody enum stored by its int value.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.Put(ob.id, "@id");
        helper.PutEnum((int)ob.location, "@location");
        helper.Put(ob.difficulty, "@difficulty");
        object[] temp0 = ob.spacepediaIDs;
        helper.Put(temp0, "@spacepediaIDs");
        return helper.GetSerializedData();
    }
    static Valrovel.Data.Milestone UnserializeImpl_Valrovel_Data_Milestone(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.Milestone();
        helper.Get(out string s0, "@id");
        ob.id = s0;
        // The stored int is turned back into a PlanetaryBody, so that enum's numbering is part of
        // the format.
        helper.Get<Valrovel.Data.PlanetaryBody>(out Valrovel.Data.PlanetaryBody s1, "@location");
        ob.location = s1;
        helper.Get(out int s2, "@difficulty");
        ob.difficulty = s2;
        helper.Get<string>(out string[] s3, "@spacepediaIDs");
        ob.spacepediaIDs = s3;
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.EventPack ob, int objectReference)
    {
        // Writes an EventPack, which is only an id and its event list.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.Put(ob.id, "@id");
        // The event list is passed whole as one object, not through the object-array call used for
        // arrays elsewhere in this class.
        helper.PutObject<List<Valrovel.Data.Event>>(ob.events, "@events");
        return helper.GetSerializedData();
    }
    static Valrovel.Data.EventPack UnserializeImpl_Valrovel_Data_EventPack(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.EventPack();
        helper.Get(out string s0, "@id");
        ob.id = s0;
        helper.GetObject<List<Valrovel.Data.Event>>(o => ob.events = o, "@events");
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.HistoricalEvent ob, int objectReference)
    {
        // Writes a HistoricalEvent; both the type and the agency are enums stored by their int
        // values.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.PutEnum((int)ob.type, "@type");
        // agency here is an Agency.Type enum, so only that number is stored, not an Agency object
        // as in ConstructionTrait or MilestoneChallenge.
        helper.PutEnum((int)ob.agency, "@agency");
        // The date is written whole as a nested Date object.
        helper.PutObject<Valrovel.Data.Date>(ob.date, "@date");
        return helper.GetSerializedData();
    }
    static Valrovel.Data.HistoricalEvent UnserializeImpl_Valrovel_Data_HistoricalEvent(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.HistoricalEvent();
        helper.Get<Valrovel.Data.HistoricalEvent.EType>(out Valrovel.Data.HistoricalEvent.EType s0, "@type");
        ob.type = s0;
        helper.Get<Valrovel.Agency.Type>(out Valrovel.Agency.Type s1, "@agency");
        ob.agency = s1;
        helper.GetObject<Valrovel.Data.Date>(o => ob.date = o, "@date");
        return ob;
    }

    static byte[] SerializeImpl(Valrovel.Data.Payload.Module ob, int objectReference)
    {
        // Writes a Payload Module and its MissionAction array.
        var helper = BinarySerializerHelper.Get(objectReference);
        helper.Put(ob.id, "@id");
        // The module type is the same EType that MissionEvent stores in validModuleTypes.
        // Renumbering that enum changes what the stored numbers mean in both records.
        helper.PutEnum((int)ob.type, "@type");
        helper.Put(ob.rating, "@rating");
        helper.Put(ob.isHiddenAtStart, "@isHiddenAtStart");
        helper.PutObjectArray<Valrovel.Data.MissionAction>(ob.actions, "@actions");
        return helper.GetSerializedData();
    }
    static Valrovel.Data.Payload.Module UnserializeImpl_Valrovel_Data_Payload_Module(byte[] data)
    {
        var helper = BinarySerializerHelper.Get(data);
        var ob = new Valrovel.Data.Payload.Module();
        helper.Get(out string s0, "@id");
        ob.id = s0;
        helper.Get<Valrovel.Data.Payload.Module.EType>(out Valrovel.Data.Payload.Module.EType s1, "@type");
        ob.type = s1;
        helper.Get(out int s2, "@rating");
        ob.rating = s2;
        helper.Get(out bool s3, "@isHiddenAtStart");
        ob.isHiddenAtStart = s3;
        // The actions array is assigned directly from the returned value, like the other object
        // arrays in this class.
        ob.actions = helper.GetObjectArray<Valrovel.Data.MissionAction>("@actions");
        return ob;
    }
}
