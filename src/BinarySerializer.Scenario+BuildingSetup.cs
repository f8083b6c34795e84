public partial class BinarySerializer
{
	/// <summary>
	/// Writes the blueprint id string, then x, y and r as separate values rather than as one nested
	/// position object.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Scenario.BuildingSetup ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.Put(ob.blueprintID, "@blueprintID");
	}
	{
	helper.Put(ob.x, "@x");
	}
	{
	helper.Put(ob.y, "@y");
	}
	{
	// r is written as a plain value under its own key, just like x and y.
	helper.Put(ob.r, "@r");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Rebuilds a BuildingSetup by reading the four keys into locals and copying each one into the
	/// new object.
	/// </summary>
	private static Valrovel.Data.Scenario.BuildingSetup UnserializeImpl_Valrovel_Data_Scenario_BuildingSetup(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Scenario.BuildingSetup ob = new Valrovel.Data.Scenario.BuildingSetup();
		string ___blueprintID;
		int ___x;
		int ___y;
		int ___r;
		helper.Get(out ___blueprintID, "@blueprintID");
		ob.blueprintID = ___blueprintID;
		helper.Get(out ___x, "@x");
		ob.x = ___x;
		helper.Get(out ___y, "@y");
		ob.y = ___y;
		helper.Get(out ___r, "@r");
		ob.r = ___r;
		return ob;
	}

}
