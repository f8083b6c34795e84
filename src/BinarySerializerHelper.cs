/*
 * Reads and writes a tagged binary format in which each value is a one-byte DataType tag followed
 * by its payload, appended to a growable buffer when writing and consumed at a cursor when
 * reading. Instances are pooled: Get(int) starts a writer with a five-byte header, Get(byte[])
 * wraps existing bytes for reading, and GetSerializedData copies out the written bytes and returns
 * the instance to the pool. Readers call Get methods in the same order and with the same types as
 * the Put calls, because each Get checks the next tag and then advances the shared count cursor. A
 * Put given a field name records the name's hash and byte offset, and GetSerializedData appends
 * these as a manifest; a reader holding a loaded manifest jumps to the recorded offset for each
 * named field. Values whose types IsPrimitive rejects go through BinarySerializer and are stored
 * as nested byte arrays behind an ObjectData tag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BinarySerializerHelper
{
    /// <summary>
    /// Pool of helpers that GetSerializedData pushes. Get() pops from it before constructing a new
    /// one, so a popped instance keeps whatever buffer it had already grown to.
    /// </summary>
    private static Stack<BinarySerializerHelper> recycled = new Stack<BinarySerializerHelper>();
    /// <summary>
    /// CheckCapacity pushes outgrown byte arrays here, and the constructor takes its first buffer
    /// from here when one is waiting. Reused arrays keep their old contents, so only the bytes
    /// below count mean anything.
    /// </summary>
    private static Stack<byte[]> recycledBuffers = new Stack<byte[]>();

    /// <summary>
    /// Static map from field name to string.GetHashCode, shared by every instance and filled by
    /// AddManifest the first time a name is used; CheckManifest computes the hash itself instead of
    /// reading this map.
    /// </summary>
    private static IDictionary<string, int> hashCache = new Dictionary<string, int>();

    //Used for double-field checking. Makes sure the getter is requesting the correct data in the right order
    private List<int> FieldManifestKeys;
    /// <summary>
    /// Parallel to FieldManifestKeys: entry i is the value of count when AddManifest ran for key i,
    /// which is the offset of that field's type tag. AddManifest creates both lists together on the
    /// first named Put, and they stay null when no names are given.
    /// </summary>
    private List<int> FieldManifestValues;
    /// <summary>
    /// Reader-side map from name hash to byte offset, which ExtractManifest builds from the end of
    /// the loaded data. While it is null, CheckManifest lets reads continue in sequence.
    /// </summary>
    private Dictionary<int, int> FieldManifest;

    /// <summary>
    /// The numeric values are what gets stored in the bytes, so renumbering or reordering members
    /// changes how existing data is read.
    /// </summary>
    public enum DataType
    {
        NullData = 0,
        IntData = 1,
        FloatData = 2,
        BoolData = 3,
        VectorData = 4,
        EnumData = 5,
        ArrayData = 6,
        StringData = 7,
        ColorData = 8,
        ByteData = 9,
        DoubleData = 10,
        LongData = 11,
        ObjectData = 12,
        ListData = 13,
        NullableData = 14,
        UIntData = 15,
        ObjectSerializedData = 16,
        ObjectReferenceData = 17,
        TypedListData = 18,
        DictionaryData = 19,
        RectData = 20,
        DateData = 21,
        FieldManifestData = 22,
        StringReferenceData = 23,
        StringCacheData = 24,
    }

    /// <summary>
    /// Empties both pools. Helpers and buffers already handed out are unaffected, and the next Get
    /// or constructor call allocates fresh ones.
    /// </summary>
    public static void ClearHelpers()
    {
        recycled.Clear();
        recycledBuffers.Clear();
    }

    /// <summary>
    /// The caller must follow this with Setup, because a pooled instance still carries the count
    /// and manifest lists from its last use.
    /// </summary>
    private static BinarySerializerHelper Get()
    {
        if (recycled.Count > 0)
            return recycled.Pop();
        else
            return new BinarySerializerHelper();
    }

    /// <summary>
    /// Starts a writer. The result already holds [ObjectSerializedData][reference as four raw
    /// bytes], so count is 5 before the first Put, and CheckReference can later read the reference
    /// back from the finished bytes.
    /// </summary>
    public static BinarySerializerHelper Get(int objectReference)
    {
        BinarySerializerHelper instance = Get();

        instance.Setup(objectReference);

        return instance;
    }

    /// <summary>
    /// Starts a reader positioned just after the five-byte header. The array is used in place, not
    /// copied, so it must not change while it is being read.
    /// </summary>
    public static BinarySerializerHelper Get(byte[] data)
    {
        BinarySerializerHelper instance = Get();
            
        instance.Setup(data);
        return instance;
    }

    /// <summary>
    /// Private so that instances come only through Get and can be pooled. capacity mirrors
    /// buffer.Length and is the value CheckCapacity compares against.
    /// </summary>
    private BinarySerializerHelper()
    {
        if (recycledBuffers.Count > 0)
            buffer = recycledBuffers.Pop();
        else
            buffer = new byte[16];

        capacity = buffer.Length;
    }

    /// <summary>
    /// Resets an instance for writing. Clearing the manifest lists matters for pooled instances:
    /// otherwise field entries from the previous object would be appended to this object's
    /// manifest.
    /// </summary>
    private void Setup(int objectReference)
    {
        isRecycled = false;
        count = 0;

        if (FieldManifest != null)
            FieldManifest.Clear();

        if (FieldManifestKeys != null)
            FieldManifestKeys.Clear();
        if (FieldManifestValues != null)
            FieldManifestValues.Clear();

        // The header tag comes first. Buffer(int) then writes the reference with no tag of its
        // own, so the header is exactly five bytes.
        BufferType(DataType.ObjectSerializedData);

        Buffer(objectReference);
    }

    private void Setup(byte[] bytes)
    {
        isRecycled = false;
        count = 0;

        if (FieldManifest != null)
            FieldManifest.Clear();

        if (FieldManifestKeys != null)
            FieldManifestKeys.Clear();
        if (FieldManifestValues != null)
            FieldManifestValues.Clear();

        // The given array becomes the buffer and capacity follows its length; this instance no
        // longer refers to the array the constructor took.
        if (bytes != null)
        {
            buffer = bytes;
            capacity = buffer.Length;

            CheckBuffer(DataType.ObjectSerializedData);

            // Skips the four-byte reference written by Setup(int), leaving count at 5.
            ExtractBits(4);


            // ExtractManifest restores count afterwards, so sequential reads still begin right
            // after the header.
            ExtractManifest();
        }
        else
        {
            // Null input gives an empty buffer, and reads that go through CheckBuffer then log
            // end-of-buffer and return their defaults.
            buffer = new byte[0];
            capacity = 0;
        }
    }

    /// <summary>
    /// Every Put overload calls this before writing its type tag, so the recorded offset points at
    /// the tag and a reader that jumps there runs its normal CheckBuffer. A null name records
    /// nothing. Example: right after the header, Put(3, "hp") records (hash of "hp", 5) and then
    /// writes [IntData][3 0 0 0], leaving count at 10.
    /// </summary>
    private void AddManifest(string fieldName)
    {
        if (fieldName == null) return;

        if (FieldManifestKeys == null)
        {
            FieldManifestKeys = new List<int>();
            FieldManifestValues = new List<int>();
        }

        int hash = -1;

        //Cache the hash per field name
        if (hashCache.ContainsKey(fieldName))
        {
            hash = hashCache[fieldName];
        }
        else
        {
            hash = fieldName.GetHashCode();
            hashCache[fieldName] = hash;
        }

        //Key is field name :)
        FieldManifestKeys.Add(hash);

        // Added at the same index as the key, which keeps the two lists aligned for
        // GetSerializedData.
        FieldManifestValues.Add(count);
    }

    /// <summary>
    /// Every named Get calls this first. With a loaded manifest it moves count to the field's
    /// recorded offset, so named fields can be read in any order, and the read that follows
    /// continues from there. A name missing from the manifest logs an error and returns false, and
    /// the caller returns its default. Without a manifest, or with a null name, it returns true and
    /// leaves count unchanged.
    /// </summary>
    private bool CheckManifest(string fieldName)
    {
        if (fieldName == null) return true;

        if (FieldManifest != null)
        {
            // The lookup succeeds only if this hash equals the one the writer stored for the same
            // name.
            int hash = fieldName.GetHashCode();
            if (FieldManifest.ContainsKey(hash))
            {
                count = FieldManifest[hash];
                return true;
            }
            else
            {
                Debug.LogError("Field '" + fieldName + "' not present in save manifest, returning default.");
                return false;
            }
        }
        else
        {
            return true;
        }       
    }

    /// <summary>
    /// Reads the reference from the five-byte form built by GetSerializedReference. Any other
    /// leading tag throws ArgumentException, and an array shorter than five bytes makes the
    /// indexing or BitConverter throw.
    /// </summary>
    public static int UnserializeReference(byte[] bytes)
    {
        if (bytes[0] != (byte)DataType.ObjectReferenceData) throw new ArgumentException("Data supplied is not an object reference");

        return BitConverter.ToInt32(bytes, 1);
    }

    /// <summary>
    /// Builds [ObjectReferenceData][reference]. BitConverter uses machine byte order, so on a
    /// little-endian machine the reference 258 becomes 17, 2, 1, 0, 0.
    /// </summary>
    public static byte[] GetSerializedReference(int reference)
    {
        var bytes = new byte[5];
        bytes[0] = (byte)DataType.ObjectReferenceData;
        BitConverter.GetBytes(reference).CopyTo(bytes, 1);
        return bytes;
    }

    /// <summary>
    /// Reads the reference from the header of bytes produced by a Get(int) writer: the
    /// ObjectSerializedData tag at index 0, then the int at indices 1 to 4. Unlike Get(byte[]), it
    /// creates no helper and does not look for a manifest.
    /// </summary>
    public static int CheckReference(byte[] bytes)
    {
        if (bytes[0] != (byte)DataType.ObjectSerializedData) throw new ArgumentException("Data supplied is not a serialized object");

        return BitConverter.ToInt32(bytes, 1);
    }

    /// <summary>
    /// Looks only at the final byte. When that byte equals FieldManifestData, the four bytes before
    /// it are read as the manifest's start offset, and count jumps there. The manifest tag follows
    /// at that offset, then the raw entry count, then raw key/offset pairs. Plain dictionary
    /// assignment means a name recorded twice keeps its last offset. For any other final byte,
    /// FieldManifest stays as it was.
    /// </summary>
    private void ExtractManifest()
    {      
        // The position just after the header, restored at the end so that scanning the manifest
        // does not disturb sequential reading.
        int dataPtr = count;

        //Check for field manifest at the end
        byte last = buffer[buffer.Length - 1];
        if (last == (byte)DataType.FieldManifestData)
        {
            // Points at the four bytes just before the final byte.
            count = buffer.Length - 5;

            count = BitConverter.ToInt32(ExtractBits(4), 0);

            CheckBuffer(DataType.FieldManifestData);

            int size = BitConverter.ToInt32(ExtractBits(4), 0);

            FieldManifest = new Dictionary<int, int>();
            for (int i = 0; i < size; i++)
            {
                int key = BitConverter.ToInt32(ExtractBits(4), 0);
                int value = BitConverter.ToInt32(ExtractBits(4), 0);

                FieldManifest[key] = value;
            }
        }

        count = dataPtr;
    }

    /// <summary>
    /// Finishes a write. When any named field was put, it appends the manifest tag, the entry
    /// count, each hash/offset pair and finally the offset of that tag, all as raw ints. Otherwise
    /// it appends a single NullData byte. Example: fields at offsets 5 and 10 with count 15 add 1 +
    /// 4 + 16 + 4 = 25 bytes, giving 40 in total. The result is a copy, so it stays intact after
    /// the instance goes back to the pool; the next Get may hand out and reset this same instance.
    /// </summary>
    public byte[] GetSerializedData()
    {
        if (isRecycled)
            Debug.LogError("Getting data from a recycled BinarySerializerHelper!");

        if (FieldManifestKeys != null)
        {
            // The offset where the manifest tag is about to be written; it is stored as the last
            // four bytes.
            int size = count;  

            BufferType(DataType.FieldManifestData);
            // These are raw ints with no IntData tags, matching ExtractManifest's direct
            // ExtractBits reads.
            Buffer(FieldManifestKeys.Count);
            for (int i = 0; i < FieldManifestKeys.Count; i++)
            {
                Buffer(FieldManifestKeys[i]);
                Buffer(FieldManifestValues[i]);
            }

            Buffer(size);
        }
        else
        {
            //There is no manifest....
            BufferType(DataType.NullData);
        }

        byte[] arr = new byte[count];
        System.Buffer.BlockCopy(buffer, 0, arr, 0, count);

        isRecycled = true;
        recycled.Push(this);

        return arr;
    }

    /// <summary>
    /// Length of buffer, kept in step by the constructor, Setup and CheckCapacity.
    /// </summary>
    private int capacity;
    /// <summary>
    /// One cursor serves both directions: it is the next write offset when writing and the next
    /// read offset when reading. CheckManifest and ExtractManifest move it directly; every other
    /// method advances it past the bytes it wrote or consumed.
    /// </summary>
    private int count;
    private byte[] buffer;
    /// <summary>
    /// Set by GetSerializedData and cleared by Setup; it is only checked to log a second
    /// GetSerializedData call.
    /// </summary>
    private bool isRecycled;

    /// <summary>
    /// Grows the buffer before a write of size bytes, once count + size reaches capacity, not only
    /// when it exceeds it. The new capacity is double the old one; if that is still too small, size
    /// is added to it. Example: capacity 16, count 10, size 40 gives 32, which is less than 50, so
    /// the new capacity is 72. From an empty buffer, doubling gives 0, so the new capacity is
    /// exactly size. The bytes below count are copied, and the old array goes to recycledBuffers.
    /// </summary>
    private void CheckCapacity(int size)
    {
        if ((count + size) >= capacity)
        {
            int newCapacity = capacity * 2;
            if (newCapacity < count + size) newCapacity += size;

            byte[] arr = new byte[newCapacity];

            System.Buffer.BlockCopy(buffer, 0, arr, 0, count);

            recycledBuffers.Push(buffer);

            buffer = arr;
            capacity = newCapacity;
        }
    }

    /// <summary>
    /// Returns a new array holding the next amount bytes and advances count; an amount of 0 gives
    /// an empty array. Past the end, it logs and returns null without moving, and callers that pass
    /// the result straight to BitConverter then throw ArgumentNullException.
    /// </summary>
    private byte[] ExtractBits(int amount)
    {
        if (count + amount > buffer.Length)
        {
            Debug.LogError("Tried to get '" + amount + "' bytes but at end of buffer! (" + count + "/" + buffer.Length + ")");
            return null;
        }
        else
        {
            byte[] arr = new byte[amount];
            System.Buffer.BlockCopy(buffer, count, arr, 0, amount);

            count += amount;

            return arr; 
        }
    }

    private void BufferType(DataType type)
    {
        CheckCapacity(1);

        buffer[count++] = (byte)type;
    }

    /// <summary>
    /// Copies the bytes with no tag or length; callers write a length first when the reader needs
    /// one.
    /// </summary>
    private void Buffer(byte[] add)
    {
        CheckCapacity(add.Length);

        System.Buffer.BlockCopy(add, 0, buffer, count, add.Length);

        count += add.Length;
    }

    /// <summary>
    /// Writes the bool as one byte through a pinned pointer. Get(out bool) reads it with
    /// BitConverter.ToBoolean, which treats any non-zero byte as true.
    /// </summary>
    private unsafe void Buffer(bool b)
    {
        CheckCapacity(1);
     
        fixed (byte* bp = buffer)
        {
            *(bool*)(bp + count) = b;
        }

        count++;
    }

    /// <summary>
    /// Writes four raw bytes in machine byte order, the same order BitConverter.ToInt32 reads. Used
    /// for untagged ints such as the header reference, raw array lengths and manifest entries;
    /// Put(int) puts an IntData tag in front.
    /// </summary>
    private unsafe void Buffer(int i)
    {
        CheckCapacity(4);

        fixed (byte* bp = buffer)
        {
            *((int*)(bp + count)) = i;
        }

        count += 4;
    }

    /// <summary>
    /// Peeks without consuming anything, so callers can choose a branch before the real read.
    /// </summary>
    public bool CheckNextType(DataType type)
    {
        return (GetBufferType() == type);
    }

    /// <summary>
    /// Has no bounds check: at the end of the buffer the array index throws, where CheckBuffer
    /// would log instead.
    /// </summary>
    private DataType GetBufferType()
    {
        return (DataType)buffer[count];
    }

    /// <summary>
    /// Consumes the tag only when it matches. On a mismatch or at the end of the data, it logs and
    /// leaves count unchanged, and every caller then returns a default without reading the payload.
    /// Example: expecting IntData at offset 5 when byte 5 holds FloatData logs the mismatch, and
    /// the int read yields 0.
    /// </summary>
    private bool CheckBuffer(DataType type)
    {
        if (count >= buffer.Length)
        {
            Debug.LogError("Tried to get '" + type + "' but at end of buffer! (" + count + "/" + buffer.Length + ")");
            return false;
        }

        if (buffer[count] != (byte)type)
        {
            Debug.LogError("Expected " + type + " at " + count + " got: '" + (byte)buffer[count] + "'");
            return false;
        }

        count++;

        return true;
    }

    /// <summary>
    /// Layout: [DictionaryData][IntData count], then for each pair the key followed by the value.
    /// Each side uses PutPrimitive when its declared type passes IsPrimitive and PutObject
    /// otherwise. GetDictionary must use the same K and V, because it makes the same choice again
    /// from the declared types.
    /// </summary>
    public void PutDictionary<K, V>(Dictionary<K, V> dictionary, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.DictionaryData);
        
        Type keyType = typeof(K);
        Type valType = typeof(V);

        int count = 0;

        Put(dictionary.Count);
        foreach (KeyValuePair<K, V> pair in dictionary)
        {
            if (IsPrimitive(keyType))
            {
                PutPrimitive(keyType, pair.Key);
            }
            else
            {
                PutObject(pair.Key);
            }

            if (IsPrimitive(valType))
            {
                PutPrimitive(valType, pair.Value);
            }
            else
            {
                PutObject(pair.Value);
            }

            count++;
        }
    }

    /// <summary>
    /// Reads the layout PutDictionary writes, taking the pair count from the leading IntData.
    /// Entries are stored by plain assignment, so a key that appears twice keeps the later value.
    /// </summary>
    public Dictionary<K, V> GetDictionary<K, V>(string fieldName = null)
    {
        if (!CheckManifest(fieldName)) return null;
        if (!CheckBuffer(DataType.DictionaryData)) return null;

        Dictionary<K, V> dictionary = new Dictionary<K, V>();

        Type keyType = typeof(K);
        Type valType = typeof(V);

        int total = GetInt();
        for (int i = 0; i < total; i++)
        {
            //Key
            if (IsPrimitive(keyType))
            {
                // Primitive keys are read by their stored tag and then cast to K; a failed cast
                // logs the object and K before rethrowing.
                object ob = GetPrimitive(null, keyType);
                K key;

                try
                {
                    key = (K)ob;
                }
                catch (Exception e)
                {
                    Debug.Log("OB: " + ob + " K: " + typeof(K));
                    throw e;
                }

                //Val
                if (IsPrimitive(valType))
                {
                    V val = (V)GetPrimitive(null, valType);

                    dictionary[key] = val;
                }
                else
                {
                    // The entry is stored inside the callback that GetObject invokes once the
                    // value is decoded.
                    GetObject<V>((o) =>
                    {
                        dictionary[key] = o;
                    });
                }
            }
            else
            {
                // A non-primitive key is kept as raw bytes first, because it can only be decoded
                // through BinarySerializer.Unserialize, and the entry can only be stored inside
                // that callback.
                byte[] keyData = GetObjectData();

                if (keyData == null || keyData.Length == 0)
                {
                    Debug.LogError("NULL KEY!");
                }
                else
                {
                    if (IsPrimitive(valType))
                    {
                        V val = (V)GetPrimitive(null, valType);

                        BinarySerializer.Unserialize<K>(keyData, (k) =>
                        {
                            dictionary[k] = val;
                        });
                    }
                    else
                    {
                        byte[] valData = GetObjectData();

                        if (valData == null || valData.Length == 0)
                        {
                            //Null value: easy
                            BinarySerializer.Unserialize<K>(keyData, (k) =>
                            {
                                dictionary[k] = default(V);
                            });
                        }
                        else
                        {
                            // The value is decoded first and the key inside the value's callback,
                            // so the assignment runs once both are available.
                            BinarySerializer.Unserialize<V>(valData, (v) =>
                            {
                                BinarySerializer.Unserialize<K>(keyData, (k) =>
                                {
                                    dictionary[k] = v;
                                });
                            });
                        }
                    }                    
                }
            }
        }       

        return dictionary;
    }

    /// <summary>
    /// Unlike PutList, this stores each element's runtime type name from
    /// BinarySerializer.GetTypeName, so GetTypedList can rebuild derived types. Layout:
    /// [TypedListData][IntData count], then for each element its type name as a string value
    /// followed by PutObject's output. A null list is stored as count -1 with nothing after it.
    /// </summary>
    public void PutTypedList<T>(List<T> list, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.TypedListData);

        if (list == null)
        {
            Put(-1);
            return;
        }

        T[] arr = list.ToArray();

        Put(arr.Length);
        for (int i = 0; i < arr.Length; i++)
        {
            Put(BinarySerializer.GetTypeName(arr[i].GetType()));

            PutObject(arr[i]);
        }
    }

    /// <summary>
    /// Each slot is filled with default first and set later from GetObjectRuntime's callback, so
    /// the list has its full length even before any callback runs. A count of -1 skips the loop, so
    /// a list written as null comes back empty rather than null.
    /// </summary>
    public List<T> GetTypedList<T>(string fieldName = null)
    {
        if (!CheckManifest(fieldName)) return null;
        if (!CheckBuffer(DataType.TypedListData)) return null;

        int count = GetInt();
        List<T> list = new List<T>();

        for (int i = 0; i < count; i++)
        {
            // A for-loop variable is shared across iterations, so the lambda needs this copy to
            // write to the right slot.
            int c = i;
            Type type = BinarySerializer.GetTypeFromName(GetString());

            list.Add(default(T));

            // An element whose stored type isn't assignable to T keeps its default, and
            // GetObjectData still consumes its bytes so the next element starts at the right
            // offset. A null type skips this check and goes on to GetObjectRuntime.
            if (type != null && !typeof(T).IsAssignableFrom(type))
            {
                Debug.LogError("Type '" + type + "' in typed list is not a " + typeof(T) + ", returning default.");
                GetObjectData();
                continue;
            }

            GetObjectRuntime((o) =>
            {
                list[c] = (T)o;
            }, type);
        }

        return list;
    }

    /// <summary>
    /// Stores the list as a tagged ArrayData array through Put(Array), which GetPrimitiveList reads
    /// back. A null list throws NullReferenceException at ToArray.
    /// </summary>
    public void PutPrimitiveList<T>(List<T> list, string fieldName = null)
    {
        Put((Array)list.ToArray(), fieldName);
    }

    /// <summary>
    /// Layout: [ListData][IntData count], then PutObject for each element; a null list becomes
    /// count -1. The HashSet and array overloads write the same layout, so GetList, GetObjectArray,
    /// GetHashSet and ProcessListData can all read it.
    /// </summary>
    public void PutList<T>(List<T> list, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.ListData);

        if (list == null)
        {
            Put(-1);
            return;
        }

        int size = list.Count;

        Put(size);
        for (int i = 0; i < size; i++)
        {
            PutObject(list[i]);
        }
    }

    /// <summary>
    /// Elements are written in the set's enumeration order.
    /// </summary>
    public void PutList<T>(HashSet<T> hash, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.ListData);

        if (hash == null)
        {
            Put(-1);
            return;
        }

        Put(hash.Count);

        foreach (T t in hash)
        {       
            PutObject(t);
        }
    }

    /// <summary>
    /// Boxes the elements into object[] and writes them as an ArrayData array. The manifest entry
    /// is added here because Put(object[]) is called without a name.
    /// </summary>
    public void PutPrimitiveList<T>(HashSet<T> hash, string fieldName = null)
    {
        AddManifest(fieldName);

        object[] arr = new object[hash.Count];

        int p = 0;
        foreach (T t in hash)
        {
            arr[p] = t;
            p++;
        }

        Put(arr);
    }

    public void PutObjectArray<T>(T[] arr, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.ListData);

        if (arr == null)
        {
            Put(-1);
            return;
        }

        Put(arr.Length);
        for (int i = 0; i < arr.Length; i++)
        {
            PutObject(arr[i]);
        }
    }

    /// <summary>
    /// Returns null for a count of -1. Each slot starts at default and is filled by GetObject's
    /// callback; p is a copy of the index for that callback.
    /// </summary>
    public T[] GetObjectArray<T>(string fieldName = null)
    {
        if (!CheckManifest(fieldName)) return null;
        if (!CheckBuffer(DataType.ListData)) return null;

        int count = GetInt();

        if (count < 0) return null;

        T[] arr = new T[count];

        for (int i = 0; i < arr.Length; i++)
        {
            int p = i;
            arr[i] = default(T);
            GetObject<T>((o) =>
            {
                arr[p] = o;
            });
        }

        return arr;
    }

    /// <summary>
    /// Same as GetObjectArray, but into a List presized to count; list.Add reserves each slot
    /// before its callback can assign it.
    /// </summary>
    public List<T> GetList<T>(string fieldName = null)
    {
        if (!CheckManifest(fieldName)) return null;
        if (!CheckBuffer(DataType.ListData)) return null;

        int count = GetInt();

        if (count < 0) return null;

        List<T> list = new List<T>(count);

        for (int i = 0; i < count; i++)
        {
            int c = i;

            list.Add(default(T));
            GetObject<T>((o) =>
            {
                list[c] = o;
            });
        }

        return list;
    }

    /// <summary>
    /// Reads an array written by PutPrimitiveList. The inner Get(out T[]) gets no name because the
    /// manifest jump has already happened here. That call returns an empty array when the array is
    /// null or the tag is wrong, so only a manifest miss leaves list null.
    /// </summary>
    public void GetPrimitiveList<T>(out List<T> list, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            list = null;
            return;
        }

        Get(out T[] arr);

        if (arr != null)
        {
            list = new List<T>();
            list.AddRange(arr);
            return;
        }

        list = null;
    }

    /// <summary>
    /// Equal elements collapse into one, so the set can hold fewer items than the stored count.
    /// </summary>
    public HashSet<T> GetHashSet<T>(string fieldName = null)
    {
        if (!CheckManifest(fieldName)) return null;
        if (!CheckBuffer(DataType.ListData)) return null;

        int count = GetInt();

        if (count < 0) return null;

        HashSet<T> hash = new HashSet<T>();

        for (int i = 0; i < count; i++)
        {
            GetObject<T>((o) =>
            {
                hash.Add(o);
            });
        }

        return hash;
    }

    /// <summary>
    /// Passes each decoded element to callback and returns the stored count, or 0 when the tag is
    /// wrong or the list was written as null. It takes no field name, so it reads at the current
    /// position.
    /// </summary>
    public int ProcessListData<T>(Action<T> callback)
    {
        if (!CheckBuffer(DataType.ListData)) return 0;

        int count = GetInt();

        if (count < 0) return 0;

        HashSet<T> hash = new HashSet<T>();

        for (int i = 0; i < count; i++)
        {
            GetObject<T>((o) =>
            {
                callback.Invoke(o);
            });
        }

        return count;
    }

    /// <summary>
    /// HashSet form of the overload above; duplicate array elements collapse into one.
    /// </summary>
    public void GetPrimitiveList<T>(out HashSet<T> list, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            list = null;
            return;
        }

        Get(out T[] arr);

        if (arr != null)
        {
            list = new HashSet<T>();
            foreach (T t in arr)
            {
                list.Add(t);
            }

            return;
        }

        list = null;
    }

    /// <summary>
    /// Writes one of three shapes. Null becomes [ObjectData][ArrayData][0 0 0 0] via PutNullBytes.
    /// A runtime type that passes IsPrimitive goes through PutPrimitive with no ObjectData tag.
    /// Anything else is [ObjectData] followed by BinarySerializer.Serialize's output. Because the
    /// runtime type is checked, an object-typed value holding an int is still stored as IntData.
    /// </summary>
    public void PutObject<T>(T ob, string fieldName = null)
    {
        AddManifest(fieldName);

        if (ob == null)
        {
            BufferType(DataType.ObjectData);
            PutNullBytes();
        }
        else
        {
            Type type = ob.GetType();

            if (IsPrimitive(type))
            {
                PutPrimitive(type, ob);
            }
            else
            {
                BufferType(DataType.ObjectData);

                Put(BinarySerializer.Serialize(ob, type));
            }
        }
    }

    /// <summary>
    /// Layout: [NullableData], then either an empty byte array for no value or the value in its
    /// usual tagged form. GetNullable recognises the empty case by its ArrayData tag, which none of
    /// the handled value types starts with.
    /// </summary>
    public void PutNullable<T>(T? ob, string fieldName = null) where T : struct
    {
        AddManifest(fieldName);

        BufferType(DataType.NullableData);

        if (!ob.HasValue)
        {
            Put(new byte[0]);
            return;
        }

        object v = ob.Value;
        Type type = typeof(T);

        if (type == typeof(float))
        {
            Put((float)v);
        }
        else if (type == typeof(double))
        {
            Put((double)v);
        }
        else if (type == typeof(int))
        {
            Put((int)v);
        }
        else if (type == typeof(uint))
        {
            Put((uint)v);
        }
        else if (type == typeof(bool))
        {
            Put((bool)v);
        }
        else if (type == typeof(Vector3))
        {
            Put((Vector3)v);
        }
        else if (type == typeof(Rect))
        {
            Put((Rect)v);
        }
        else if (type.IsEnum)
        {
            // Requires an int-backed enum, because the boxed enum is unboxed straight to int.
            PutEnum((int)v);
        }
        else
        {
            Debug.LogError("Unsupported nullable type: " + type);
            Put(new byte[0]);
        }
    }

    /// <summary>
    /// The branch is chosen from T, not from the stored tag, so T must match what PutNullable was
    /// given; each branch's reader still checks its own tag.
    /// </summary>
    public T? GetNullable<T>(string fieldName = null) where T : struct
    {
        if (!CheckManifest(fieldName)) return null;
        if (!CheckBuffer(DataType.NullableData)) return null;

        Type type = typeof(T);

        // Here an ArrayData tag marks a missing value. Non-empty bytes are logged but still give
        // null.
        if(GetBufferType() == DataType.ArrayData)
        {
            Get(out byte[] bytes);

            if(bytes.Length != 0)
            {
                Debug.LogError("Unsupported nullable type: " + type + " - had non-zero byte data");
            }

            return null;
        }

        if (type == typeof(float))
        {
            return (T)(object)GetFloat();
        }
        else if (type == typeof(double))
        {
            return (T)(object)GetDouble();
        }
        else if (type == typeof(int))
        {
            return (T)(object)GetInt();
        }
        else if (type == typeof(uint))
        {
            return (T)(object)GetUint();
        }
        else if (type == typeof(bool))
        {
            return (T)(object)GetBool();
        }
        else if (type == typeof(Vector3))
        {
            return (T)(object)GetVector3();
        }
        else if (type == typeof(Rect))
        {
            return (T)(object)GetRect();
        }
        else if (type == typeof(Vector2))
        {
            return (T)(object)GetVector2();
        }
        else if(type.IsEnum)
        {
            // The enum is read as an int and unboxed into T, which works for int-backed enums.
            GetEnum(out int val);
            return (T)(object)val;
        }
        else
        {
            Debug.LogError("Unsupported nullable type: " + type);
            return null;
        }
    }

    /// <summary>
    /// Uses a callback because non-primitive values are decoded by BinarySerializer.Unserialize,
    /// which delivers its result through one. A manifest miss or a stored null gives default. When
    /// the next tag is not ObjectData, the value was written by PutPrimitive, so it is read with
    /// GetPrimitive and cast to T; passing typeof(T) lets a VectorData value come back as a
    /// Vector2.
    /// </summary>
    public void GetObject<T>(Action<T> callback, string fieldName = null)
    {
        if(!CheckManifest(fieldName))
        {
            callback.Invoke(default);
            return;
        }

        if (!CheckNextType(DataType.ObjectData))
        {
            callback.Invoke((T)GetPrimitive(null, typeof(T)));
            return;            
        }

        byte[] data = GetObjectData();

        if (data == null || data.Length == 0)
        {
            callback.Invoke(default);
            return;
            
        }
        else
        {
            BinarySerializer.Unserialize<T>(data, (o) =>
            {
                callback.Invoke(o);
            });
        }
    }

    /// <summary>
    /// Returns the payload after ObjectData without decoding it. An empty array means a null
    /// object; null means a tag didn't match.
    /// </summary>
    public byte[] GetObjectData()
    {
        if (!CheckBuffer(DataType.ObjectData)) return null;

        Get(out byte[] data);

        return data;
    }

    /// <summary>
    /// Like GetObject, but the target type is known only at runtime, as GetTypedList needs. It has
    /// no field-name lookup and no primitive branch, so the next value must carry an ObjectData
    /// tag.
    /// </summary>
    public void GetObjectRuntime(Action<object> callback, Type type)
    {
        if (!CheckBuffer(DataType.ObjectData))
        {
            callback.Invoke(null);
            return;
        }

        Get(out byte[] data);

        if (data.Length == 0)
        {
            callback.Invoke(null);
            return;
        }
        else
        {
            BinarySerializer.UnserializeTyped(data, callback, type);
        }
    }

    public void Put(uint u, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.UIntData);
        Buffer(BitConverter.GetBytes(u));
    }

    /// <summary>
    /// Five bytes in all: [IntData] plus four raw bytes. It is also used internally for counts and
    /// lengths.
    /// </summary>
    public void Put(int i, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.IntData);
        Buffer(i);
    }

    /// <summary>
    /// Both failure paths give 0, so a caller cannot tell a stored 0 from a missing field.
    /// </summary>
    public void Get(out int val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = 0;
            return;
        }

        if (!CheckBuffer(DataType.IntData))
        {
            val = 0;
            return;
        }

        val = BitConverter.ToInt32(ExtractBits(4), 0);
    }

    public void Get(out uint val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = 0;
            return;
        }

        if (!CheckBuffer(DataType.UIntData))
        {
            val = 0;
            return;
        }

        val = BitConverter.ToUInt32(ExtractBits(4), 0);
    }

    /// <summary>
    /// Takes no name, so it reads at the current position.
    /// </summary>
    public int GetInt()
    {
        Get(out int val);
        return val;
    }

    public uint GetUint()
    {
        Get(out uint val);
        return val;
    }

    public void Put(long l, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.LongData);
        Buffer(BitConverter.GetBytes(l));
    }

    public void Get(out long val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = 0;
            return;
        }

        if (!CheckBuffer(DataType.LongData))
        {
            val = 0;
            return;
        }

        val = BitConverter.ToInt64(ExtractBits(8), 0);
    }

    public long GetLong()
    {
        Get(out long val);
        return val;
    }

    public void Put(float f, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.FloatData);
        Buffer(BitConverter.GetBytes(f));
    }

    public void Get(out float val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = 0;
            return;
        }

        if (!CheckBuffer(DataType.FloatData))
        {
            val = 0;
            return;
        }

        val = BitConverter.ToSingle(ExtractBits(4), 0);
    }

    public float GetFloat()
    {
        Get(out float val);
        return val;
    }

    public void Put(double d, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.DoubleData);
        Buffer(BitConverter.GetBytes(d));
    }

    public void Get(out double val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = 0;
            return;
        }

        if (!CheckBuffer(DataType.DoubleData))
        {
            val = 0;
            return;
        }

        val = BitConverter.ToDouble(ExtractBits(8), 0);
    }

    public double GetDouble()
    {
        Get(out double val);
        return val;
    }

    public void Put(bool b, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.BoolData);

        Buffer(b);
    }

    public bool GetBool()
    {
        Get(out bool val);
        return val;
    }

    public void Get(out bool val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = false;
            return;
        }

        if (!CheckBuffer(DataType.BoolData))
        {
            val = false;
            return;
        }

        val = BitConverter.ToBoolean(ExtractBits(1), 0);
    }

    /// <summary>
    /// [VectorData] then x, y and z as four-byte floats, 13 bytes. Vector2 uses the same tag, so
    /// the data doesn't record which one was written; reading a Vector2 as a Vector3 would take the
    /// next four bytes as z.
    /// </summary>
    public void Put(Vector3 vec, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.VectorData);
        Buffer(BitConverter.GetBytes(vec.x));
        Buffer(BitConverter.GetBytes(vec.y));
        Buffer(BitConverter.GetBytes(vec.z));
    }

    /// <summary>
    /// Same tag as Vector3 but only x and y, nine bytes.
    /// </summary>
    public void Put(Vector2 vec, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.VectorData);
        Buffer(BitConverter.GetBytes(vec.x));
        Buffer(BitConverter.GetBytes(vec.y));
    }

    public void Put(Rect rect, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.RectData);
        Buffer(BitConverter.GetBytes(rect.x));
        Buffer(BitConverter.GetBytes(rect.y));
        Buffer(BitConverter.GetBytes(rect.width));
        Buffer(BitConverter.GetBytes(rect.height));
    }

    /// <summary>
    /// A manifest miss and a tag mismatch both give the zero vector.
    /// </summary>
    public void Get(out Vector3 val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = new Vector3();
            return;
        }

        if (!CheckBuffer(DataType.VectorData))
        {
            val = Vector3.zero;
            return;
        }

        val.x = BitConverter.ToSingle(ExtractBits(4), 0);
        val.y = BitConverter.ToSingle(ExtractBits(4), 0);
        val.z = BitConverter.ToSingle(ExtractBits(4), 0);
    }

    public Vector3 GetVector3()
    {
        Get(out Vector3 val);
        return val;
    }

    public void Get(out Rect val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = new Rect();
            return;
        }

        if (!CheckBuffer(DataType.RectData))
        {
            val = Rect.zero;
            return;
        }

        // C# evaluates arguments left to right, so the four reads take x, y, width and height in
        // the order Put(Rect) stored them.
        val = new Rect(BitConverter.ToSingle(ExtractBits(4), 0), BitConverter.ToSingle(ExtractBits(4), 0), BitConverter.ToSingle(ExtractBits(4), 0), BitConverter.ToSingle(ExtractBits(4), 0));
    }    

    public Rect GetRect()
    {
        Get(out Rect val);
        return val;
    }

    public void Get(out Vector2 val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = new Vector2();
            return;
        }

        if (!CheckBuffer(DataType.VectorData))
        {
            val = Vector2.zero;
            return;
        }

        val.x = BitConverter.ToSingle(ExtractBits(4), 0);
        val.y = BitConverter.ToSingle(ExtractBits(4), 0);
    }

    public Vector2 GetVector2()
    {
        Get(out Vector2 val);
        return val;
    }

    /// <summary>
    /// [ColorData] then r, g, b and a as floats, 17 bytes.
    /// </summary>
    public void Put(Color col, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.ColorData);
        Buffer(BitConverter.GetBytes(col.r));
        Buffer(BitConverter.GetBytes(col.g));
        Buffer(BitConverter.GetBytes(col.b));
        Buffer(BitConverter.GetBytes(col.a));
    }

    /// <summary>
    /// A manifest miss gives new Color() and a tag mismatch gives Color.clear; both have all four
    /// components at zero.
    /// </summary>
    public void Get(out Color val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = new Color();
            return;
        }

        if (!CheckBuffer(DataType.ColorData))
        {
            val = Color.clear;
            return;
        }

        val.r = BitConverter.ToSingle(ExtractBits(4), 0);
        val.g = BitConverter.ToSingle(ExtractBits(4), 0);
        val.b = BitConverter.ToSingle(ExtractBits(4), 0);
        val.a = BitConverter.ToSingle(ExtractBits(4), 0);
    }

    /// <summary>
    /// Only Ticks is stored, so Kind is lost: the reader rebuilds the value with new
    /// DateTime(ticks), whose Kind is Unspecified.
    /// </summary>
    public void Put(DateTime dat, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.DateData);
        Buffer(BitConverter.GetBytes(dat.Ticks));
    }

    /// <summary>
    /// Failure gives zero ticks, the same value as DateTime.MinValue.
    /// </summary>
    public void Get(out DateTime val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = new DateTime(0);
            return;
        }

        if (!CheckBuffer(DataType.DateData))
        {
            val = new DateTime(0);
            return;
        }

        val = new DateTime(BitConverter.ToInt64(ExtractBits(8), 0));
    }

    /// <summary>
    /// Stored as [EnumData] plus the value converted to int. Convert.ToInt32 throws
    /// OverflowException for values outside the int range.
    /// </summary>
    public void Put<T>(T e, string fieldName = null) where T : struct, IComparable, IFormattable, IConvertible
    {
        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException("T must be an Enum - got " + typeof(T));
        }

        AddManifest(fieldName);

        int val = Convert.ToInt32(e);

        BufferType(DataType.EnumData);
        Buffer(val);
    }

    /// <summary>
    /// Used where the enum type is known only as a Type, as in PutPrimitive and Put(object[]);
    /// writes the same bytes as Put&lt;T&gt;.
    /// </summary>
    public void PutEnum(int e, string fieldName = null)
    {
        AddManifest(fieldName); 

        BufferType(DataType.EnumData);
        Buffer(e);
    }

    /// <summary>
    /// The manifest check runs before the enum check, so a missing named field returns default even
    /// for a non-enum T. The int is unboxed into T, which works for int-backed enums.
    /// </summary>
    public void Get<T>(out T val, string fieldName = null) where T : struct, IComparable, IFormattable, IConvertible
    {
        if (!CheckManifest(fieldName))
        {
            val = default;
            return;            
        }

        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException("T must be an Enum");
        }

        int ival;

        if (!CheckBuffer(DataType.EnumData))
        {
            ival = 0;
            val = default;
            return;
        }

        ival = BitConverter.ToInt32(ExtractBits(4), 0);

        val = (T)(object)ival;
    }

    /// <summary>
    /// Int form used by GetPrimitive and GetNullable, which only hold the enum type as a Type.
    /// </summary>
    private void GetEnum(out int ival, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            ival = 0;
            return;
        }

        if (!CheckBuffer(DataType.EnumData))
        {
            ival = 0;
            return;
        }

        ival = BitConverter.ToInt32(ExtractBits(4), 0);
    }

    /// <summary>
    /// BinarySerializer.EnableStringCache chooses between two encodings. With the cache on,
    /// [StringReferenceData] is followed by four bytes from CacheString, which the reader resolves
    /// through GetCachedString, so both sides need the same cache contents. With the cache off, the
    /// layout is [StringData][IntData length][UTF-8 bytes], and null is written as empty. For
    /// example, "hé" becomes 07 01 03 00 00 00 68 C3 A9 in hex on a little-endian machine.
    /// </summary>
    public void Put(string str, string fieldName = null)
    {
        AddManifest(fieldName);

        if(BinarySerializer.EnableStringCache)
        {
            BufferType(DataType.StringReferenceData);

            Buffer(BinarySerializer.CacheString(str));
        }
        else
        {
            BufferType(DataType.StringData);

            if (str == null) str = string.Empty;

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);

            Put(bytes.Length);
            Buffer(bytes);
        }
    }

    /// <summary>
    /// Accepts either encoding by peeking at the tag. Any other tag yields an empty string and
    /// consumes nothing.
    /// </summary>
    public void Get(out string val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = null;
            return;
        }

        if(CheckNextType(DataType.StringReferenceData))
        {
            CheckBuffer(DataType.StringReferenceData);
            val = BinarySerializer.GetCachedString(BitConverter.ToInt32(ExtractBits(4), 0));
        }
        else if(CheckNextType(DataType.StringData))
        {
            CheckBuffer(DataType.StringData);

            // The length is an IntData value, read without a name so the manifest is not consulted
            // a second time.
            Get(out int length);

            val = System.Text.Encoding.UTF8.GetString(ExtractBits(length));
        }
        else
        {
            val = string.Empty;
        }
    }

    public string GetString()
    {
        Get(out string str);
        return str;
    }

    /// <summary>
    /// Compact form: [ArrayData][EnumData], then a raw count and raw ints with no tag on each
    /// element. An array of two enums takes 2 + 4 + 8 = 14 bytes. The second byte is an element tag
    /// rather than part of a length, so the data must be read with GetFastArray, not Get(out
    /// object[]).
    /// </summary>
    public void PutFastArray<T>(T[] arr, string fieldName = null) where T : struct, IComparable, IFormattable, IConvertible
    {
        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException("T must be an Enum - got " + typeof(T));
        }

        AddManifest(fieldName);

        BufferType(DataType.ArrayData);
        BufferType(DataType.EnumData);

        Buffer(arr.Length);
        for (int i = 0; i < arr.Length; i++)
        {
            int val = Convert.ToInt32(arr[i]);

            Buffer(val);
        }
    }

    /// <summary>
    /// The enum check runs before the manifest lookup, so a non-enum T throws even when the field
    /// is missing. After both tags match, the raw count is used as it stands.
    /// </summary>
    public void GetFastArray<T>(out T[] arr, string fieldName = null) where T : struct, IComparable, IFormattable, IConvertible
    {
        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException("T must be an Enum - got " + typeof(T));
        }

        if (!CheckManifest(fieldName))
        {
            arr = null;
            return;
        }

        if (!CheckBuffer(DataType.ArrayData))
        {
            arr = null;
            return;
        }

        if (!CheckBuffer(DataType.EnumData))
        {
            arr = null;
            return;
        }

        int count = BitConverter.ToInt32(ExtractBits(4), 0);

        arr = new T[count];

        for (int i = 0; i < count; i++)
        {
            arr[i] = (T)(object)BitConverter.ToInt32(ExtractBits(4), 0);
        }
    }

    /// <summary>
    /// Same compact layout, with IntData as the element tag.
    /// </summary>
    public void PutFastArray(int[] arr, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.ArrayData);
        BufferType(DataType.IntData);

        Buffer(arr.Length);
        for (int i = 0; i < arr.Length; i++)
        {
            Buffer(arr[i]);
        }
    }

    public void GetFastArray(out int[] arr, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            arr = null;
            return;
        }

        if (!CheckBuffer(DataType.ArrayData))
        {
            arr = null;
            return;
        }

        if (!CheckBuffer(DataType.IntData))
        {
            arr = null;
            return;
        }

        int count = BitConverter.ToInt32(ExtractBits(4), 0);

        arr = new int[count];

        for (int i = 0; i < count; i++)
        {
            arr[i] = BitConverter.ToInt32(ExtractBits(4), 0);
        }
    }

    /// <summary>
    /// Boxes each element into object[] so that Put(object[]) can dispatch on runtime types.
    /// </summary>
    public void Put(Array arr, string fieldName = null)
    {
        AddManifest(fieldName);

        object[] objArr = new object[arr.Length];
        for (int i = 0; i < arr.Length; i++)
        {
            objArr[i] = arr.GetValue(i);
        }

        Put(objArr);
    }

    /// <summary>
    /// Layout: [ArrayData][raw length], then each element as its own tagged value, with a lone
    /// NullData byte for null. A length of -1 stands for a null array. Types not listed below are
    /// logged and skipped.
    /// </summary>
    public void Put(object[] arr, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.ArrayData);

        if (arr == null)
        {
            Buffer(-1);
            return;
        }

        Buffer(arr.Length);
        
        for (int i = 0; i < arr.Length; i++)
        {
            object obj = arr[i];

            if (obj == null)
            {
                BufferType(DataType.NullData);
            }
            else
            {
                Type type = obj.GetType();

                if (type.IsEnum)
                {
                    // Requires an int-backed enum, because the boxed value is unboxed straight to
                    // int.
                    PutEnum((int)obj);
                }
                else if (type.IsArray)
                {
                    // Array.Copy into object[] boxes value-type elements, so an inner int[] is
                    // written as a nested array of tagged ints.
                    Array innerArr = (Array)arr[i];
                    object[] newObjArr = new object[innerArr.Length];

                    Array.Copy(innerArr, newObjArr, innerArr.Length);

                    Put(newObjArr);
                  
                }
                else
                {
                    if (type == typeof(float))
                    {
                        Put((float)obj);
                    }
                    else if (type == typeof(double))
                    {
                        Put((double)obj);
                    }
                    else if (type == typeof(int))
                    {
                        Put((int)obj);
                    }
                    else if (type == typeof(uint))
                    {
                        Put((uint)obj);
                    }
                    else if (type == typeof(bool))
                    {
                        Put((bool)obj);
                    }
                    else if (type == typeof(Vector3))
                    {
                        Put((Vector3)obj);
                    }
                    else if (type == typeof(Vector2))
                    {
                        Put((Vector2)obj);
                    }
                    else if (type == typeof(Rect))
                    {
                        Put((Rect)obj);
                    }
                    else if (type == typeof(Color))
                    {
                        Put((Color)obj);
                    }
                    else if (type == typeof(DateTime))
                    {
                        Put((DateTime)obj);
                    }
                    else if (type == typeof(string))
                    {
                        Put((string)obj);
                    }
                    else if (type == typeof(long))
                    {
                        Put((long)obj);
                    }
                    else
                    {
                        Debug.LogError("Unsupported primitive of type '" + type + "' in list! " + obj);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads a Put(object[]) array and casts each element to T; elementType lets VectorData
    /// elements come back as Vector2. A manifest miss gives null, while a wrong tag or a stored
    /// null array gives an empty array.
    /// </summary>
    public void Get<T>(out T[] val, string fieldName = null)
    {
        if(!CheckManifest(fieldName))
        {
            val = null;
            return;
        }

        Get(out object[] objs, null, typeof(T));

        if (objs != null)
        {
            val = new T[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {                
                // This is an unboxing cast, so each stored tag must produce exactly T's type: a
                // DoubleData element with T float throws InvalidCastException.
                val[i] = (T)objs[i];
            }

            return;
        }
        else
        {
            val = new T[0];
        }
    }

    /// <summary>
    /// Reads the raw length, returns null for -1, then reads each element by its own tag through
    /// GetPrimitive, so nested arrays come back as nested object[].
    /// </summary>
    public void Get(out object[] val, string fieldName = null, Type elementType = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = null;
            return;
        }

        if (!CheckBuffer(DataType.ArrayData))
        {
            val = null;
            return;
        }

        int size = BitConverter.ToInt32(ExtractBits(4), 0);

        if (size < 0)
        {
            val = null;
            return;
        }

        val = new object[size];
        for (int i = 0; i < val.Length; i++)
        {
            if (CheckNextType(DataType.NullData))
            {
                val[i] = null;
                continue;
            }
            else
            {
                val[i] = GetPrimitive(null, elementType);
            }           
        }
    }

    /// <summary>
    /// [ByteData] plus the byte, two bytes. byte is not in IsPrimitive, so PutObject sends a byte
    /// through BinarySerializer instead.
    /// </summary>
    public void Put(byte b, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.ByteData);
        Buffer(new byte[1] { b });
    }

    public void Get(out byte val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = 0;
            return;
        }

        if (!CheckBuffer(DataType.ByteData))
        {
            val = 0;
            return;
        }

        val = ExtractBits(1)[0];
    }

    /// <summary>
    /// Writes [ArrayData][0 0 0 0], the same bytes as Put(new byte[0]). After PutObject's
    /// ObjectData tag, GetObjectData reads this back as an empty array, which GetObject turns into
    /// default.
    /// </summary>
    public void PutNullBytes()
    {
        //I can't recall why i need a null bytes type buffer, bit this same method is used for putting null objects...
        BufferType(DataType.ArrayData);
        Buffer(0);
    }

    /// <summary>
    /// [ArrayData][raw length][bytes]. GetObjectData reads object payloads with the matching
    /// Get(out byte[]).
    /// </summary>
    public void Put(byte[] bytes, string fieldName = null)
    {
        AddManifest(fieldName);

        BufferType(DataType.ArrayData);

        Buffer(bytes.Length);
        Buffer(bytes);
    }

    /// <summary>
    /// A length of 0 returns an empty array, which GetObject and GetObjectRuntime treat as a null
    /// object.
    /// </summary>
    public void Get(out byte[] val, string fieldName = null)
    {
        if (!CheckManifest(fieldName))
        {
            val = null;
            return;
        }

        if (!CheckBuffer(DataType.ArrayData))
        {
            val = null;
            return;
        }

        int size = BitConverter.ToInt32(ExtractBits(4), 0);

        val = ExtractBits(size);
    }

    /// <summary>
    /// Dispatches on the Type to the matching typed Put and passes the field name through, so
    /// exactly one manifest entry is added. It supports the same set of types as IsPrimitive;
    /// anything else is logged and nothing is written.
    /// </summary>
    public void PutPrimitive(Type type, object val, string fieldName = null)
    {
        if (type.IsEnum)
        {
            PutEnum((int)val, fieldName);
        }
        else if (type == typeof(int))
        {
            Put((int)val, fieldName);
        }
        else if (type == typeof(uint))
        {
            Put((uint)val, fieldName);
        }
        else if (type == typeof(float))
        {
            Put((float)val, fieldName);
        }
        else if (type == typeof(double))
        {
            Put((double)val, fieldName);
        }
        else if (type == typeof(long))
        {
            Put((long)val, fieldName);
        }
        else if (type == typeof(Vector2))
        {
            Put((Vector2)val, fieldName);
        }
        else if (type == typeof(Vector3))
        {
            Put((Vector3)val, fieldName);
        }
        else if (type == typeof(Rect))
        {
            Put((Rect)val, fieldName);
        }
        else if (type == typeof(Color))
        {
            Put((Color)val, fieldName);
        }
        else if (type == typeof(DateTime))
        {
            Put((DateTime)val, fieldName);
        }
        else if (type == typeof(string))
        {
            Put((string)val, fieldName);
        }
        else if (type == typeof(bool))
        {
            Put((bool)val, fieldName);
        }
        else
        {
            Debug.LogError("Tried to put a primitive of type '" + type + "' but not supported.");
        }
    }

    /// <summary>
    /// Chooses the reader from the next stored tag, not from primitiveType. primitiveType matters
    /// only for VectorData, where a Vector2 must be asked for and anything else reads a Vector3.
    /// Both string encodings are accepted, and ArrayData returns a nested object[]. An unknown tag
    /// logs and returns null without consuming anything.
    /// </summary>
    public object GetPrimitive(string fieldName = null, Type primitiveType = null)
    {
        DataType type = GetBufferType();

        if (type == DataType.EnumData)
        {
            GetEnum(out int val, fieldName);
            return val;
        }
        else if (type == DataType.ArrayData)
        {
            Get(out object[] o, fieldName);
            return o;
        }            
        else if (type == DataType.FloatData)
        {
            Get(out float o, fieldName);
            return o;
        }
        else if (type == DataType.IntData)
        {
            Get(out int o, fieldName);
            return o;
        }
        else if (type == DataType.UIntData)
        {
            Get(out uint o, fieldName);
            return o;
        }
        else if (type == DataType.BoolData)
        {
            Get(out bool o, fieldName);
            return o;
        }
        else if (type == DataType.VectorData && primitiveType == typeof(Vector2))
        {
            Get(out Vector2 o, fieldName);
            return o;
        }
        else if (type == DataType.VectorData)
        {
            Get(out Vector3 o, fieldName);
            return o;
        }
        else if (type == DataType.ColorData)
        {
            Get(out Color o, fieldName);
            return o;
        }
        else if (type == DataType.DateData)
        {
            Get(out DateTime o, fieldName);
            return o;
        }
        else if (type == DataType.StringData)
        {
            Get(out string o, fieldName);
            return o;
        }
        else if (type == DataType.RectData)
        {
            Get(out Rect o, fieldName);
            return o;
        }
        else if (type == DataType.DoubleData)
        {
            Get(out double o, fieldName);
            return o;
        }
        else if (type == DataType.LongData)
        {
            Get(out long o, fieldName);
            return o;
        }
        else if(type == DataType.StringReferenceData)
        {
            Get(out string o, fieldName);
            return o;
        }

        Debug.LogError("Unsupported type: " + type);

        return null;
    }

    /// <summary>
    /// The types handled directly by PutPrimitive and GetPrimitive; everything else goes through
    /// BinarySerializer as an ObjectData payload. Dictionaries, typed lists and PutObject use this
    /// to choose a path, so adding a type here needs matching branches in both methods. byte is not
    /// included.
    /// </summary>
    public static bool IsPrimitive(Type type)
    {
        if (type.IsEnum)
        {
            return true;
        }
        else if (type == typeof(int))
        {
            return true;
        }
        else if (type == typeof(uint))
        {
            return true;
        }
        else if (type == typeof(float))
        {
            return true;
        }
        else if (type == typeof(double))
        {
            return true;
        }
        else if (type == typeof(long))
        {
            return true;
        }
        else if (type == typeof(Vector2))
        {
            return true;
        }
        else if (type == typeof(Vector3))
        {
            return true;
        }
        else if (type == typeof(Rect))
        {
            return true;
        }
        else if (type == typeof(Color))
        {
            return true;
        }
        else if (type == typeof(DateTime))
        {
            return true;
        }
        else if (type == typeof(string))
        {
            return true;
        }
        else if (type == typeof(bool))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
