public partial class BinarySerializer
{
	/// <summary>
	/// Writes eight fields under "@"-prefixed keys. Strings, ints and bools use Put, the cost
	/// category enum uses PutEnum, and the IntVector2 position and the shape use PutObject.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Data.Blocker ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	helper.Put(ob.blockerId, "@blockerId");
	}
	{
	helper.PutObject(ob.position, "@position");
	}
	{
	helper.Put(ob.rotation, "@rotation");
	}
	{
	helper.Put(ob.isActive, "@isActive");
	}
	{
	// costCategory is stored as its int value, so reordering or renumbering the ECostCategory
	// members would change how saved data reads back.
	helper.PutEnum((int) ob.costCategory, "@costCategory");
	}
	{
	helper.Put(ob.useCustomCost, "@useCustomCost");
	}
	{
	helper.Put(ob.customCost, "@customCost");
	}
	{
	helper.PutObject(ob.shape, "@shape");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Locals are declared only for the value fields; position and shape are filled through
	/// GetObject callbacks instead.
	/// </summary>
	private static Valrovel.Data.Blocker UnserializeImpl_Valrovel_Data_Blocker(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Data.Blocker ob = new Valrovel.Data.Blocker();
		string ___blockerId;
		int ___rotation;
		bool ___isActive;
		Valrovel.Data.Blocker.ECostCategory ___costCategory;
		bool ___useCustomCost;
		int ___customCost;
		helper.Get(out ___blockerId, "@blockerId");
		ob.blockerId = ___blockerId;
		helper.GetObject<IntVector2>(o => ob.position = o, "@position");
		helper.Get(out ___rotation, "@rotation");
		ob.rotation = ___rotation;
		helper.Get(out ___isActive, "@isActive");
		ob.isActive = ___isActive;
		// Get infers ECostCategory from the out variable and turns the int written by PutEnum back
		// into that enum.
		helper.Get(out ___costCategory, "@costCategory");
		ob.costCategory = ___costCategory;
		helper.Get(out ___useCustomCost, "@useCustomCost");
		ob.useCustomCost = ___useCustomCost;
		helper.Get(out ___customCost, "@customCost");
		ob.customCost = ___customCost;
		// The shape is assigned inside the callback, so ob.shape is set only when the helper
		// invokes it.
		helper.GetObject<Valrovel.Shape>(o => ob.shape = o, "@shape");
		return ob;
	}

}
