public partial class BinarySerializer
{
	/// <summary>
	/// Writes eight fields of a mission instance. template, variationData and jointMission are
	/// nested objects, phaseRewards is an object array, and turnAdded, lifespan, the upgrade reward
	/// id and the request flag are plain values.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.MissionTemplateInstance ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	// The whole MissionTemplate object is written as a nested object.
	helper.PutObject(ob.template, "@template");
	}
	{
	helper.Put(ob.turnAdded, "@turnAdded");
	}
	{
	helper.Put(ob.lifespan, "@lifespan");
	}
	{
	helper.Put(ob.vehicleUpgradeRewardId, "@vehicleUpgradeRewardId");
	}
	{
	helper.Put(ob.isRequestMission, "@isRequestMission");
	}
	{
	// variationData is written as its own object, separate from the template above.
	helper.PutObject(ob.variationData, "@variationData");
	}
	{
	// phaseRewards goes through PutObjectArray because it is an array of MissionReward objects.
	helper.PutObjectArray(ob.phaseRewards, "@phaseRewards");
	}
	{
	helper.PutObject(ob.jointMission, "@jointMission");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads back the keys written by SerializeImpl. Only the four plain values use locals; the
	/// object fields are set by callbacks, and the array is assigned from the return value of
	/// GetObjectArray.
	/// </summary>
	private static Valrovel.Data.MissionTemplateInstance UnserializeImpl_Valrovel_Data_MissionTemplateInstance(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.MissionTemplateInstance ob = new Valrovel.Data.MissionTemplateInstance();
		int ___turnAdded;
		int ___lifespan;
		string ___vehicleUpgradeRewardId;
		bool ___isRequestMission;
		// The template is assigned when the helper invokes this callback, so the field is not set
		// by a return value.
		helper.GetObject<Valrovel.Data.MissionTemplate>(o => ob.template = o, "@template");
		helper.Get(out ___turnAdded, "@turnAdded");
		ob.turnAdded = ___turnAdded;
		helper.Get(out ___lifespan, "@lifespan");
		ob.lifespan = ___lifespan;
		helper.Get(out ___vehicleUpgradeRewardId, "@vehicleUpgradeRewardId");
		ob.vehicleUpgradeRewardId = ___vehicleUpgradeRewardId;
		helper.Get(out ___isRequestMission, "@isRequestMission");
		ob.isRequestMission = ___isRequestMission;
		helper.GetObject<Valrovel.Data.MissionTemplate.VariationData>(o => ob.variationData = o, "@variationData");
		// phaseRewards is set directly from the returned array, unlike the object fields around
		// it.
		ob.phaseRewards = helper.GetObjectArray<Valrovel.Data.MissionTemplate.MissionReward>("@phaseRewards");
		helper.GetObject<Valrovel.Data.MissionTemplate.JointMission>(o => ob.jointMission = o, "@jointMission");
		return ob;
	}

}
