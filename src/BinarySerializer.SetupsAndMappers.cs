/*
 * Converts a set of game data, setup and mapper types to and from byte arrays. Most types get a
 * static SerializeImpl overload paired with an UnserializeImpl_ method named after the type's full
 * path. Each writer gets a BinarySerializerHelper bound to the caller's object reference, stores
 * each field under a key made of "@" plus the field name, and returns the helper's bytes. Each
 * reader binds a helper to the byte array, builds a fresh instance with the parameterless
 * constructor and pulls the same keys back. A new field survives a round trip only if it gets a
 * matching Put and Get under an identical key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class BinarySerializer : MonoBehaviour
{
	/// <summary>
	/// Enum fields are cast to int for PutEnum, so the stored form is the enum's numeric value, and
	/// renumbering type or qualifier would change what earlier bytes decode to.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.TechTrees.Runtime.EraCompletionReward ob, int objectReference)
	{
		// The helper is obtained from objectReference, which this method does not otherwise use;
		// the Put calls below accumulate in it until GetSerializedData produces the bytes.
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put (ob.id, "@id");
		s.Put (ob.era, "@era");
		s.PutEnum ((int)ob.type, "@type");
		s.PutEnum ((int)ob.qualifier, "@qualifier");
		return s.GetSerializedData ();
	}

	/// <summary>
	/// Reads back the four keys written by the overload above, into a newly constructed instance.
	/// </summary>
	static global::Valrovel.TechTrees.Runtime.EraCompletionReward UnserializeImpl_Valrovel_TechTrees_Runtime_EraCompletionReward (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.TechTrees.Runtime.EraCompletionReward ();
		s.Get (out ob.id, "@id");
		s.Get (out ob.era, "@era");
		// Enum fields are passed straight to Get as out arguments, so turning the stored int back
		// into the enum type is left to the Get overload chosen for that field's type.
		s.Get (out ob.type, "@type");
		s.Get (out ob.qualifier, "@qualifier");
		return ob;
	}

	/// <summary>
	/// The two resource arrays and customEvents go through PutObjectArray with their element type
	/// named explicitly, while the single eventMapper goes through PutObject.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.MissionAction ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put (ob.name, "@name");
		s.Put (ob.excludeFromCustomResources, "@excludeFromCustomResources");
		s.PutObjectArray<global::Valrovel.Data.MissionResource> (ob.resourcesFrom, "@resourcesFrom");
		s.PutObjectArray<global::Valrovel.Data.MissionResource> (ob.resourcesTo, "@resourcesTo");
		s.PutObject<Valrovel.Data.MissionAction.EventMapper> (ob.eventMapper, "@eventMapper");
		s.PutObjectArray<global::Valrovel.Data.MissionEvent> (ob.customEvents, "@customEvents");
		return s.GetSerializedData ();
	}

	/// <summary>
	/// Arrays come back as return values of GetObjectArray and are assigned at once, whereas
	/// eventMapper is delivered through a callback.
	/// </summary>
	static global::Valrovel.Data.MissionAction UnserializeImpl_Valrovel_Data_MissionAction (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.MissionAction ();
		s.Get (out ob.name, "@name");
		s.Get (out ob.excludeFromCustomResources, "@excludeFromCustomResources");
		ob.resourcesFrom = s.GetObjectArray<Valrovel.Data.MissionResource> ("@resourcesFrom");
		ob.resourcesTo = s.GetObjectArray<Valrovel.Data.MissionResource> ("@resourcesTo");
		// GetObject hands the decoded value to the lambda instead of returning it, so
		// ob.eventMapper is set when the helper invokes the callback, not by this statement
		// itself; the lambda captures ob, which therefore has to exist before any Get call.
		s.GetObject<Valrovel.Data.MissionAction.EventMapper> (o => ob.eventMapper = o, "@eventMapper");
		ob.customEvents = s.GetObjectArray<Valrovel.Data.MissionEvent> ("@customEvents");
		return ob;
	}

	/// <summary>
	/// Stores both agency enums as ints plus the rating; nothing here orders or checks the pair, so
	/// agency1 and agency2 round-trip exactly as given, even when equal.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.Scenario.DiplomacySetup ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutEnum ((int)ob.agency1, "@agency1");
		s.PutEnum ((int)ob.agency2, "@agency2");
		s.Put (ob.rating, "@rating");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Scenario.DiplomacySetup UnserializeImpl_Valrovel_Data_Scenario_DiplomacySetup (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Scenario.DiplomacySetup ();
		s.Get (out ob.agency1, "@agency1");
		s.Get (out ob.agency2, "@agency2");
		s.Get (out ob.rating, "@rating");
		return ob;
	}

	/// <summary>
	/// AgencySetup mixes every encoding used in this class: enums as ints, plain values, a nested
	/// object, primitive arrays, and generic lists written whole.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.Scenario.AgencySetup ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutEnum ((int)ob.type, "@type");
		s.Put (ob.isActive, "@isActive");
		s.Put (ob.orderIndex, "@orderIndex");
		s.Put (ob.availableToPlayer, "@availableToPlayer");
		s.PutObject<Valrovel.Data.AgencyBehaviour> (ob.behaviour, "@behaviour");
		// completedResearch, milestones and initialEventMemory are read back with string as
		// element type; C# array covariance lets a string array be passed as object[] with a
		// reference conversion, choosing the object[] Put overload.
		s.Put ((object[])ob.completedResearch, "@completedResearch");
		// plots is read back with bool as element type, and an array of a value type has no
		// conversion to object[], so it is passed as System.Array, which selects a different Put
		// overload from the string arrays.
		s.Put ((System.Array)ob.plots, "@plots");
		// Lists are not flattened like the arrays: each is handed to PutObject as one value typed
		// with its full generic List type, and read back the same way.
		s.PutObject<System.Collections.Generic.List<global::Valrovel.Data.Scenario.BuildingSetup>> (ob.buildings, "@buildings");
		s.Put ((object[])ob.milestones, "@milestones");
		s.Put (ob.funds, "@funds");
		s.Put (ob.support, "@support");
		s.Put ((object[])ob.initialEventMemory, "@initialEventMemory");
		s.PutObject<System.Collections.Generic.List<global::Valrovel.Data.Scenario.ContractorSetup>> (ob.contractorFavour, "@contractorFavour");
		s.PutObject<System.Collections.Generic.List<global::Valrovel.Data.FundingTier>> (ob.fundingTiers, "@fundingTiers");
		s.Put (ob.baseLayout, "@baseLayout");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Scenario.AgencySetup UnserializeImpl_Valrovel_Data_Scenario_AgencySetup (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Scenario.AgencySetup ();
		s.Get (out ob.type, "@type");
		s.Get (out ob.isActive, "@isActive");
		s.Get (out ob.orderIndex, "@orderIndex");
		s.Get (out ob.availableToPlayer, "@availableToPlayer");
		s.GetObject<Valrovel.Data.AgencyBehaviour> (o => ob.behaviour = o, "@behaviour");
		// The explicit <string> and <bool> type arguments on these Get calls have to match the
		// element types of the arrays the writer passed through its casts.
		s.Get<string> (out ob.completedResearch, "@completedResearch");
		s.Get<bool> (out ob.plots, "@plots");
		// As with behaviour, buildings, contractorFavour and fundingTiers are assigned inside
		// callbacks, so the assignment happens whenever the helper invokes them.
		s.GetObject<System.Collections.Generic.List<global::Valrovel.Data.Scenario.BuildingSetup>> (o => ob.buildings = o, "@buildings");
		s.Get<string> (out ob.milestones, "@milestones");
		s.Get (out ob.funds, "@funds");
		s.Get (out ob.support, "@support");
		s.Get<string> (out ob.initialEventMemory, "@initialEventMemory");
		s.GetObject<System.Collections.Generic.List<global::Valrovel.Data.Scenario.ContractorSetup>> (o => ob.contractorFavour = o, "@contractorFavour");
		s.GetObject<System.Collections.Generic.List<global::Valrovel.Data.FundingTier>> (o => ob.fundingTiers = o, "@fundingTiers");
		s.Get (out ob.baseLayout, "@baseLayout");
		return ob;
	}

	/// <summary>
	/// Two values only: the effect type as an int and its value.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.Contractor.Effect ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutEnum ((int)ob.effectType, "@effectType");
		s.Put (ob.value, "@value");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Contractor.Effect UnserializeImpl_Valrovel_Data_Contractor_Effect (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Contractor.Effect ();
		s.Get (out ob.effectType, "@effectType");
		s.Get (out ob.value, "@value");
		return ob;
	}

	/// <summary>
	/// Writes the three custom names as plain values, then agencyTraits and diplomacySetups as
	/// object arrays.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.Scenario.AgencySetup.CustomData ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put (ob.customAgencyName, "@customAgencyName");
		s.Put (ob.customSpriteName, "@customSpriteName");
		s.Put (ob.customBaseName, "@customBaseName");
		s.PutObjectArray<global::Valrovel.Data.AgencyTrait> (ob.agencyTraits, "@agencyTraits");
		s.PutObjectArray<global::Valrovel.Data.Scenario.DiplomacySetup> (ob.diplomacySetups, "@diplomacySetups");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Scenario.AgencySetup.CustomData UnserializeImpl_Valrovel_Data_Scenario_AgencySetup_CustomData (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Scenario.AgencySetup.CustomData ();
		s.Get (out ob.customAgencyName, "@customAgencyName");
		s.Get (out ob.customSpriteName, "@customSpriteName");
		s.Get (out ob.customBaseName, "@customBaseName");
		ob.agencyTraits = s.GetObjectArray<Valrovel.Data.AgencyTrait> ("@agencyTraits");
		ob.diplomacySetups = s.GetObjectArray<Valrovel.Data.Scenario.DiplomacySetup> ("@diplomacySetups");
		return ob;
	}

	/// <summary>
	/// Unlike DiplomacySetup, which stores agencies as enum ints, this type holds Agency objects
	/// and passes them to PutObject; the leading-underscore field _statusPoints is stored directly
	/// under its own name.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.Diplomacy ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutObject<Valrovel.Agency> (ob.agencyA, "@agencyA");
		s.PutObject<Valrovel.Agency> (ob.agencyB, "@agencyB");
		s.Put (ob._statusPoints, "@_statusPoints");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Diplomacy UnserializeImpl_Valrovel_Data_Diplomacy (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Diplomacy ();
		// Both agencies are set through callbacks, so ob.agencyA and ob.agencyB hold decoded
		// values only once the helper has invoked those lambdas.
		s.GetObject<Valrovel.Agency> (o => ob.agencyA = o, "@agencyA");
		s.GetObject<Valrovel.Agency> (o => ob.agencyB = o, "@agencyB");
		s.Get (out ob._statusPoints, "@_statusPoints");
		return ob;
	}

	static byte[] SerializeImpl (Valrovel.View.NetMessages.EventOccurance ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutObject<Valrovel.Data.Event> (ob.@event, "@event");
		s.PutObject<Valrovel.Data.Event.Context> (ob.@context, "@context");
		return s.GetSerializedData ();
	}

	static global::Valrovel.View.NetMessages.EventOccurance UnserializeImpl_Valrovel_View_NetMessages_EventOccurance (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.View.NetMessages.EventOccurance ();
		s.GetObject<Valrovel.Data.Event> (o => ob.@event = o, "@event");
		s.GetObject<Valrovel.Data.Event.Context> (o => ob.@context = o, "@context");
		return ob;
	}

	/// <summary>
	/// Writes Agency as an object, Type as an int, seven fields as plain values, and Values as an
	/// object array whose elements may be of any type.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Control.GameEventLog.GameEvent ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutObject<Valrovel.Agency> (ob.Agency, "@Agency");
		s.PutEnum ((int)ob.Type, "@Type");
		s.Put (ob.Id, "@Id");
		s.Put (ob.Turn, "@Turn");
		s.Put (ob.Tag, "@Tag");
		s.Put (ob.Important, "@Important");
		s.Put (ob.BypassOccurred, "@BypassOccurred");
		s.Put (ob.AffectsPlayerMilestoneMission, "@AffectsPlayerMilestoneMission");
		s.Put (ob.MissionIdRankLookup, "@MissionIdRankLookup");
		s.PutObjectArray<object> (ob.Values, "@Values");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Control.GameEventLog.GameEvent UnserializeImpl_Valrovel_Control_GameEventLog_GameEvent (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Control.GameEventLog.GameEvent ();
		// Agency arrives through a callback, while the seven plain fields and Type are filled
		// directly through out arguments.
		s.GetObject<Valrovel.Agency> (o => ob.Agency = o, "@Agency");
		s.Get (out ob.Type, "@Type");
		s.Get (out ob.Id, "@Id");
		s.Get (out ob.Turn, "@Turn");
		s.Get (out ob.Tag, "@Tag");
		s.Get (out ob.Important, "@Important");
		s.Get (out ob.BypassOccurred, "@BypassOccurred");
		s.Get (out ob.AffectsPlayerMilestoneMission, "@AffectsPlayerMilestoneMission");
		s.Get (out ob.MissionIdRankLookup, "@MissionIdRankLookup");
		// GetObjectArray<object> returns the array directly, so Values is set at this statement,
		// unlike Agency.
		ob.Values = s.GetObjectArray<object> ("@Values");
		return ob;
	}

	/// <summary>
	/// All four typed value slots are written regardless of type, so an entry keeps whichever of
	/// stringValue, intValue, floatValue and boolValue it holds, unused ones included.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.GameStats.Entry ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put (ob.context, "@context");
		s.Put (ob.id, "@id");
		s.PutEnum ((int)ob.type, "@type");
		s.Put (ob.stringValue, "@stringValue");
		s.Put (ob.intValue, "@intValue");
		s.Put (ob.floatValue, "@floatValue");
		s.Put (ob.boolValue, "@boolValue");
		return s.GetSerializedData ();
	}

	static global::Valrovel.GameStats.Entry UnserializeImpl_Valrovel_GameStats_Entry (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.GameStats.Entry ();
		s.Get (out ob.context, "@context");
		s.Get (out ob.id, "@id");
		s.Get (out ob.type, "@type");
		s.Get (out ob.stringValue, "@stringValue");
		s.Get (out ob.intValue, "@intValue");
		s.Get (out ob.floatValue, "@floatValue");
		s.Get (out ob.boolValue, "@boolValue");
		return ob;
	}

	static byte[] SerializeImpl (Valrovel.Data.Rules.Blocker.CostMapper ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutEnum ((int)ob.catergory, "@catergory");
		s.Put (ob.cost, "@cost");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Rules.Blocker.CostMapper UnserializeImpl_Valrovel_Data_Rules_Blocker_CostMapper (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Rules.Blocker.CostMapper ();
		s.Get (out ob.catergory, "@catergory");
		s.Get (out ob.cost, "@cost");
		return ob;
	}

	/// <summary>
	/// The agency goes out as an enum int and its traits as one List object through PutObject.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.Rules.AgencyTraitsMapper ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutEnum ((int)ob.agency, "@agency");
		s.PutObject<System.Collections.Generic.List<global::Valrovel.Data.AgencyTrait>> (ob.traits, "@traits");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Rules.AgencyTraitsMapper UnserializeImpl_Valrovel_Data_Rules_AgencyTraitsMapper (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Rules.AgencyTraitsMapper ();
		s.Get (out ob.agency, "@agency");
		s.GetObject<System.Collections.Generic.List<global::Valrovel.Data.AgencyTrait>> (o => ob.traits = o, "@traits");
		return ob;
	}

	/// <summary>
	/// startMonth is the only enum here and is stored as an int; startYear, turnSpan,
	/// suboptimalEdge and repeatPeriod are plain values.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.MissionTemplate.LaunchWindow ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put (ob.startYear, "@startYear");
		s.PutEnum ((int)ob.startMonth, "@startMonth");
		s.Put (ob.turnSpan, "@turnSpan");
		s.Put (ob.suboptimalEdge, "@suboptimalEdge");
		s.Put (ob.repeatPeriod, "@repeatPeriod");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.MissionTemplate.LaunchWindow UnserializeImpl_Valrovel_Data_MissionTemplate_LaunchWindow (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.MissionTemplate.LaunchWindow ();
		s.Get (out ob.startYear, "@startYear");
		s.Get (out ob.startMonth, "@startMonth");
		s.Get (out ob.turnSpan, "@turnSpan");
		s.Get (out ob.suboptimalEdge, "@suboptimalEdge");
		s.Get (out ob.repeatPeriod, "@repeatPeriod");
		return ob;
	}

	/// <summary>
	/// A bonus type as an int and its value, read back under the same two keys.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.Rules.Launch.LaunchReliabilityBonusMapper ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutEnum ((int)ob.type, "@type");
		s.Put (ob.value, "@value");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Rules.Launch.LaunchReliabilityBonusMapper UnserializeImpl_Valrovel_Data_Rules_Launch_LaunchReliabilityBonusMapper (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Rules.Launch.LaunchReliabilityBonusMapper ();
		s.Get (out ob.type, "@type");
		s.Get (out ob.value, "@value");
		return ob;
	}

	/// <summary>
	/// Each of the positive and negative sides is stored as an enum int followed by its value,
	/// after the rule's own type.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.Rules.RequestMissionTypeRules.RuleMapping ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutEnum ((int)ob.type, "@type");
		s.PutEnum ((int)ob.positiveValueType, "@positiveValueType");
		s.Put (ob.positiveValue, "@positiveValue");
		s.PutEnum ((int)ob.negativeValueType, "@negativeValueType");
		s.Put (ob.negativeValue, "@negativeValue");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Rules.RequestMissionTypeRules.RuleMapping UnserializeImpl_Valrovel_Data_Rules_RequestMissionTypeRules_RuleMapping (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Rules.RequestMissionTypeRules.RuleMapping ();
		s.Get (out ob.type, "@type");
		s.Get (out ob.positiveValueType, "@positiveValueType");
		s.Get (out ob.positiveValue, "@positiveValue");
		s.Get (out ob.negativeValueType, "@negativeValueType");
		s.Get (out ob.negativeValue, "@negativeValue");
		return ob;
	}

	/// <summary>
	/// _appliedPercentage and appliedPercentage are written under separate keys, so the bytes carry
	/// both values side by side.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Data.Rules.DiplomaticEffects.AppliedEffect ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutEnum ((int)ob.effect, "@effect");
		s.Put (ob._appliedPercentage, "@_appliedPercentage");
		s.Put (ob.appliedPercentage, "@appliedPercentage");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.Rules.DiplomaticEffects.AppliedEffect UnserializeImpl_Valrovel_Data_Rules_DiplomaticEffects_AppliedEffect (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.Rules.DiplomaticEffects.AppliedEffect ();
		s.Get (out ob.effect, "@effect");
		s.Get (out ob._appliedPercentage, "@_appliedPercentage");
		// An out argument must be a variable, not a property, so the value is read into a local
		// float and assigned afterwards; this assignment comes after _appliedPercentage has
		// already been restored.
		s.Get (out float appliedPercentage, "@appliedPercentage"); ob.appliedPercentage = appliedPercentage;
		return ob;
	}

	static byte[] SerializeImpl (Valrovel.Data.MarsReadiness.Expertise ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put (ob.value, "@value");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.MarsReadiness.Expertise UnserializeImpl_Valrovel_Data_MarsReadiness_Expertise (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.MarsReadiness.Expertise ();
		s.Get (out ob.value, "@value");
		return ob;
	}

	static byte[] SerializeImpl (Valrovel.Data.MarsReadiness.Preparation ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put (ob.value, "@value");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Data.MarsReadiness.Preparation UnserializeImpl_Valrovel_Data_MarsReadiness_Preparation (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Data.MarsReadiness.Preparation ();
		s.Get (out ob.value, "@value");
		return ob;
	}

	/// <summary>
	/// ids is read back with string as element type and passed as object[] through array
	/// covariance, like the string arrays in AgencySetup.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Model.PayloadVariation.PayloadVariant.Modules ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put ((object[])ob.ids, "@ids");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Model.PayloadVariation.PayloadVariant.Modules UnserializeImpl_Valrovel_Model_PayloadVariation_PayloadVariant_Modules (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Model.PayloadVariation.PayloadVariant.Modules ();
		s.Get<string> (out ob.ids, "@ids");
		return ob;
	}

	static byte[] SerializeImpl (IntVector2 ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put (ob.x, "@x");
		s.Put (ob.y, "@y");
		return s.GetSerializedData ();
	}

	/// <summary>
	/// Because ob is a local variable, passing its x and y fields as out arguments works whether
	/// IntVector2 is a class or a struct.
	/// </summary>
	static global::IntVector2 UnserializeImpl_IntVector2 (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::IntVector2 ();
		s.Get (out ob.x, "@x");
		s.Get (out ob.y, "@y");
		return ob;
	}

	/// <summary>
	/// Type and Polarity are both enums stored as ints; Value is stored as a plain value.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.Model.ConstructionTraits.ConstructionTraitEffect ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.PutEnum ((int)ob.Type, "@Type");
		s.PutEnum ((int)ob.Polarity, "@Polarity");
		s.Put (ob.Value, "@Value");
		return s.GetSerializedData ();
	}

	static global::Valrovel.Model.ConstructionTraits.ConstructionTraitEffect UnserializeImpl_Valrovel_Model_ConstructionTraits_ConstructionTraitEffect (byte[] data)
	{
		var s = BinarySerializerHelper.Get (data);
		var ob = new global::Valrovel.Model.ConstructionTraits.ConstructionTraitEffect ();
		s.Get (out ob.Type, "@Type");
		s.Get (out ob.Polarity, "@Polarity");
		s.Get (out ob.Value, "@Value");
		return ob;
	}

	/// <summary>
	/// Writes the AI's milestone progress index, its target list, two action lists, five
	/// string-keyed action lookups, four current-action slots, then State and the Mars readiness
	/// target.
	/// </summary>
	static byte[] SerializeImpl (Valrovel.AIStrategy ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get (objectReference);
		s.Put (ob.currentMilestoneIndex, "@currentMilestoneIndex");
		// Each list and dictionary below is handed to PutObject as one value typed with its full
		// generic type, not written element by element here.
		s.PutObject<System.Collections.Generic.List<global::Valrovel.Data.MissionTemplate>> (ob.milestoneTargets, "@milestoneTargets");
		s.PutObject<System.Collections.Generic.List<global::Valrovel.AIStrategy.AIAction>> (ob.actionList, "@actionList");
		s.PutObject<System.Collections.Generic.List<global::Valrovel.AIStrategy.AIAction>> (ob.actionsToRemoveList, "@actionsToRemoveList");
		// The five lookups share the Dictionary<string, AIAction> shape and differ only by field
		// and key, so swapping two keys would swap their contents on read.
		s.PutObject<System.Collections.Generic.Dictionary<System.String, global::Valrovel.AIStrategy.AIAction>> (ob.actionLookup, "@actionLookup");
		s.PutObject<System.Collections.Generic.Dictionary<System.String, global::Valrovel.AIStrategy.AIAction>> (ob.researchActionLookup, "@researchActionLookup");
		s.PutObject<System.Collections.Generic.Dictionary<System.String, global::Valrovel.AIStrategy.AIAction>> (ob.missionActionLookup, "@missionActionLookup");
		s.PutObject<System.Collections.Generic.Dictionary<System.String, global::Valrovel.AIStrategy.AIAction>> (ob.buildingActionLookup, "@buildingActionLookup");
		s.PutObject<System.Collections.Generic.Dictionary<System.String, global::Valrovel.AIStrategy.AIAction>> (ob.crewActionLookup, "@crewActionLookup");
		// Each current action is a single AIAction passed to PutObject on its own key.
		s.PutObject<global::Valrovel.AIStrategy.AIAction> (ob.currentResearchAction, "@currentResearchAction");
		s.PutObject<global::Valrovel.AIStrategy.AIAction> (ob.currentMissionAction, "@currentMissionAction");
		s.PutObject<global::Valrovel.AIStrategy.AIAction> (ob.currentBuildingAction, "@currentBuildingAction");
		s.PutObject<global::Valrovel.AIStrategy.AIAction> (ob.currentCrewAction, "@currentCrewAction");
		// State is an enum stored as an int, so its numbering fixes how saved bytes decode.
		s.PutEnum ((int)ob.State, "@State");
		s.Put (ob.MarsReadinessTargetPercentage, "@MarsReadinessTargetPercentage");
		return s.GetSerializedData ();
	}
}
