public partial class BinarySerializer
{
	/// <summary>
	/// Writes twenty-two vehicle fields in a fixed sequence. Ids, names and flags are plain values,
	/// the contractor, the three parts, the upgrade and the construction trait are nested objects,
	/// and the costs, times and turns are ints.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.Vehicle ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	// idLegacy is kept and written alongside guid, so both identifiers are stored.
	helper.Put(ob.idLegacy, "@idLegacy");
	}
	{
	helper.Put(ob.guid, "@guid");
	}
	{
	helper.Put(ob.guidVehicleDesign, "@guidVehicleDesign");
	}
	{
	helper.Put(ob.isRushBuild, "@isRushBuild");
	}
	{
	helper.Put(ob.isTemplate, "@isTemplate");
	}
	{
	// contractor is written as a whole nested object, not as an id.
	helper.PutObject(ob.contractor, "@contractor");
	}
	{
	// booster, upper and supplementary are each written as a separate nested object.
	helper.PutObject(ob.booster, "@booster");
	}
	{
	helper.PutObject(ob.upper, "@upper");
	}
	{
	helper.PutObject(ob.supplementary, "@supplementary");
	}
	{
	// supplementaryCount is stored as its own int, apart from the supplementary object written
	// above.
	helper.Put(ob.supplementaryCount, "@supplementaryCount");
	}
	{
	helper.PutObject(ob.vehicleUpgrade, "@vehicleUpgrade");
	}
	{
	// The remaining construction and refit times are stored next to the full build and fitting
	// times written below, so both the totals and what is left are kept.
	helper.Put(ob.remainingConstructionTime, "@remainingConstructionTime");
	}
	{
	helper.Put(ob.remainingRefitTime, "@remainingRefitTime");
	}
	{
	helper.Put(ob.buildCost, "@buildCost");
	}
	{
	helper.Put(ob.fittingCost, "@fittingCost");
	}
	{
	helper.Put(ob.buildTime, "@buildTime");
	}
	{
	helper.Put(ob.fittingTime, "@fittingTime");
	}
	{
	// The turns on which building and refitting started are saved as plain ints.
	helper.Put(ob.startBuildTurn, "@startBuildTurn");
	}
	{
	helper.Put(ob.startRefitTurn, "@startRefitTurn");
	}
	{
	// Both localisedName and customName are written, each under its own key.
	helper.Put(ob.localisedName, "@localisedName");
	}
	{
	helper.Put(ob.customName, "@customName");
	}
	{
	// constructionTrait is the last field written and is stored as a nested object.
	helper.PutObject(ob.constructionTrait, "@constructionTrait");
	}
		return helper.GetSerializedData();
	}

	/// <summary>
	/// Reads back every key written by SerializeImpl. The sixteen plain values go through typed
	/// locals and are copied into the new Vehicle one at a time.
	/// </summary>
	private static Valrovel.Vehicle UnserializeImpl_Valrovel_Vehicle(byte[] data)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(data);
		Valrovel.Vehicle ob = new Valrovel.Vehicle();
		// Locals cover only the string, bool and int fields; the object fields are set through
		// GetObject callbacks.
		string ___idLegacy;
		string ___guid;
		string ___guidVehicleDesign;
		bool ___isRushBuild;
		bool ___isTemplate;
		int ___supplementaryCount;
		int ___remainingConstructionTime;
		int ___remainingRefitTime;
		int ___buildCost;
		int ___fittingCost;
		int ___buildTime;
		int ___fittingTime;
		int ___startBuildTurn;
		int ___startRefitTurn;
		string ___localisedName;
		string ___customName;
		helper.Get(out ___idLegacy, "@idLegacy");
		ob.idLegacy = ___idLegacy;
		helper.Get(out ___guid, "@guid");
		ob.guid = ___guid;
		helper.Get(out ___guidVehicleDesign, "@guidVehicleDesign");
		ob.guidVehicleDesign = ___guidVehicleDesign;
		helper.Get(out ___isRushBuild, "@isRushBuild");
		ob.isRushBuild = ___isRushBuild;
		helper.Get(out ___isTemplate, "@isTemplate");
		ob.isTemplate = ___isTemplate;
		// The contractor is assigned inside the callback, so ob.contractor is set only when the
		// helper invokes it.
		helper.GetObject<Valrovel.Data.Contractor>(o => ob.contractor = o, "@contractor");
		helper.GetObject<Valrovel.Data.VehiclePart>(o => ob.booster = o, "@booster");
		helper.GetObject<Valrovel.Data.VehiclePart>(o => ob.upper = o, "@upper");
		// All three parts are read as VehiclePart, matching the three separate PutObject calls.
		helper.GetObject<Valrovel.Data.VehiclePart>(o => ob.supplementary = o, "@supplementary");
		// supplementaryCount is read as a plain int after the part objects.
		helper.Get(out ___supplementaryCount, "@supplementaryCount");
		ob.supplementaryCount = ___supplementaryCount;
		helper.GetObject<Valrovel.Data.VehicleUpgrade>(o => ob.vehicleUpgrade = o, "@vehicleUpgrade");
		helper.Get(out ___remainingConstructionTime, "@remainingConstructionTime");
		ob.remainingConstructionTime = ___remainingConstructionTime;
		helper.Get(out ___remainingRefitTime, "@remainingRefitTime");
		ob.remainingRefitTime = ___remainingRefitTime;
		helper.Get(out ___buildCost, "@buildCost");
		ob.buildCost = ___buildCost;
		helper.Get(out ___fittingCost, "@fittingCost");
		ob.fittingCost = ___fittingCost;
		helper.Get(out ___buildTime, "@buildTime");
		ob.buildTime = ___buildTime;
		helper.Get(out ___fittingTime, "@fittingTime");
		ob.fittingTime = ___fittingTime;
		helper.Get(out ___startBuildTurn, "@startBuildTurn");
		ob.startBuildTurn = ___startBuildTurn;
		helper.Get(out ___startRefitTurn, "@startRefitTurn");
		ob.startRefitTurn = ___startRefitTurn;
		helper.Get(out ___localisedName, "@localisedName");
		ob.localisedName = ___localisedName;
		helper.Get(out ___customName, "@customName");
		ob.customName = ___customName;
		// The trait type comes from the Model.ConstructionTraits namespace, unlike the Data types
		// above, and it is assigned by callback.
		helper.GetObject<Valrovel.Model.ConstructionTraits.ConstructionTrait>(o => ob.constructionTrait = o, "@constructionTrait");
		return ob;
	}

}
