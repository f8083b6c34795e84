/*
 * Converts a RequirementsThresholdGroup to and from bytes. Its only field, a List of
 * RequirementsThreshold, is written as one nested object and read back through a callback that
 * assigns the list.
 */
using System.Collections.Generic;

public partial class BinarySerializer
{
	private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.RequirementsThresholdGroup ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.PutObject(ob.items, "@items");
	}
		return helper.GetSerializedData();
	}

	private static Valrovel.Data.MissionTemplate.RequirementsThresholdGroup UnserializeImpl_Valrovel_Data_MissionTemplate_RequirementsThresholdGroup(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.MissionTemplate.RequirementsThresholdGroup ob = new Valrovel.Data.MissionTemplate.RequirementsThresholdGroup();
		// The type argument names the full List type, matching the single object that PutObject
		// wrote for items.
		helper.GetObject<List<Valrovel.Data.MissionTemplate.RequirementsThreshold>>(o => ob.items = o, "@items");
		return ob;
	}

}
