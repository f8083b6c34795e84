public partial class BinarySerializer
{
	/// <summary>
	/// Writes the building's seven fields. rotation, age and buildTime are plain ints, blueprintId
	/// and guid are strings, and position and Blueprint are nested objects written with PutObject.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Building ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.Put(ob.blueprintId, "@blueprintId");
	}
	{
	helper.Put(ob.guid, "@guid");
	}
	{
	helper.PutObject(ob.position, "@position");
	}
	{
	helper.Put(ob.rotation, "@rotation");
	}
	{
	helper.Put(ob.age, "@age");
	}
	{
	helper.Put(ob.buildTime, "@buildTime");
	}
	{
	// The Blueprint object is stored as a whole, in addition to the blueprintId string written
	// above.
	helper.PutObject(ob.Blueprint, "@Blueprint");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads back the seven keys written by SerializeImpl, one for one, and copies each value field
	/// from a local into the new instance.
	/// </summary>
	private static Valrovel.Data.Building UnserializeImpl_Valrovel_Data_Building(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Building ob = new Valrovel.Data.Building();
		string ___blueprintId;
		string ___guid;
		int ___rotation;
		int ___age;
		int ___buildTime;
		helper.Get(out ___blueprintId, "@blueprintId");
		ob.blueprintId = ___blueprintId;
		helper.Get(out ___guid, "@guid");
		ob.guid = ___guid;
		helper.GetObject<IntVector2>(o => ob.position = o, "@position");
		helper.Get(out ___rotation, "@rotation");
		ob.rotation = ___rotation;
		helper.Get(out ___age, "@age");
		ob.age = ___age;
		helper.Get(out ___buildTime, "@buildTime");
		ob.buildTime = ___buildTime;
		// The Blueprint callback assigns the decoded object, so ob.Blueprint is set only when the
		// helper invokes it.
		helper.GetObject<Valrovel.Data.Blueprint>(o => ob.Blueprint = o, "@Blueprint");
		return ob;
	}

}
