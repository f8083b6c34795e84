public partial class BinarySerializer
{
	/// <summary>
	/// Writes two fields: the payloadMappers array of nested objects, and thresholdType as the int
	/// value of its enum.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.PayloadThreshold ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.PutObjectArray(ob.payloadMappers, "@payloadMappers");
	}
	{
	helper.PutEnum((int) ob.thresholdType, "@thresholdType");
	}
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.MissionTemplate.PayloadThreshold UnserializeImpl_Valrovel_Data_MissionTemplate_PayloadThreshold(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.MissionTemplate.PayloadThreshold ob = new Valrovel.Data.MissionTemplate.PayloadThreshold();
		Valrovel.Data.Threshold.EThreshold ___thresholdType;
		// GetObjectArray returns the array directly, with PayloadMapper as the element type,
		// matching the array written by PutObjectArray.
		ob.payloadMappers = helper.GetObjectArray<Valrovel.Data.MissionTemplate.PayloadThreshold.PayloadMapper>("@payloadMappers");
		// thresholdType reads back into Threshold.EThreshold, an enum type declared outside
		// MissionTemplate; its member numbering decides what a stored int means.
		helper.Get(out ___thresholdType, "@thresholdType");
		ob.thresholdType = ___thresholdType;
		return ob;
	}

}
