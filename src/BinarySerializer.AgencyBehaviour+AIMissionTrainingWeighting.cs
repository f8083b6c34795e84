public partial class BinarySerializer
{
	private static byte[] SerializeImpl(Valrovel.Data.AgencyBehaviour.AIMissionTrainingWeighting ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.PutEnum((int) ob.type, "@type");
	}
	{
	helper.Put(ob.weight, "@weight");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads the same two keys back into a new instance, so these key strings must stay identical
	/// to those used by the matching SerializeImpl.
	/// </summary>
	private static Valrovel.Data.AgencyBehaviour.AIMissionTrainingWeighting UnserializeImpl_Valrovel_Data_AgencyBehaviour_AIMissionTrainingWeighting(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.AgencyBehaviour.AIMissionTrainingWeighting ob = new Valrovel.Data.AgencyBehaviour.AIMissionTrainingWeighting();
		Valrovel.Data.MissionTraining.EType ___type;
		int ___weight;
		helper.Get(out ___type, "@type");
		ob.type = ___type;
		helper.Get(out ___weight, "@weight");
		ob.weight = ___weight;
		return ob;
	}

}
