public partial class BinarySerializer
{
	private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.RequirementsVariationGroup ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	// variations is an array, so it goes through PutObjectArray rather than PutObject.
	helper.PutObjectArray(ob.variations, "@variations");
	}
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.MissionTemplate.RequirementsVariationGroup UnserializeImpl_Valrovel_Data_MissionTemplate_RequirementsVariationGroup(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.MissionTemplate.RequirementsVariationGroup ob = new Valrovel.Data.MissionTemplate.RequirementsVariationGroup();
		// GetObjectArray returns the array and the field is assigned directly, with
		// RequirementsVariation given as the element type.
		ob.variations = helper.GetObjectArray<Valrovel.Data.MissionTemplate.RequirementsVariation>("@variations");
		return ob;
	}

}
