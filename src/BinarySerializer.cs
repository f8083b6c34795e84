/*
 * Turns an object graph into a byte array and back by finding, through reflection, a static method
 * for each runtime type: a CustomSerializeImpl overload or a
 * SerializeImpl_/CustomUnserializeImpl_/UnserializeImpl_ method named after the type's dotted
 * name. SerializeRoot and UnserializeRoot reset the shared static caches under a lock, so only one
 * whole pass runs at a time, and frame the result as a header byte, a four-byte length, a string
 * table and the body. Each object gets a sequential reference number. An object met again is
 * written as its reference bytes, and a reference read before its object exists queues a callback
 * that fires once that object is built. While EnableStringCache is on, strings are swapped for
 * integer ids gathered in a table, so the table can only be written after the body.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Valrovel;
using static Valrovel.Data;
using Valrovel.Model;
using Valrovel.Model.AstronautTraits;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;
using Valrovel.View;
using UnityEngine;
using UnityEngine.Assertions;
using Debug = UnityEngine.Debug;
using Event = Valrovel.Data.Event;

public partial class BinarySerializer : MonoBehaviour
{
	public BinarySerializerGenerator settings;

	/// <summary>
	/// Set to typeof(BinarySerializer) at the start of each root call; Serialize uses it to look up
	/// serializer methods by name.
	/// </summary>
	private static Type BinarySerializerType;

	/// <summary>
	/// Four bytes of -1, built on the first null string and then shared by every later null.
	/// </summary>
	private static byte[] nullStringReference;

	public static byte[] SerializeRoot(object ob)
	{
		var watch = new Stopwatch();
		watch.Start();

		lock (@lock)
		{
			// typeParams[1] stays int so GetMethod in Serialize matches the (type, int
			// objectReference) signature; typeParams[0] is swapped per lookup.
			BinarySerializerType = typeof(BinarySerializer);
			typeParams = new Type[2];
			typeParams[1] = typeof(int);

			frameStopwatch.Restart();

			objectReferenceCount = 0;
			stringReferenceCount = 0;
			stringCacheCount = 0;

			// Reference numbers restart at zero, so the helpers and all three caches must be
			// cleared before the body is walked.
			BinarySerializerHelper.ClearHelpers();

			objectSerializationCache.Clear();
			stringSerializationCache.Clear();
			stringSerializationCacheBytes.Clear();
			EnableStringCache = true;

			// The body is serialized first, because the string cache only fills while the body is
			// written.
			byte[] baseSerialized = Serialize(ob, ob.GetType());
			EnableStringCache = false;

			// The table is passed to the dictionary serializer directly rather than through
			// Serialize, so it is not entered in the object cache. It gets the reference
			// objectReferenceCount + 1, which is past every reference the body used.
			byte[] stringLookupBytes = SerializeImpl_System_Collections_Generic_Dictionary(
				stringSerializationCache,
				objectReferenceCount + 1
			);
			objectSerializationCache.Clear();
			stringSerializationCache.Clear();
			stringSerializationCacheBytes.Clear();
			// Layout: byte 0 is the header, bytes 1–4 hold the table length, then the table, then
			// the body. For a 10-byte table and a 50-byte body the array is 1 + 4 + 10 + 50 = 65
			// bytes, and the body starts at offset 15.
			byte[] stringLookupByteLength = BitConverter.GetBytes((int) stringLookupBytes.Length);

			// combine all data
			byte[] data = new byte[1 + stringLookupBytes.Length+4 + baseSerialized.Length];
			int writeLocation = 0;
			// data type header
			data[0] = (17 + 7);
			writeLocation++;

			// write string length
			Buffer.BlockCopy(stringLookupByteLength, 0, data, writeLocation, stringLookupByteLength.Length);
			writeLocation += stringLookupByteLength.Length;

			// write strings
			Buffer.BlockCopy(stringLookupBytes, 0, data, writeLocation, stringLookupBytes.Length);
			writeLocation += stringLookupBytes.Length;

			// write body
			Buffer.BlockCopy(baseSerialized, 0, data, writeLocation, baseSerialized.Length);


			// Caches are cleared again so object and string references do not outlive the call.
			BinarySerializerHelper.ClearHelpers();
			objectSerializationCache.Clear();
			stringSerializationCache.Clear();
			stringSerializationCacheBytes.Clear();

			frameStopwatch.Stop();

			return data;
		}
	}

	public static T UnserializeRoot<T>(byte[] data)
	{
		var watch = new Stopwatch();
		watch.Start();

		lock (@lock)
		{
			BinarySerializerType = typeof(BinarySerializer);
			typeParams = new Type[2];
			typeParams[1] = typeof(int);

			watch.Restart();

			objectCreationCallbacks.Clear();

			objectReferenceCount = 0;
			objectUnserializeCache.Clear();
			deserializationCount = 0;
			stringUnserializeCache.Clear();

			// Without the 24 header, the whole array is treated as body and no string table is
			// loaded.
			int readLocation = 0;
			// read data type header
			if (data.Length > 0 && data[0] == 17 + 7)
			{
				readLocation++;

				// read string length
				int stringLookupLength = BitConverter.ToInt32(data, 1);
				readLocation += 4;

				byte[] Bstrings = new byte[stringLookupLength];
				Buffer.BlockCopy(data, readLocation, Bstrings, 0, stringLookupLength);
				readLocation += stringLookupLength;
				
				// The body is copied into its own array so that the per-type unserializers see it
				// from index 0.
				byte[] rest = new byte[data.Length - readLocation];
				Buffer.BlockCopy(data, readLocation, rest, 0, rest.Length);
				data = rest;
				
				var Strings =
					UnserializeImpl_System_Collections_Generic_Dictionary<string, int>(Bstrings);
				// The table is stored as string → id and inverted here to id → string, the
				// direction GetCachedString needs. A repeated id is logged, and the later string
				// wins.
				foreach (KeyValuePair<string, int> kvp in Strings)
				{
					if (stringUnserializeCache.ContainsKey(kvp.Value))
					{
						Debug.LogError("DUPLICATE STRING: " + kvp.Value);
					}
					stringUnserializeCache[kvp.Value] = kvp.Key;
				}

				if (stringUnserializeCache == null)
				{
					Debug.LogError("UNSERIALIZE CACHE FAILURE!");
				}
			}

			// String ids in the body only resolve while this flag is on; GetCachedString refuses
			// otherwise.
			EnableStringCache = true;
			T result = default(T);
			// The root result comes through a callback because it may be delivered late, through
			// the object callback queue.
			Unserialize<T>(
				data,
				callback: o =>
				{
					result = o;
				}
			);
			EnableStringCache = false;

			// Leftover callbacks mean the body held a reference number that no object record ever
			// filled.
			if (objectCreationCallbacks.Count > 0)
			{
				Debug.LogError(
					"Outstanding object creation callbacks! " + "Something requested an object that was not unserialized."
				);
			}

			objectUnserializeCache.Clear();

			return result;
		}
	}

	/// <summary>
	/// Returns the object's full record, or only its reference bytes if this pass has already
	/// started writing that object.
	/// </summary>
	public static byte[] Serialize(object ob, Type type)
	{
		MethodInfo method = null;
		if (objectSerializationCache.ContainsKey(ob))
		{
			return objectSerializationCache[ob];
		}

		byte[] data;
		// Each distinct object takes the next number, so numbers follow first-visit order starting
		// at 0.
		int reference = objectReferenceCount++;
		
		// check if we need to yield
		if (frameStopwatch.ElapsedMilliseconds > 100)
		{
			frameStopwatch.Restart();
			Thread.Sleep(1);
		}
		
		
		// The object is cached as its reference before its serializer runs. A cycle that reaches
		// it again during its own serialization gets the short reference and does not recurse
		// forever.
		objectSerializationCache[ob] = BinarySerializerHelper.GetSerializedReference(reference);

		if (serializeMethodCache.ContainsKey(type))
		{
			method = serializeMethodCache[type];
		}
		else
		{
			if (type == typeof(BaseNodeData))
			{
				Debug.LogError("SERIALIZING: " + ob + " AS BASENODE!");
			}
			typeParams[0] = type;
			
			// LOOK FOR CUSTOM SERIALIZER
			method = BinarySerializerType.GetMethod("CustomSerializeImpl", BindingFlags.Static|BindingFlags.NonPublic, null,typeParams, null);
			if (method != null)
			{
				serializeMethodCache[type] = method;
			}
			else
			{
				// LOOK FOR GENERICSERIALIZER
				method = BinarySerializerType.GetMethod("SerializeImpl", BindingFlags.Static|BindingFlags.NonPublic, null,typeParams, null);
				// Generic types have no fixed overload, so the method name is built from the type
				// name. List<int> gives "System.Collections.Generic.List<System.Int32>", then
				// "System_Collections_Generic_List<System_Int32>", cut at '<' to
				// "SerializeImpl_System_Collections_Generic_List", which is then closed over the
				// type's generic arguments.
				if (method == null && type.IsGenericType)
				{
					// slightly different name :(
					String serializerTypeName = GetTypeName(type).Replace(".", "_");
					serializerTypeName = serializerTypeName.Substring(0, serializerTypeName.IndexOf('<'));
					
					method = BinarySerializerType.GetMethod("SerializeImpl_" + serializerTypeName, BindingFlags.Static|BindingFlags.NonPublic);
					method = method.MakeGenericMethod(type.GetGenericArguments());
				}
				// A null result is cached too, so an unsupported type skips the reflection search
				// later and goes straight to the error below.
				serializeMethodCache[type] = method;
			}
		}

		if (method != null)
		{
			// The object and its reference number are the two arguments every serializer method
			// takes.
			invokeParams[0] = ob;
			invokeParams[1] = reference;
			data = (byte[]) method.Invoke(null, invokeParams);
		}
		else
		{
			Debug.LogError("Unable to serialize '" + ob + "' type '" + type + "' is not supported.");
			data = null;
		}

		return data;
	}

	// OBJECT CALLBACKS -----------------
	// this allows us to request an object be unserialized later,
	// and have it delivered through a callback.
	// this is particularly useful when objects that had circular/
	// instance references are serialized.

	private static void AddObjectCallback(int objectReference, Action<object> callback)
	{
		// Several readers can wait on the same reference, so callbacks are kept in a list for each
		// reference.
		if (!objectCreationCallbacks.ContainsKey(objectReference))
		{
			objectCreationCallbacks[objectReference] = new List<Action<object>>();
		}

		objectCreationCallbacks[objectReference].Add(callback);
	}

	/// <summary>
	/// Each queued callback runs once with the finished object, and then the entry is removed so it
	/// cannot fire twice.
	/// </summary>
	private static void FireObjectCallbacks(int objectReference, object ob)
	{
		if (objectCreationCallbacks.ContainsKey(objectReference))
		{
			foreach (var fn in objectCreationCallbacks[objectReference])
			{
				fn(ob);
			}

			objectCreationCallbacks.Remove(objectReference);
		}
	}

	public static string GetCachedString(int reference)
	{
		// -1 is the id CacheString gives null, so it maps back to null without a table lookup.
		if (reference == -1)
			return null;
		
		if (!EnableStringCache)
		{
			Debug.LogError("Tried to get a cached string reference but not in a cached context.");
			return null;
		}
		if (!stringUnserializeCache.ContainsKey(reference))
		{
			Debug.LogError("BROKEN STRING REFERENCE!!! " + reference);
			return null;
		}
		return stringUnserializeCache[reference];
	}

	/// <summary>
	/// Returns the 4-byte id written in place of a string. New strings take ids counting up from
	/// the counter, and repeats reuse their id. For example, "a", "b", "a" give 1, 2, 1 on a fresh
	/// pass.
	/// </summary>
	public static byte[] CacheString(string str)
	{
		if (str == null)
		{
			if (nullStringReference == null)
			{
				stringReferenceCount++;
				nullStringReference = BitConverter.GetBytes(-1);
			}
			stringCacheCount++;
			return nullStringReference;
		}
		
		if (!stringSerializationCache.ContainsKey(str))
		{
			stringReferenceCount++;
			stringSerializationCache[str] = stringReferenceCount;
			stringSerializationCacheBytes[str] = BitConverter.GetBytes(stringReferenceCount);
		}
		
		stringCacheCount++;

		return stringSerializationCacheBytes[str];
	}

	/// <summary>
	/// Wraps the typed callback in a cast. If the cast or the callback itself throws, the error is
	/// logged and the callback is called again with default(T).
	/// </summary>
	public static void Unserialize<T>(byte[] data, Action<T> callback)
	{
		Type type = typeof(T);
		UnserializeTyped(
			data,
			callback: ob =>
			{
				try
				{
					callback((T) ob);
				}
				catch (Exception ex)
				{
					Debug.LogError("FAILED TO UNSERIALIZE: " + ob + " as " + typeof(T) + ":\n" + ex);
					callback(default(T));
				}
			},
			type: type
		);
	}

	/// <summary>
	/// Builds or resolves one record and hands it to the callback, either at once or later when a
	/// pending reference is filled.
	/// </summary>
	public static void UnserializeTyped(byte[] data, Action<object> callback, Type type)
	{
		int ObjRef;

		// A first byte of 17 marks a record holding only a reference. An object already built is
		// returned at once; otherwise the callback waits for that object's record.
		if (data[0] == 17)
		{
			ObjRef = BinarySerializerHelper.UnserializeReference(data);

			if (!objectUnserializeCache.ContainsKey(ObjRef))
			{
				AddObjectCallback(ObjRef, callback);
				return;
			}

			callback(objectUnserializeCache[ObjRef]);
			return;
		}
		// A full record carries its own reference number, which is used as its cache key below.
		ObjRef = BinarySerializerHelper.CheckReference(data);
		var method = (MethodInfo) null;

		if (unserializeMethodCache.ContainsKey(type))
		{
			method = unserializeMethodCache[type];
		}
		else
		{
			// slightly different name :(
			var unserializerTypeName = GetTypeName(type).Replace(".", "_");
			if (type.IsGenericType)
			{
				unserializerTypeName = unserializerTypeName.Substring(0, unserializerTypeName.IndexOf('<'));
			}

			try
			{
				// Look for custom unserializer
				method = typeof(BinarySerializer).GetMethod(
					"CustomUnserializeImpl_" + unserializerTypeName,
					BindingFlags.Static | BindingFlags.NonPublic
				);
			}
			catch (Exception ex)
			{
			}

			try
			{
				if (method == null)
				{
					method = typeof(BinarySerializer).GetMethod(
						"UnserializeImpl_" + unserializerTypeName,
						BindingFlags.Static | BindingFlags.NonPublic
					);
					// Only the UnserializeImpl_ path is closed over the type's generic arguments.
					if (type.IsGenericType)
					{
						method = method.MakeGenericMethod(type.GetGenericArguments());
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Error finding UnserializeImpl_" + unserializerTypeName + " method for type "+type+"\n"+ex);
			}

			// A null method is cached as well, and a 1 ms sleep follows each new type lookup.
			unserializeMethodCache[type] = method;
			Thread.Sleep(1);
		}

		object deserialized;
		if (method != null)
		{
			var param = new object[] {data};
			deserialized = method.Invoke(null, param);
		}
		else
		{
			deserialized = null;
			Debug.LogError(
				"Unable to unserialize '" +
				type +
				"' - no method found for UnserializeImpl_" +
				GetTypeName(type).Replace(".", "_") +
				"(byte[] data)"
			);
		}

		// Reusing a reference is only logged; the newer object replaces the older one in the
		// cache.
		if (objectUnserializeCache.ContainsKey(ObjRef))
		{
			Debug.LogError(
				"DUPLICATE OBJECT REFERENCE " +
				ObjRef +
				" got " +
				deserialized +
				" but already had " +
				objectUnserializeCache[ObjRef]
			);
		}

		// The object is cached before any callbacks run, so references read from here on resolve
		// at once.
		objectUnserializeCache[ObjRef] = deserialized;

		deserializationCount++;
		// Every 100th object unserialized, the thread sleeps 1 ms.
		if ((deserializationCount % 100) == 0)
		{
			Thread.Sleep(1);
		}

		// The direct callback runs first, then any callbacks queued earlier for this reference.
		callback(deserialized);
		FireObjectCallbacks(ObjRef, deserialized);
	}


	public static Type GetTypeFromName(string name)
	{
		// Type.GetType results are cached by name, null results included.
		if (!typeLookup.ContainsKey(name))
		{
			typeLookup[name] = Type.GetType(name);
		}

		return typeLookup[name];
	}
	
	/// <summary>
	/// Builds a readable name, cached per Type: '+' for nested types becomes '.', and generics list
	/// their arguments. Dictionary&lt;string, int&gt; gives
	/// "System.Collections.Generic.Dictionary&lt;System.String, System.Int32&gt;".
	/// </summary>
	public static string GetTypeName(Type type)
	{
		if (typeNameCache.ContainsKey(type))
		{
			return typeNameCache[type];
		}
		var sb = new StringBuilder();
		string baseName = type.FullName.Replace("+", ".");
		if (!type.IsGenericType)
		{
			sb.Append(baseName);
		}
		else
		{
			// The generic backtick suffix is cut off, for example "List`1" becomes "List".
			sb.Append(baseName.Substring(0, baseName.IndexOf('`')));
			sb.Append("<");
			Type[] subTypes = type.GetGenericArguments();
			for (int x = 0; x < subTypes.Length; x++)
			{
				if (x > 0) sb.Append(", ");
				sb.Append(GetTypeName(subTypes[x]));
			}

			sb.Append(">");
		}

		typeNameCache[type] = sb.ToString();
		return typeNameCache[type];
	}


	// NATIVE IMPLEMENTATIONS -----------------------------


	// Generic Type Serializer/Unserializers


	private static byte[] SerializeImpl_System_Collections_Generic_HashSet<T>(
		HashSet<T> ob,
		int objectReference
	)
	{
		// A HashSet is stored in list form and rebuilt as a set on read.
		var serializer = BinarySerializerHelper.Get(objectReference);
		serializer.PutList<T>(ob);
		return serializer.GetSerializedData();
	}


	private static HashSet<T> UnserializeImpl_System_Collections_Generic_HashSet<T>(byte[] data)
	{
		var deserializer = BinarySerializerHelper.Get(data);
		return deserializer.GetHashSet<T>();
	}

	// Definitions for unserialization mappings :(
	private static byte[] SerializeImpl_System_Collections_Generic_List<T>(List<T> ob, int objectReference)
	{
		var serializer = BinarySerializerHelper.Get(objectReference);
		serializer.PutList(ob);
		return serializer.GetSerializedData();
	}

	private static List<T> UnserializeImpl_System_Collections_Generic_List<T>(byte[] data)
	{
		var deserializer = BinarySerializerHelper.Get(data);
		return deserializer.GetList<T>();
	}

	private static byte[] SerializeImpl_System_Collections_Generic_Stack<T>(
		Stack<T> stack,
		int objectReference
	)
	{
		var serializer = BinarySerializerHelper.Get(objectReference);
		var list = new List<T>();
		// A Stack enumerates from the top down, so pushing 1, 2, 3 lists 3, 2, 1, and the reverse
		// stores 1, 2, 3. Pushing those back in stored order puts 3 on top again.
		foreach (var o in stack)
		{
			list.Add(o);
		}

		list.Reverse();
		serializer.PutList(list);
		return serializer.GetSerializedData();
	}

	private static Stack<T> UnserializeImpl_System_Collections_Generic_Stack<T>(byte[] data)
	{
		var deserializer = BinarySerializerHelper.Get(data);
		var result = new Stack<T>();
		deserializer.ProcessListData<T>(
			callback: o =>
			{
				result.Push(o);
			}
		);
		return result;
	}

	private static byte[] SerializeImpl_System_Collections_ObjectModel_ReadOnlyCollection<T>(
		ReadOnlyCollection<T> coll,
		int objectReference
	)
	{
		var serializer = BinarySerializerHelper.Get(objectReference);
		var list = new List<T>();
		// The items are copied out so that the collection is stored the same way a List is.
		foreach (var o in coll)
		{
			list.Add(o);
		}

		serializer.PutList(list);
		return serializer.GetSerializedData();
	}

	private static ReadOnlyCollection<T> UnserializeImpl_System_Collections_ObjectModel_ReadOnlyCollection<T>(
		byte[] data
	)
	{
		var deserializer = BinarySerializerHelper.Get(data);
		// The read list is wrapped, not copied, by the new ReadOnlyCollection.
		return new ReadOnlyCollection<T>(deserializer.GetList<T>());
	}


	private static byte[] SerializeImpl_System_Collections_Generic_Dictionary<TKey, TVal>(
		Dictionary<TKey, TVal> ob,
		int objectReference
	)
	{
		// pair keys and values then serialize N key/value pairs
		var serializer = BinarySerializerHelper.Get(objectReference);
		serializer.PutDictionary(ob);
		return serializer.GetSerializedData();
	}

	private static Dictionary<TKey, TVal> UnserializeImpl_System_Collections_Generic_Dictionary<TKey, TVal>(
		byte[] data
	)
	{
		var deserializer = BinarySerializerHelper.Get(data);
		return deserializer.GetDictionary<TKey, TVal>();
	}


	// CUSTOM SERIALIZERS ------------------------



	private static byte[] CustomSerializeImpl(TechTreeData ob, int objectReference)
	{
		// The read side gets fields back in exactly this order: nodes, type, eraRewards. Both
		// sides must change together.
		var s = BinarySerializerHelper.Get(objectReference);

		// Store all node data
		s.PutTypedList(ob.nodes);
		s.Put(ob.type);
		s.PutObjectArray(ob.eraRewards);

		return s.GetSerializedData();
	}

	private static TechTreeData CustomUnserializeImpl_Valrovel_TechTrees_Runtime_TechTreeData(byte[] data)
	{
		var d = BinarySerializerHelper.Get(data);

		var techTree = new TechTreeData();
		// Nodes are held as BaseNodeData, which has no serializer of its own, so they go through
		// typed lists.
		techTree.nodes = d.GetTypedList<BaseNodeData>();
		d.Get(out TechTree.Type techTreeType);
		techTree.type = techTreeType;
		techTree.eraRewards = d.GetObjectArray<EraCompletionReward>();
		return techTree;
	}

	private static byte[] CustomSerializeImpl(
		TechNodeData ob,
		int objectReference
	)
	{
		var s = BinarySerializerHelper.Get(objectReference);

		// store node type to inflate later
		s.Put(GetTypeName(ob.GetType()));

		// Subclass fields come first, then the fields shared by every node. An unlisted subclass
		// is logged, and only the shared fields are written for it.
		if (ob is TechNodeDataSingle singleNode)
		{
			s.Put(singleNode.id);
		}
		else if (ob is TechNodeDataMulti multiNode)
		{
			s.Put(multiNode.ids);
		}
		else if (ob is EraNodeData eraNode)
		{
			s.PutObject(eraNode.completionReward);
			s.PutObject(eraNode.research);
		}
		else
		{
			Debug.LogError("UNSUPPORTED TECHNODEDATA TYPE: " + ob);
		}

		s.PutTypedList(ob.inNodes);
		s.PutList(ob.outNodes);

		s.Put(ob.era);
		s.Put(ob.column);
		s.Put(ob.row);

		return s.GetSerializedData();
	}


	private static TechNodeData CustomUnserializeImpl_Valrovel_TechTrees_Runtime_TechNodeData(
		byte[] data
	)
	{
		var d = BinarySerializerHelper.Get(data);

		string typeName = d.GetString();
		var type = GetTypeFromName(typeName);
		if (type == null)
		{
			throw new FormatException(
				"Invalid tech node type: '" + typeName + "' could not find C# Type."
			);
		}

		// Needs a public parameterless constructor on the named type.
		var ob = (TechNodeData) type.GetConstructor(Type.EmptyTypes).Invoke(null);

		if (typeof(TechNodeDataSingle).IsAssignableFrom(type))
		{
			var singleNode = (TechNodeDataSingle) ob;
			d.Get(out singleNode.id);
		}
		else if (typeof(TechNodeDataMulti).IsAssignableFrom(type))
		{
			var multiNode = (TechNodeDataMulti) ob;
			d.Get(out multiNode.ids);
		}
		else if (typeof(EraNodeData).IsAssignableFrom(type))
		{
			var eraNode = (EraNodeData) ob;
			// These fields are set through callbacks because the objects may arrive later, as
			// references to nodes not yet built.
			d.GetObject<EraCompletionReward>(o => eraNode.completionReward = o);
			d.GetObject<Research>(o => eraNode.research = o);
		}

		ob.inNodes = d.GetTypedList<BaseNodeData>();
		ob.outNodes = d.GetList<ConnectorNodeData>();

		d.Get(out int era);
		ob.era = era;
		// The column is read as a float; the write side must store the same type.
		d.Get(out float col);
		ob.column = col;
		d.Get(out int row);
		ob.row = row;

		return ob;
	}


	/// <summary>
	/// The order is column, row, outNodes, and the reader below must follow it.
	/// </summary>
	private static byte[] CustomSerializeImpl(RootNodeData ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get(objectReference);

		// store column/row
		s.Put(ob.column);
		s.Put(ob.row);
		s.PutList(ob.outNodes);

		return s.GetSerializedData();
	}


	private static RootNodeData CustomUnserializeImpl_Valrovel_TechTrees_Runtime_RootNodeData(
		byte[] data
	)
	{
		var d = BinarySerializerHelper.Get(data);

		var rootNode = new RootNodeData();
		d.Get(out rootNode.column);
		d.Get(out rootNode.row);
		// The out nodes written by PutList are read back as a list of TechNodeData.
		rootNode.outNodes = d.GetList<TechNodeData>();
		return rootNode;
	}

	// CONNECTORS
	private static byte[] CustomSerializeImpl(ConnectorNodeData ob, int objectReference)
	{
		// The order is column, row, inNodes, outNodes, nodesRequired, era. The unserializer reads
		// them in that same order.
		var s = BinarySerializerHelper.Get(objectReference);

		// SERIALIZE BASE DATA
		s.Put(ob.column);
		s.Put(ob.row);
		s.PutList(ob.inNodes);
		s.PutList(ob.outNodes);

		// SERIALIZE CONNECTOR DATA
		s.Put(ob.nodesRequired);

		s.Put(ob.era);
		return s.GetSerializedData();
	}

	private static ConnectorNodeData CustomUnserializeImpl_Valrovel_TechTrees_Runtime_ConnectorNodeData(
		byte[] data
	)
	{
		var d = BinarySerializerHelper.Get(data);

		var connector = new ConnectorNodeData();
		d.Get(out connector.column);
		d.Get(out connector.row);
		connector.inNodes = d.GetList<TechNodeData>();
		connector.outNodes = d.GetList<TechNodeData>();

		d.Get(out connector.nodesRequired);

		d.Get(out connector.era);
		return connector;
	}

	/// <summary>
	/// Throwing here makes sure nodes are never written as the abstract BaseNodeData type;
	/// Serialize also logs when asked to do so.
	/// </summary>
	private static byte[] CustomSerializeImpl(BaseNodeData ob, int objectReference)
	{
		throw new UnauthorizedAccessException("Cannot serialize basenode data!");
	}


	private static BaseNodeData CustomUnserializeImpl_Valrovel_TechTrees_Runtime_BaseNodeData(
		byte[] data
	)
	{
		throw new UnauthorizedAccessException("Cannot unserialize basenode data!");
	}


	// MISSIONRESOURCE
	private static byte[] CustomSerializeImpl(MissionResource ob, int objectReference)
	{
		// Each value carries a label, such as "@IsCustom", that the reader passes back in its Get
		// calls.
		var s = BinarySerializerHelper.Get(objectReference);
		// The @IsCustom flag tells the reader whether to build a CustomMissionResource and read
		// its modifiers.
		if (ob is CustomMissionResource mrm)
		{
			s.Put(true, "@IsCustom");
			s.PutObjectArray(mrm.modifiers, "@modifiers");
		}
		else
		{
			s.Put(false, "@IsCustom");
		}

		s.Put(ob.name, "@name");
		s.Put(ob.amount, "@amount");

		return s.GetSerializedData();
	}

	private static CustomMissionResource CustomUnserializeImpl_Valrovel_Data_CustomMissionResource(byte[] data)
	{
		// Throws InvalidCastException if the record was written with @IsCustom false.
		return (CustomMissionResource) CustomUnserializeImpl_Valrovel_Data_MissionResource(data);
	}

	private static MissionResource CustomUnserializeImpl_Valrovel_Data_MissionResource(byte[] data)
	{
		var d = BinarySerializerHelper.Get(data);

		d.Get(out bool isCustom, "@IsCustom");
		MissionResource resource = null;
		if (isCustom)
		{
			var mr = new CustomMissionResource();
			resource = mr;
			mr.modifiers =
				d.GetObjectArray<MissionResourceModifier.Modifier>("@modifiers");
		}
		else
		{
			resource = new MissionResource();
		}

		d.Get(out resource.name, "@name");
		d.Get(out resource.amount, "@amount");

		return resource;
	}

	private static byte[] CustomSerializeImpl(AstronautTrait ob, int objectReference)
	{
		var s = BinarySerializerHelper.Get(objectReference);
		// Trait codes: 1 is RewardModifierTrait, 2 is ResourceModifierTrait, and 0 is the basic
		// AstronautTrait. Only codes 1 and 2 add a @Target.
		if (ob is RewardModifierTrait rmt)
		{
			s.Put(1, "@TraitType");
			s.Put(rmt.Target, "@Target");
		}
		else if (ob is ResourceModifierTrait rmt2)
		{
			s.Put(2, "@TraitType");
			s.Put(rmt2.Target, "@Target");
		}
		else
		{
			// basic trait.
			s.Put(0, "@TraitType");
		}

		s.Put(ob.Id, "@Id");
		s.Put(ob.Type, "@Type");
		s.Put(ob.Value, "@Value");
		s.Put(ob.Level, "@Level");
		s.Put(ob.SalaryMultiplier, "@SalaryMultiplier");
		s.Put(ob.IsUnique, "@IsUnique");

		return s.GetSerializedData();
	}

	private static AstronautTrait CustomUnserializeImpl_Valrovel_Model_AstronautTraits_AstronautTrait(
		byte[] data
	)
	{
		var d = BinarySerializerHelper.Get(data);
		
		AstronautTrait ta;
		d.Get(out int traitType, "@TraitType");
		// The code picks the subclass to build, and the fields shared by all traits follow in the
		// same order as written.
		if (traitType == 1)
		{
			var rmt = new RewardModifierTrait();
			d.Get<RewardModifierTrait.TargetType>(out RewardModifierTrait.TargetType target, "@Target");
			rmt.Target = target;
			ta = rmt;
		}
		else if (traitType == 2)
		{
			var rmt = new ResourceModifierTrait();
			d.Get<ResourceModifierTrait.TargetType>(out ResourceModifierTrait.TargetType target, "@Target");
			rmt.Target = target;
			ta = rmt;
		}
		else
		{
			ta = new AstronautTrait();
		}

		d.Get(out AstronautTrait.TraitId id,"@Id");
		ta.Id = id;
		d.Get(out AstronautTrait.EffectType type, "@Type");
		ta.Type = type;
		d.Get(out int value, "@Value");
		ta.Value = value;
		d.Get(out uint level, "@Level");
		ta.Level = level;
		d.Get(out float salaryMultiplier, "@SalaryMultiplier");
		ta.SalaryMultiplier = salaryMultiplier;
		d.Get(out bool unique, "@IsUnique");
		ta.IsUnique = unique;

		return ta;
    }
    /// <summary>
    /// Only the id is stored; the event's data is not written.
    /// </summary>
    private static byte[] CustomSerializeImpl(Event ob, int objectReference)
    {
	    var s = BinarySerializerHelper.Get(objectReference);
	    s.Put(ob.id, "@id");
	    return s.GetSerializedData();
    }

    private static Event CustomUnserializeImpl_Valrovel_Data_Event(byte[] data)
    {
	    var d = BinarySerializerHelper.Get(data);
	    string id = d.GetString();
	    // The result is the instance held by GameDataLoader for that id, not a new copy, so the
	    // loader must already be filled.
	    return GameDataLoader.instance.GetEventById(id);
    }
    
    /// <summary>
    /// As with Event, only the id is stored, and the template is looked up again on read.
    /// </summary>
    private static byte[] CustomSerializeImpl(MissionTemplate ob, int objectReference)
    {
	    var s = BinarySerializerHelper.Get(objectReference);
	    s.Put(ob.id, "@id");
	    return s.GetSerializedData();
    }

    private static MissionTemplate CustomUnserializeImpl_Valrovel_Data_MissionTemplate(byte[] data)
    {
	    var d = BinarySerializerHelper.Get(data);
	    string id = d.GetString();
	    return GameDataLoader.instance.GetMissionTemplateById(id);
    }
}
