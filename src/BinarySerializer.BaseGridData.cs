public partial class BinarySerializer
{
	private static byte[] SerializeImpl(Valrovel.Data.BaseGridData ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	// coordinates is written as a nested object through PutObject, not as a primitive value.
	helper.PutObject(ob.coordinates, "@coordinates");
	}
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.BaseGridData UnserializeImpl_Valrovel_Data_BaseGridData(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.BaseGridData ob = new Valrovel.Data.BaseGridData();
		// GetObject hands the decoded IntVector2 to a callback, and the callback sets the field;
		// the value does not come back as a return value.
		helper.GetObject<IntVector2>(o => ob.coordinates = o, "@coordinates");
		return ob;
	}

}
