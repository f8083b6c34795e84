public partial class BinarySerializer
{
	/// <summary>
	/// Writes the mission simulation state: resources, actions, lookups, event pools, weights,
	/// counters and the current task and phase position, each under a key named after its field.
	/// </summary>
	private static byte[] SerializeImpl(Valrovel.View.MissionGameplaySimulation.GameplayData ob, int objectReference)
	{
		BinarySerializerHelper helper = BinarySerializerHelper.Get(objectReference);
	{
	// validResources uses PutPrimitiveList rather than PutObject, so it is written as a list of
	// primitive values.
	helper.PutPrimitiveList(ob.validResources, "@validResources");
	}
	{
	// The action history, action list and the lookup tables that follow are each written as a
	// single nested object.
	helper.PutObject(ob.actionsHistory, "@actionsHistory");
	}
	{
	helper.PutObject(ob.actionsList, "@actionsList");
	}
	{
	helper.PutObject(ob.taskRewardsLookup, "@taskRewardsLookup");
	}
	{
	helper.PutObject(ob.actionEventLookup, "@actionEventLookup");
	}
	{
	helper.PutObject(ob.eventActionLookup, "@eventActionLookup");
	}
	{
	helper.PutObject(ob.uniqueEventsUsed, "@uniqueEventsUsed");
	}
	{
	helper.PutObject(ob.initialResourcesLookup, "@initialResourcesLookup");
	}
	{
	helper.PutObject(ob.currentResourcesLookup, "@currentResourcesLookup");
	}
	{
	helper.PutObject(ob.targetResourcesLookup, "@targetResourcesLookup");
	}
	{
	helper.PutObject(ob.activeModules, "@activeModules");
	}
	{
	helper.PutObject(ob.disabledActions, "@disabledActions");
	}
	{
	helper.PutObject(ob.positiveEvents, "@positiveEvents");
	}
	{
	helper.PutObject(ob.negativeEvents, "@negativeEvents");
	}
	{
	// The total weights are stored as plain values alongside the positive and negative event
	// collections written above.
	helper.Put(ob.positiveEventsTotalWeight, "@positiveEventsTotalWeight");
	}
	{
	helper.Put(ob.negativeEventsTotalWeight, "@negativeEventsTotalWeight");
	}
	{
	// The key copies the field name exactly.
	helper.Put(ob.reliabiltyModifier, "@reliabiltyModifier");
	}
	{
	helper.Put(ob.baseActionCount, "@baseActionCount");
	}
	{
	helper.Put(ob.tempActionCount, "@tempActionCount");
	}
	{
	// currentTaskIndex and currentPhaseIndex record where the simulation stands within the
	// mission's phases and tasks.
	helper.Put(ob.currentTaskIndex, "@currentTaskIndex");
	}
	{
	helper.Put(ob.currentPhaseIndex, "@currentPhaseIndex");
	}
	{
	helper.Put(ob.turnRemaining, "@turnRemaining");
	}
	{
	helper.Put(ob.maxTurnCount, "@maxTurnCount");
	}
	{
	// The action counts and the turn error count are the last plain values written before the data
	// is returned.
	helper.Put(ob.currentActionCount, "@currentActionCount");
	}
	{
	helper.Put(ob.currentUnusedActions, "@currentUnusedActions");
	}
	{
	helper.Put(ob.currentTurnErrorCount, "@currentTurnErrorCount");
	}
		return helper.GetSerializedData();
	}

}
