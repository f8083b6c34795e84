public partial class BinarySerializer
{
	/// <summary>
	/// Writes the contractor id string and the int favour value under their own keys.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Scenario.ContractorSetup ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.Put(ob.contractorID, "@contractorID");
	}
	{
	helper.Put(ob.favour, "@favour");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads contractorID and favour back by the same keys into a new ContractorSetup. Both fields
	/// are plain values, so no callbacks are involved.
	/// </summary>
	private static Valrovel.Data.Scenario.ContractorSetup UnserializeImpl_Valrovel_Data_Scenario_ContractorSetup(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Scenario.ContractorSetup ob = new Valrovel.Data.Scenario.ContractorSetup();
		string ___contractorID;
		int ___favour;
		helper.Get(out ___contractorID, "@contractorID");
		ob.contractorID = ___contractorID;
		helper.Get(out ___favour, "@favour");
		ob.favour = ___favour;
		return ob;
	}

}
