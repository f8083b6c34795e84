/*
 * Groups research unlock IDs by unlock type. Add creates a type's list on first use and appends
 * every given ID, duplicates included. The indexer throws KeyNotFoundException for a type never
 * added.
 */
using System.Collections.Generic;

namespace Valrovel.Model
{
	public class ResearchUnlockContainer
	{
		public enum UnlockType
		{
			Building,
			Mission,
			Payload,
			Vehicle,
			Part,
			Mechanic
		}

		public readonly Dictionary<UnlockType, List<string>> unlocks = new Dictionary<UnlockType, List<string>>();

		public List<string> this[UnlockType type]
		{
			get { return unlocks[type]; }
		}

		public ResearchUnlockContainer()
		{
			unlocks.Clear();
		}

		public void Add(UnlockType type, params string[] unlock)
		{
			if (!unlocks.ContainsKey(type))
				unlocks.Add(type, new List<string>());
			
			unlocks[type].AddRange(unlock);
		}
	}
}
