public partial class BinarySerializer
{
	/// <summary>
	/// Writes tier, requiredSupport and monthlyIncome as three int values, each under its own key.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.FundingTier ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.Put(ob.tier, "@tier");
	}
	{
	helper.Put(ob.requiredSupport, "@requiredSupport");
	}
	{
	helper.Put(ob.monthlyIncome, "@monthlyIncome");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Rebuilds a FundingTier by reading the same three keys into locals and copying each one into
	/// a new object. The keys are the only link between this method and SerializeImpl, so they must
	/// change together.
	/// </summary>
	private static Valrovel.Data.FundingTier UnserializeImpl_Valrovel_Data_FundingTier(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.FundingTier ob = new Valrovel.Data.FundingTier();
		int ___tier;
		int ___requiredSupport;
		int ___monthlyIncome;
		helper.Get(out ___tier, "@tier");
		ob.tier = ___tier;
		helper.Get(out ___requiredSupport, "@requiredSupport");
		ob.requiredSupport = ___requiredSupport;
		helper.Get(out ___monthlyIncome, "@monthlyIncome");
		ob.monthlyIncome = ___monthlyIncome;
		return ob;
	}

}
