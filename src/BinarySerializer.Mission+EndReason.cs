/*
 * Converts a Mission.EndReason to and from bytes through BinarySerializerHelper. SerializeImpl
 * writes the type enum, the resource string and three int values under named keys, and
 * UnserializeImpl reads the same keys back into a new instance.
 */
using System;

public partial class BinarySerializer
{
	private static byte[] SerializeImpl(Valrovel.Mission.EndReason ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	// The type enum is saved as its int value, so the meaning of saved data depends on the
	// numbering of the Type members.
	helper.PutEnum((int) ob.type, "@type");
	}
	{
	helper.Put(ob.resource, "@resource");
	}
	{
	helper.Put(ob.amount, "@amount");
	}
	{
	helper.Put(ob.min, "@min");
	}
	{
	helper.Put(ob.max, "@max");
	}
		return helper.GetSerializedData();
	}

	private static Valrovel.Mission.EndReason UnserializeImpl_Valrovel_Mission_EndReason(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Mission.EndReason ob = new Valrovel.Mission.EndReason();
		Valrovel.Mission.EndReason.Type ___type;
		string ___resource;
		int ___amount;
		int ___min;
		int ___max;
		// Get infers EndReason.Type from the out variable and converts the stored int back into
		// the enum.
		helper.Get(out ___type, "@type");
		ob.type = ___type;
		helper.Get(out ___resource, "@resource");
		ob.resource = ___resource;
		helper.Get(out ___amount, "@amount");
		ob.amount = ___amount;
		helper.Get(out ___min, "@min");
		ob.min = ___min;
		helper.Get(out ___max, "@max");
		ob.max = ___max;
		return ob;
	}

}
