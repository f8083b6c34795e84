public partial class BinarySerializer
{
	/// <summary>
	/// Writes the two strings, modelName and modelNameOverride, each under its own key.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Payload.ModelOverride ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.Put(ob.modelName, "@modelName");
	}
	{
	helper.Put(ob.modelNameOverride, "@modelNameOverride");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads both strings back through locals into a new ModelOverride, using the same keys that
	/// SerializeImpl wrote.
	/// </summary>
	private static Valrovel.Data.Payload.ModelOverride UnserializeImpl_Valrovel_Data_Payload_ModelOverride(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Payload.ModelOverride ob = new Valrovel.Data.Payload.ModelOverride();
		string ___modelName;
		string ___modelNameOverride;
		helper.Get(out ___modelName, "@modelName");
		ob.modelName = ___modelName;
		helper.Get(out ___modelNameOverride, "@modelNameOverride");
		ob.modelNameOverride = ___modelNameOverride;
		return ob;
	}

}
