public partial class BinarySerializer
{
	private static byte[] SerializeImpl(Valrovel.Data.AgencyBehaviour.AIPath ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	// string[] is held in an object[] variable through array covariance, so Put receives the same
	// array, not a copy.
	object[] localVar = ob.targets;
	helper.Put(localVar, "@targets");
	}
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.AgencyBehaviour.AIPath UnserializeImpl_Valrovel_Data_AgencyBehaviour_AIPath(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.AgencyBehaviour.AIPath ob = new Valrovel.Data.AgencyBehaviour.AIPath();
		string[] ___targets;
		// The string element type is given explicitly so that the result matches the string[]
		// field.
		helper.Get<string>(out ___targets, "@targets");
		ob.targets = ___targets;
		return ob;
	}

}
