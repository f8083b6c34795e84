public partial class BinarySerializer
{
	/// <summary>
	/// Writes a task reward as three keyed values: the resource name string, the reward type enum
	/// as an int, and the int amount.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.Phase.Task.TaskReward ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.Put(ob.resourceName, "@resourceName");
	}
	{
	// rewardType is stored as a number, so changing the values of the EType members would change
	// how saved rewards read back.
	helper.PutEnum((int) ob.rewardType, "@rewardType");
	}
	{
	helper.Put(ob.amount, "@amount");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads the three keys written by SerializeImpl into typed locals, then copies each one into a
	/// new TaskReward. The out variable's type, TaskReward.EType, tells Get which enum to produce
	/// from the stored int.
	/// </summary>
	private static Valrovel.Data.MissionTemplate.Phase.Task.TaskReward UnserializeImpl_Valrovel_Data_MissionTemplate_Phase_Task_TaskReward(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.MissionTemplate.Phase.Task.TaskReward ob = new Valrovel.Data.MissionTemplate.Phase.Task.TaskReward();
		string ___resourceName;
		Valrovel.Data.MissionTemplate.Phase.Task.TaskReward.EType ___rewardType;
		int ___amount;
		helper.Get(out ___resourceName, "@resourceName");
		ob.resourceName = ___resourceName;
		helper.Get(out ___rewardType, "@rewardType");
		ob.rewardType = ___rewardType;
		helper.Get(out ___amount, "@amount");
		ob.amount = ___amount;
		return ob;
	}

}
