public partial class BinarySerializer
{
	private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.MissionRulesVariationGroup ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	// PutObjectArray is used here because variations is an array of objects rather than a single
	// object.
	helper.PutObjectArray(ob.variations, "@variations");
	}
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.MissionTemplate.MissionRulesVariationGroup UnserializeImpl_Valrovel_Data_MissionTemplate_MissionRulesVariationGroup(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.MissionTemplate.MissionRulesVariationGroup ob = new Valrovel.Data.MissionTemplate.MissionRulesVariationGroup();
		// Unlike GetObject, GetObjectArray returns the array directly, so the field is set on this
		// line, with MissionRulesVariation named as the element type.
		ob.variations = helper.GetObjectArray<Valrovel.Data.MissionTemplate.MissionRulesVariation>("@variations");
		return ob;
	}

}
