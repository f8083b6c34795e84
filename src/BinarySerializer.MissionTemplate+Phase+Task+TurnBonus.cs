public partial class BinarySerializer
{
	/// <summary>
	/// Writes a turn bonus under three keys: resourceName as a string, bonusType through PutEnum as
	/// an int, and amount as an int.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.MissionTemplate.Phase.Task.TurnBonus ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.Put(ob.resourceName, "@resourceName");
	}
	{
	// The bonus type is stored as its int value, which ties saved data to the numbering of
	// TurnBonus.EType.
	helper.PutEnum((int) ob.bonusType, "@bonusType");
	}
	{
	helper.Put(ob.amount, "@amount");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Mirrors SerializeImpl key for key and fills a new TurnBonus from typed locals. Get converts
	/// the stored int into TurnBonus.EType, the type of the out variable, which is a different enum
	/// from the one in TaskReward.
	/// </summary>
	private static Valrovel.Data.MissionTemplate.Phase.Task.TurnBonus UnserializeImpl_Valrovel_Data_MissionTemplate_Phase_Task_TurnBonus(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.MissionTemplate.Phase.Task.TurnBonus ob = new Valrovel.Data.MissionTemplate.Phase.Task.TurnBonus();
		string ___resourceName;
		Valrovel.Data.MissionTemplate.Phase.Task.TurnBonus.EType ___bonusType;
		int ___amount;
		helper.Get(out ___resourceName, "@resourceName");
		ob.resourceName = ___resourceName;
		helper.Get(out ___bonusType, "@bonusType");
		ob.bonusType = ___bonusType;
		helper.Get(out ___amount, "@amount");
		ob.amount = ___amount;
		return ob;
	}

}
