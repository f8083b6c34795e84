public partial class BinarySerializer
{
	/// <summary>
	/// Writes the state enum as an int and launchEvent as a nested object.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Mission.LaunchResult ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.PutEnum((int) ob.state, "@state");
	}
	{
	helper.PutObject(ob.launchEvent, "@launchEvent");
	}
		return helper.GetSerializedData();
	}

	private static Valrovel.Mission.LaunchResult UnserializeImpl_Valrovel_Mission_LaunchResult(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Mission.LaunchResult ob = new Valrovel.Mission.LaunchResult();
		Valrovel.Mission.LaunchResult.State ___state;
		helper.Get(out ___state, "@state");
		ob.state = ___state;
		// launchEvent arrives through a callback, so it is assigned when the helper invokes it
		// rather than returned. The nested LaunchEvent type is named explicitly as the type
		// argument.
		helper.GetObject<Valrovel.Mission.LaunchResult.LaunchEvent>(o => ob.launchEvent = o, "@launchEvent");
		return ob;
	}

}
