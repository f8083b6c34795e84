/*
 * Shared static state plus per-type writers and readers for a binary serializer. Each
 * SerializeImpl overload gets a BinarySerializerHelper from an int object reference, writes each
 * field under its name with an "@" prefix, and returns the helper's bytes. Each matching
 * UnserializeImpl_ method builds a helper over a byte array, creates a new instance and reads the
 * fields back by the same keys. Object members use PutObject/GetObject or the object-array calls,
 * enums are stored as ints, int and enum arrays use the fast-array calls, and the remaining
 * scalars and arrays use Put/Get. The static dictionaries and counters are shared by every
 * instance of the class.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using System.Reflection.Emit;
using Valrovel;
using Valrovel.Control;
using Valrovel.View;
using static Valrovel.Data;
using Valrovel.Model;
using static Valrovel.View.NetMessages;
using static Valrovel.Data.Payload;
using Valrovel.TechTrees.Runtime;
using Valrovel.Model.ConstructionTraits;
using Valrovel.Model.Modifiers;
using static Valrovel.View.MissionGameplaySimulation;
using Threshold = Valrovel.Data.Threshold;
using static Valrovel.AIStrategy;
using Vector2Int = IntVector2;
using Event = Valrovel.Data.Event;


public partial class BinarySerializer : MonoBehaviour
{
    /// <summary>
    /// These three caches map a Type to a MethodInfo, so a method found through reflection can be
    /// kept for later calls. Because they are static, every instance and every call shares the same
    /// entries, and the entries last as long as the process does.
    /// </summary>
    private static IDictionary<Type, MethodInfo> serializeMethodCache = new Dictionary<Type, MethodInfo>();
    private static IDictionary<Type, MethodInfo> unserializeMethodCache = new Dictionary<Type, MethodInfo>();
    private static IDictionary<Type, MethodInfo> objectMethod = new Dictionary<Type, MethodInfo>();

    // Cached serialized objects and strings for quick reuse. 
    private static IDictionary<object, byte[]> objectSerializationCache = new Dictionary<object, byte[]>();  
    /// <summary>
    /// Both maps are keyed by the string's value. The default string comparer is ordinal, so two
    /// equal strings from different instances hit the same entry. One map stores an int for each
    /// string and the other stores a byte array, so looking a string up in one tells nothing about
    /// the other.
    /// </summary>
    private static Dictionary<string, int> stringSerializationCache = new Dictionary<string, int>();
    private static Dictionary<string, byte[]> stringSerializationCacheBytes = new Dictionary<string, byte[]>();

    // Unserialization cache of objects by a reference id.
    private static IDictionary<int, object> objectUnserializeCache = new Dictionary<int, object>();
    // Unserialization cache of strings by a reference id.
    private static IDictionary<int, string> stringUnserializeCache = new Dictionary<int, string>();

    // Dictionary used in type resolution.
    private static IDictionary<string, Type> typeLookup = new Dictionary<string, Type>();  

    // Reference counts.
    private static int objectReferenceCount = 0;
    /// <summary>
    /// These counters start at zero. As static fields they hold their values across calls until
    /// something outside these declarations resets them.
    /// </summary>
    private static int stringReferenceCount = 0;
    private static int stringCacheCount = 0;
    private static int deserializationCount = 0;

    // Enable String Caching.
    public static bool EnableStringCache = false;

    /// <summary>
    /// The @ prefix lets the C# keyword lock be used as an identifier. The field is public, static
    /// and readonly, so code outside the class can lock on this one instance and the reference
    /// cannot be replaced. The dictionaries above are plain Dictionary instances, which do not
    /// support concurrent writes on their own.
    /// </summary>
    public static readonly object @lock = new object();


    /// <summary>
    /// A Stopwatch created with new is not running. It reports zero elapsed time until Start or
    /// Restart is called on it.
    /// </summary>
    private static Stopwatch frameStopwatch = new Stopwatch();

    /// <summary>
    /// These two-slot arrays are created once and kept in static fields. Any code that reuses them
    /// overwrites the same two slots instead of allocating a new array each time, so the contents
    /// only stay valid until the next such use.
    /// </summary>
    private static object[] invokeParams = new object[2];
    private static Type[] typeParams = new Type[2];

    /// <summary>
    /// Each int key maps to a list, so more than one Action&lt;object&gt; can be stored under the
    /// same key. A key that has no list yet needs one added to the dictionary before a callback can
    /// be appended.
    /// </summary>
    private static IDictionary<int, List<Action<object>>> objectCreationCallbacks = new Dictionary<int, List<Action<object>>>();

    /// <summary>
    /// This Type-to-string map is static like the other caches, so an entry added once is seen by
    /// later calls for the same Type.
    /// </summary>
    private static Dictionary<Type, string> typeNameCache = new Dictionary<Type, string>();

/**########################################################
 * SERIALIZATION
 *########################################################*/

    private void AOTFixes()
    {
        // Each line calls a generic list, hash set, stack, read-only collection or dictionary
        // implementation with a concrete type argument. The writers get null and 0, the readers
        // get an empty array, and every result is discarded. Under ahead-of-time compilation, as
        // with Unity's IL2CPP, a generic instantiation named in code gets native code generated
        // for it. Writers and readers appear in pairs for every type listed, so a new collection
        // type needs both calls added.
        SerializeImpl_System_Collections_Generic_List<Valrovel.Agency>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Agency>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Diplomacy>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Diplomacy>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.View.NetMessages.EventOccurance>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.View.NetMessages.EventOccurance>(new byte[0]);
        // Nested type arguments, such as List<Agency> used as a dictionary value, are spelled out
        // in full. Each distinct combination of type arguments is a separate instantiation.
        SerializeImpl_System_Collections_Generic_Dictionary<string, System.Collections.Generic.List<Valrovel.Agency>>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<string, System.Collections.Generic.List<Valrovel.Agency>>(new byte[0]);
        SerializeImpl_System_Collections_Generic_Dictionary<string, float>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<string, float>(new byte[0]);
        SerializeImpl_System_Collections_Generic_Dictionary<string, int>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<string, int>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Control.GameEventLog.GameEvent>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Control.GameEventLog.GameEvent>(new byte[0]);
        SerializeImpl_System_Collections_Generic_Dictionary<string, Valrovel.GameStats.Entry>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<string, Valrovel.GameStats.Entry>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Rules.AgencyTraitsMapper>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Rules.AgencyTraitsMapper>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionResource>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionResource>(new byte[0]);
        SerializeImpl_System_Collections_ObjectModel_ReadOnlyCollection<Valrovel.Model.ConstructionTraits.ConstructionTraitEffect>(null, 0);
        UnserializeImpl_System_Collections_ObjectModel_ReadOnlyCollection<Valrovel.Model.ConstructionTraits.ConstructionTraitEffect>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Event>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Event>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.TechTrees.Runtime.BaseNodeData>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.TechTrees.Runtime.BaseNodeData>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Scenario.WinCondition>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Scenario.WinCondition>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Mission.LaunchResult.LaunchEvent.EventData>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Mission.LaunchResult.LaunchEvent.EventData>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Event.Condition>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Event.Condition>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Event.Option>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Event.Option>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Event.Effect>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Event.Effect>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.MarsReadiness.MarsReadinessThreshold>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.MarsReadiness.MarsReadinessThreshold>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Payload.PayloadReliabilityThreshold>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Payload.PayloadReliabilityThreshold>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Payload.PayloadCrewThreshold>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Payload.PayloadCrewThreshold>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Payload.PayloadPowerThreshold>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Payload.PayloadPowerThreshold>(new byte[0]);
        // IntVector2 is named directly here, even though the usings alias it as Vector2Int. Both
        // spellings refer to the same type.
        SerializeImpl_System_Collections_Generic_List<IntVector2>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<IntVector2>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.CrewMember>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.CrewMember>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.VehicleDesign>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.VehicleDesign>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Mission>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Mission>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.RequestMissionData>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.RequestMissionData>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Notification>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Notification>(new byte[0]);
        SerializeImpl_System_Collections_Generic_Dictionary<int, Valrovel.Agency.SupportHistory>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<int, Valrovel.Agency.SupportHistory>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Agency.EventIncome>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Agency.EventIncome>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.View.NetMessages.CreateMissionPath>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.View.NetMessages.CreateMissionPath>(new byte[0]);
        SerializeImpl_System_Collections_Generic_Dictionary<string, System.Collections.Generic.HashSet<Valrovel.Data.Building>>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<string, System.Collections.Generic.HashSet<Valrovel.Data.Building>>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionTemplate.PayloadThreshold>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionTemplate.PayloadThreshold>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Scenario.BuildingSetup>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Scenario.BuildingSetup>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Scenario.ContractorSetup>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Scenario.ContractorSetup>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.FundingTier>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.FundingTier>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.AgencyTrait>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.AgencyTrait>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionTemplate>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionTemplate>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.AIStrategy.AIAction>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.AIStrategy.AIAction>(new byte[0]);
        SerializeImpl_System_Collections_Generic_Dictionary<string, Valrovel.AIStrategy.AIAction>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<string, Valrovel.AIStrategy.AIAction>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Building>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Building>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Blocker>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Blocker>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.BaseGridData>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.BaseGridData>(new byte[0]);
        SerializeImpl_System_Collections_Generic_HashSet<Valrovel.Data.Building>(null, 0);
        UnserializeImpl_System_Collections_Generic_HashSet<Valrovel.Data.Building>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Effect>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Effect>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Milestone>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Milestone>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionAction>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionAction>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionEvent>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionEvent>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionTemplate.RequirementsThreshold>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.MissionTemplate.RequirementsThreshold>(new byte[0]);
        // The Stack<MissionAction>, the two MissionAction/MissionEvent dictionaries and the
        // HashSet<MissionEvent> listed below are the same closed types that the GameplayData
        // reader requests for actionsHistory, actionEventLookup, eventActionLookup and
        // uniqueEventsUsed.
        SerializeImpl_System_Collections_Generic_Stack<Valrovel.Data.MissionAction>(null, 0);
        UnserializeImpl_System_Collections_Generic_Stack<Valrovel.Data.MissionAction>(new byte[0]);
        SerializeImpl_System_Collections_Generic_Dictionary<Valrovel.Data.MissionAction, Valrovel.Data.MissionEvent>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<Valrovel.Data.MissionAction, Valrovel.Data.MissionEvent>(new byte[0]);
        SerializeImpl_System_Collections_Generic_Dictionary<Valrovel.Data.MissionEvent, Valrovel.Data.MissionAction>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<Valrovel.Data.MissionEvent, Valrovel.Data.MissionAction>(new byte[0]);
        SerializeImpl_System_Collections_Generic_HashSet<Valrovel.Data.MissionEvent>(null, 0);
        UnserializeImpl_System_Collections_Generic_HashSet<Valrovel.Data.MissionEvent>(new byte[0]);
        // The Dictionary<string, MissionResource> and List<Payload.Module> calls match the types
        // GameplayData reads for its three resource lookups and for activeModules.
        SerializeImpl_System_Collections_Generic_Dictionary<string, Valrovel.Data.MissionResource>(null, 0);
        UnserializeImpl_System_Collections_Generic_Dictionary<string, Valrovel.Data.MissionResource>(new byte[0]);
        SerializeImpl_System_Collections_Generic_List<Valrovel.Data.Payload.Module>(null, 0);
        UnserializeImpl_System_Collections_Generic_List<Valrovel.Data.Payload.Module>(new byte[0]);
    }

    //---------------------------------------------------------
    // GamplayData
    //

    private static Valrovel.View.MissionGameplaySimulation.GameplayData UnserializeImpl_Valrovel_View_MissionGameplaySimulation_GameplayData(byte[] data)
    {
        // The helper is built over the raw bytes, and every read below goes through it by key.
        BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
        
        // The instance is created with the parameterless constructor before any field is read. A
        // member that is not read below keeps whatever value that constructor gives it.
        Valrovel.View.MissionGameplaySimulation.GameplayData ob = new Valrovel.View.MissionGameplaySimulation.GameplayData();
        
        // GetPrimitiveList fills the HashSet<string> for "@validResources", treating its elements
        // as primitive values rather than as object references.
        System.Collections.Generic.HashSet<System.String> validResources_unserialization;
        helper.GetPrimitiveList( out validResources_unserialization, "@validResources" );
        ob.validResources = validResources_unserialization;
        
        // Object-valued members pass a setter lambda instead of receiving a return value. The
        // lambda captures ob, so the field is assigned when the helper invokes the callback. The
        // method returns ob without checking that each callback has run.
        helper.GetObject<System.Collections.Generic.Stack<Valrovel.Data.MissionAction>>( x => ob.actionsHistory = x, "@actionsHistory");
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.MissionAction>>( x => ob.actionsList = x, "@actionsList");
        helper.GetObject<System.Collections.Generic.Dictionary<System.String,System.Int32>>( x => ob.taskRewardsLookup = x, "@taskRewardsLookup");
        helper.GetObject<System.Collections.Generic.Dictionary<Valrovel.Data.MissionAction,Valrovel.Data.MissionEvent>>( x => ob.actionEventLookup = x, "@actionEventLookup");
        helper.GetObject<System.Collections.Generic.Dictionary<Valrovel.Data.MissionEvent,Valrovel.Data.MissionAction>>( x => ob.eventActionLookup = x, "@eventActionLookup");
        helper.GetObject<System.Collections.Generic.HashSet<Valrovel.Data.MissionEvent>>( x => ob.uniqueEventsUsed = x, "@uniqueEventsUsed");
        // Three members share the type Dictionary<string, MissionResource> and differ only by key.
        // Swapping two of these key strings would silently swap the lookups without any type
        // error.
        helper.GetObject<System.Collections.Generic.Dictionary<System.String,Valrovel.Data.MissionResource>>( x => ob.initialResourcesLookup = x, "@initialResourcesLookup");
        helper.GetObject<System.Collections.Generic.Dictionary<System.String,Valrovel.Data.MissionResource>>( x => ob.currentResourcesLookup = x, "@currentResourcesLookup");
        helper.GetObject<System.Collections.Generic.Dictionary<System.String,Valrovel.Data.MissionResource>>( x => ob.targetResourcesLookup = x, "@targetResourcesLookup");
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.Payload.Module>>( x => ob.activeModules = x, "@activeModules");
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.MissionAction>>( x => ob.disabledActions = x, "@disabledActions");
        // The positive and negative event lists are read separately from their total weights,
        // which come in as plain floats further down.
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.MissionEvent>>( x => ob.positiveEvents = x, "@positiveEvents");
        helper.GetObject<System.Collections.Generic.List<Valrovel.Data.MissionEvent>>( x => ob.negativeEvents = x, "@negativeEvents");
        // Each scalar is read into a local through an out parameter and then assigned. C# cannot
        // pass a property as an out argument, so this pattern works whether the member is a field
        // or a property.
        System.Single positiveEventsTotalWeight_unserialization;
        helper.Get( out positiveEventsTotalWeight_unserialization, "@positiveEventsTotalWeight");
        ob.positiveEventsTotalWeight = positiveEventsTotalWeight_unserialization;
        
        System.Single negativeEventsTotalWeight_unserialization;
        helper.Get( out negativeEventsTotalWeight_unserialization, "@negativeEventsTotalWeight");
        ob.negativeEventsTotalWeight = negativeEventsTotalWeight_unserialization;
        
        System.Single reliabiltyModifier_unserialization;
        helper.Get( out reliabiltyModifier_unserialization, "@reliabiltyModifier");
        ob.reliabiltyModifier = reliabiltyModifier_unserialization;
        
        // The declared type of the out local, System.Int32 here and System.Single above, picks
        // which Get overload runs. Changing a member's type therefore also means changing its
        // local.
        System.Int32 baseActionCount_unserialization;
        helper.Get( out baseActionCount_unserialization, "@baseActionCount");
        ob.baseActionCount = baseActionCount_unserialization;
        
        System.Int32 tempActionCount_unserialization;
        helper.Get( out tempActionCount_unserialization, "@tempActionCount");
        ob.tempActionCount = tempActionCount_unserialization;
        
        System.Int32 currentTaskIndex_unserialization;
        helper.Get( out currentTaskIndex_unserialization, "@currentTaskIndex");
        ob.currentTaskIndex = currentTaskIndex_unserialization;
        
        System.Int32 currentPhaseIndex_unserialization;
        helper.Get( out currentPhaseIndex_unserialization, "@currentPhaseIndex");
        ob.currentPhaseIndex = currentPhaseIndex_unserialization;
        
        // Every key string must match the one used when the data was written. A key that does not
        // match leaves the member at its constructor value, or at whatever the helper produces for
        // a key it cannot find.
        System.Int32 turnRemaining_unserialization;
        helper.Get( out turnRemaining_unserialization, "@turnRemaining");
        ob.turnRemaining = turnRemaining_unserialization;
        
        System.Int32 maxTurnCount_unserialization;
        helper.Get( out maxTurnCount_unserialization, "@maxTurnCount");
        ob.maxTurnCount = maxTurnCount_unserialization;
        
        System.Int32 currentActionCount_unserialization;
        helper.Get( out currentActionCount_unserialization, "@currentActionCount");
        ob.currentActionCount = currentActionCount_unserialization;
        
        System.Int32 currentUnusedActions_unserialization;
        helper.Get( out currentUnusedActions_unserialization, "@currentUnusedActions");
        ob.currentUnusedActions = currentUnusedActions_unserialization;
        
        System.Int32 currentTurnErrorCount_unserialization;
        helper.Get( out currentTurnErrorCount_unserialization, "@currentTurnErrorCount");
        ob.currentTurnErrorCount = currentTurnErrorCount_unserialization;
        return ob;
    }
    //---------------------------------------------------------
    // ResourceModifier
    //

    private static byte[] SerializeImpl(Valrovel.Mission.ResourceModifier ob, int objectReference)
    {
        // Writers get their helper from the int object reference they are given, while readers get
        // theirs from a byte array.
        BinarySerializerHelper helper = BinarySerializerHelper.Get( objectReference );
        
        
         // Keys are field names with an "@" prefix, and the reader below uses identical strings.
         // Renaming a key on one side only breaks the round trip.
         helper.Put( ob.resourceName, "@resourceName" );
         helper.Put( ob.amount, "@amount" );

        // GetSerializedData returns the bytes built up by the Put calls above, and that result is
        // this method's return value.
        return helper.GetSerializedData();
    }

    private static Valrovel.Mission.ResourceModifier UnserializeImpl_Valrovel_Mission_ResourceModifier(byte[] data)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
        Valrovel.Mission.ResourceModifier ob = new Valrovel.Mission.ResourceModifier();
        
        System.String resourceName_unserialization;
        // The string overload of Get is chosen from the type of the out local.
        helper.Get( out resourceName_unserialization, "@resourceName");
        ob.resourceName = resourceName_unserialization;
        
        System.Int32 amount_unserialization;
        helper.Get( out amount_unserialization, "@amount");
        ob.amount = amount_unserialization;
        return ob;
    }
    //---------------------------------------------------------
    // CachedPhaseRewards
    //

    private static byte[] SerializeImpl(Valrovel.Model.Modifiers.CachedPhaseRewards ob, int objectReference)
    {
        // CachedPhaseRewards has five int members, each written under its own key.
        BinarySerializerHelper helper = BinarySerializerHelper.Get( objectReference );
        
        
         helper.Put( ob.funds, "@funds" );
         helper.Put( ob.science, "@science" );
         helper.Put( ob.scienceTurns, "@scienceTurns" );
         helper.Put( ob.support, "@support" );
         helper.Put( ob.diplomacy, "@diplomacy" );

        return helper.GetSerializedData();
    }

    private static Valrovel.Model.Modifiers.CachedPhaseRewards UnserializeImpl_Valrovel_Model_Modifiers_CachedPhaseRewards(byte[] data)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
        // A fresh instance is created, and the same five keys are read back into it one by one.
        Valrovel.Model.Modifiers.CachedPhaseRewards ob = new Valrovel.Model.Modifiers.CachedPhaseRewards();
        
        System.Int32 funds_unserialization;
        helper.Get( out funds_unserialization, "@funds");
        ob.funds = funds_unserialization;
        
        System.Int32 science_unserialization;
        helper.Get( out science_unserialization, "@science");
        ob.science = science_unserialization;
        
        System.Int32 scienceTurns_unserialization;
        helper.Get( out scienceTurns_unserialization, "@scienceTurns");
        ob.scienceTurns = scienceTurns_unserialization;
        
        System.Int32 support_unserialization;
        helper.Get( out support_unserialization, "@support");
        ob.support = support_unserialization;
        
        System.Int32 diplomacy_unserialization;
        helper.Get( out diplomacy_unserialization, "@diplomacy");
        ob.diplomacy = diplomacy_unserialization;
        return ob;
    }
    //---------------------------------------------------------
    // PayloadMapper
    //

    private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.PayloadThreshold.PayloadMapper ob, int objectReference)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get( objectReference );
        
        
         // validAgencies is an array of the Agency.Type enum and goes through the fast-array
         // writer, the same call used for int arrays elsewhere in this file.
         helper.PutFastArray( ob.validAgencies, "@validAgencies" );

        // Array covariance converts the string[] to object[] by reference, without copying, so the
        // object[] overload of Put is chosen. The reader takes the same key back as a string[].
        System.Object[] System_payloadIds = ob.payloadIds;
         helper.Put( System_payloadIds, "@payloadIds" );

        return helper.GetSerializedData();
    }

    private static Valrovel.Data.MissionTemplate.PayloadThreshold.PayloadMapper UnserializeImpl_Valrovel_Data_MissionTemplate_PayloadThreshold_PayloadMapper(byte[] data)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.MissionTemplate.PayloadThreshold.PayloadMapper ob = new Valrovel.Data.MissionTemplate.PayloadThreshold.PayloadMapper();
        
        
        Valrovel.Agency.Type[] validAgencies_unserialization;
        // The array type of the out local decides which read runs: an Agency.Type[] here and int[]
        // in the variation readers.
        helper.GetFastArray( out validAgencies_unserialization , "@validAgencies" );
        ob.validAgencies = validAgencies_unserialization;
    
        System.String[] payloadIds_unserialization;
        helper.Get( out payloadIds_unserialization , "@payloadIds" );
        ob.payloadIds = payloadIds_unserialization;
        return ob;
    }
    //---------------------------------------------------------
    // MissionRulesVariation
    //

    private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.MissionRulesVariation ob, int objectReference)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get( objectReference );

        // missionRulesIds is widened to object[] in the same way as payloadIds.
        System.Object[] System_missionRulesIds = ob.missionRulesIds;
         helper.Put( System_missionRulesIds, "@missionRulesIds" );
         // eras is an int array and uses the fast-array path. weighting (int) and skipChallenging
         // (bool) go through Put and come back with locals of the matching type.
         helper.PutFastArray( ob.eras, "@eras" );
         helper.Put( ob.weighting, "@weighting" );
         helper.Put( ob.skipChallenging, "@skipChallenging" );

        return helper.GetSerializedData();
    }

    private static Valrovel.Data.MissionTemplate.MissionRulesVariation UnserializeImpl_Valrovel_Data_MissionTemplate_MissionRulesVariation(byte[] data)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.MissionTemplate.MissionRulesVariation ob = new Valrovel.Data.MissionTemplate.MissionRulesVariation();
        
        System.String[] missionRulesIds_unserialization;
        helper.Get( out missionRulesIds_unserialization , "@missionRulesIds" );
        ob.missionRulesIds = missionRulesIds_unserialization;
    
        int[] eras_unserialization;
        helper.GetFastArray( out eras_unserialization , "@eras" );
        ob.eras = eras_unserialization;
    
        System.Int32 weighting_unserialization;
        helper.Get( out weighting_unserialization, "@weighting");
        ob.weighting = weighting_unserialization;
        
        System.Boolean skipChallenging_unserialization;
        helper.Get( out skipChallenging_unserialization, "@skipChallenging");
        ob.skipChallenging = skipChallenging_unserialization;
        return ob;
    }
    //---------------------------------------------------------
    // RequirementsVariation
    //

    private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.RequirementsVariation ob, int objectReference)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get( objectReference );
        
        
         // requirements is written with PutObjectArray, so each element takes the object path. Its
         // reader gets the array back as a return value rather than through an out parameter.
         helper.PutObjectArray( ob.requirements, "@requirements" );
         helper.PutFastArray( ob.eras, "@eras" );
         helper.Put( ob.weighting, "@weighting" );
         helper.Put( ob.skipChallenging, "@skipChallenging" );

        return helper.GetSerializedData();
    }

    private static Valrovel.Data.MissionTemplate.RequirementsVariation UnserializeImpl_Valrovel_Data_MissionTemplate_RequirementsVariation(byte[] data)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.MissionTemplate.RequirementsVariation ob = new Valrovel.Data.MissionTemplate.RequirementsVariation();
        
        // GetObjectArray is given MissionResource as its element type, so the returned array is
        // typed as MissionResource[].
        ob.requirements = helper.GetObjectArray<Valrovel.Data.MissionResource>("@requirements");
        int[] eras_unserialization;
        helper.GetFastArray( out eras_unserialization , "@eras" );
        ob.eras = eras_unserialization;
    
        System.Int32 weighting_unserialization;
        helper.Get( out weighting_unserialization, "@weighting");
        ob.weighting = weighting_unserialization;
        
        System.Boolean skipChallenging_unserialization;
        helper.Get( out skipChallenging_unserialization, "@skipChallenging");
        ob.skipChallenging = skipChallenging_unserialization;
        return ob;
    }
    //---------------------------------------------------------
    // VariationData
    //

    private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.VariationData ob, int objectReference)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get( objectReference );
        
        
         helper.Put( ob.era, "@era" );
         // The enum is cast to int for PutEnum, and Get<EType> converts it back on read. For
         // example, a member whose underlying value is 3 is stored as 3 and restored as that
         // member. Renumbering the enum changes which member older data maps to.
         helper.PutEnum((int)ob.requestMissionType, "@requestMissionType" );
         // requirementValues and ruleValues are both int arrays, written and read with the
         // fast-array calls.
         helper.PutFastArray( ob.requirementValues, "@requirementValues" );
         helper.PutFastArray( ob.ruleValues, "@ruleValues" );
         helper.Put( ob.rewardFluctuation, "@rewardFluctuation" );

        // The float[] is widened to System.Array to select that Put overload. The reader takes it
        // back as float[] under the same key.
        System.Array System_requirementFluctuations = ob.requirementFluctuations;
         helper.Put( System_requirementFluctuations, "@requirementFluctuations" );
        return helper.GetSerializedData();
    }

    private static Valrovel.Data.MissionTemplate.VariationData UnserializeImpl_Valrovel_Data_MissionTemplate_VariationData(byte[] data)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.MissionTemplate.VariationData ob = new Valrovel.Data.MissionTemplate.VariationData();
        
        System.Int32 era_unserialization;
        helper.Get( out era_unserialization, "@era");
        ob.era = era_unserialization;
        
        Valrovel.Data.MissionTemplate.RequestMissionType.EType requestMissionType_unserialization;
        // The explicit type argument tells Get to convert the stored int back into
        // RequestMissionType.EType.
        helper.Get<Valrovel.Data.MissionTemplate.RequestMissionType.EType>( out requestMissionType_unserialization, "@requestMissionType");
        ob.requestMissionType = requestMissionType_unserialization;
        
        int[] requirementValues_unserialization;
        helper.GetFastArray( out requirementValues_unserialization , "@requirementValues" );
        ob.requirementValues = requirementValues_unserialization;
    
        int[] ruleValues_unserialization;
        helper.GetFastArray( out ruleValues_unserialization , "@ruleValues" );
        ob.ruleValues = ruleValues_unserialization;
    
        System.Single rewardFluctuation_unserialization;
        helper.Get( out rewardFluctuation_unserialization, "@rewardFluctuation");
        ob.rewardFluctuation = rewardFluctuation_unserialization;
        
        float[] requirementFluctuations_unserialization;
        helper.Get( out requirementFluctuations_unserialization , "@requirementFluctuations" );
        ob.requirementFluctuations = requirementFluctuations_unserialization;
    
        return ob;
    }
    //---------------------------------------------------------
    // JointMission
    //

    private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.JointMission ob, int objectReference)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get( objectReference );

        // friendlyAgency is an Agency, a reference-type member, so it goes through
        // PutObject<Agency> rather than Put.
        Valrovel.Agency System_friendlyAgency = ob.friendlyAgency;
        helper.PutObject<Valrovel.Agency>(System_friendlyAgency, "@friendlyAgency");

         helper.Put( ob.otherAgencyContribution, "@otherAgencyContribution" );

        return helper.GetSerializedData();
    }

    private static Valrovel.Data.MissionTemplate.JointMission UnserializeImpl_Valrovel_Data_MissionTemplate_JointMission(byte[] data)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.MissionTemplate.JointMission ob = new Valrovel.Data.MissionTemplate.JointMission();
        
		// The agency is read back with a setter lambda, like the other object members, so
		// friendlyAgency is set when the helper invokes the callback.
		helper.GetObject<Valrovel.Agency>( x => ob.friendlyAgency = x, "@friendlyAgency");
        
        System.Single otherAgencyContribution_unserialization;
        helper.Get( out otherAgencyContribution_unserialization, "@otherAgencyContribution");
        ob.otherAgencyContribution = otherAgencyContribution_unserialization;
        return ob;
    }
    //---------------------------------------------------------
    // RequirementsThreshold
    //

    private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.RequirementsThreshold ob, int objectReference)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get( objectReference );
        
        
         // resources is an object array written element by element, and thresholdType is an enum
         // stored as an int.
         helper.PutObjectArray( ob.resources, "@resources" );
         helper.PutEnum((int)ob.thresholdType, "@thresholdType" );

        return helper.GetSerializedData();
    }

    private static Valrovel.Data.MissionTemplate.RequirementsThreshold UnserializeImpl_Valrovel_Data_MissionTemplate_RequirementsThreshold(byte[] data)
    {
        BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
        Valrovel.Data.MissionTemplate.RequirementsThreshold ob = new Valrovel.Data.MissionTemplate.RequirementsThreshold();
        
        // resources comes back as a MissionResource array by return value, and thresholdType is
        // converted back to Threshold.EThreshold by Get<EThreshold>.
        ob.resources = helper.GetObjectArray<Valrovel.Data.MissionResource>("@resources");
        Valrovel.Data.Threshold.EThreshold thresholdType_unserialization;
        helper.Get<Valrovel.Data.Threshold.EThreshold>( out thresholdType_unserialization, "@thresholdType");
        ob.thresholdType = thresholdType_unserialization;
        return ob;
    }


}
