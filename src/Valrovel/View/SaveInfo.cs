/*
 * Serializable record for one save slot: its name, time and type, game progress such as turn, era
 * and scenario, the human and AI agencies with their Mars readiness, and summary figures such as
 * funds, income, science and research progress. It is written to JSON without reference tracking.
 * Equality and hashing use only name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrovel.View
{
	[JsonObject(IsReference = false)]
	public class SaveInfo : IEquatable<SaveInfo>
	{
		public string name;
		public DateTime time;
		public SaveType type;

		public int turn;
		public int era;
		public int count;
		public string scenario;
		public bool midMission;

		public Agency.Type human;
		public List<Agency.Type> ai;
		public List<int> aiMarsReadiness;
		public string customName;
		public string customSprite;

		// Summary info.
		public int funds;
		public int income;
		public int support;
		public int science;
		public int scienceIncome;
		public int saveNumber;
		public string version;

		public string displayName;
		public string missionLocalisationTag;
		public string lastLocalisationTag;
		public string researchLocalisationTag;
		public int researchAmount;
		public int targetResearchAmount;
		public int marsReadiness;
		public int[] completedMilestonePositions;

		/// <summary>
		/// Hash and both Equals overloads use name alone, so two infos with the same name but other
		/// fields differing are equal, and a HashSet or dictionary keeps only one of them.
		/// </summary>
		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public bool Equals(SaveInfo other)
		{
			return name == other.name;
		}

		public override bool Equals(object obj)
		{
			// Any object that is not a SaveInfo compares unequal.
			return obj is SaveInfo && Equals((SaveInfo)obj);
		}
	}
}
