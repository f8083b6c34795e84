using Valrovel.Common.Utilities;
using System;
using System.Collections.Generic;
using Valrovel.Model;
using Valrovel.Model.AstronautTraits;
using Valrovel.Model.ConstructionTraits;
using Valrovel.View;
using static Valrovel.Data;
using Newtonsoft.Json;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;

namespace Valrovel
{
	/// <summary>
	/// Identity is the guid: two instances with the same guid are equal and hash alike.
	/// </summary>
	[JsonObject]
	public class CrewMember : IEquatable<CrewMember>
	{
		public enum Type
		{
			Astronaut,
		}

		public enum State
		{
			Available,  //Ready to complete a mission
			Mission,    //Performing a Mission
			Rehab,      //Discharging from Medical
			Retired,    //Retired (Too Old)
			Dead,       //Killed On Mission
			Fired,      //Fired By Player (may be allowed to work but not attach to the player agency)
			Station,    //CrewMember is on a space station
			Training,   //CrewMember is undergoing mission specific training
			Assigned,	//CrewMember is assigned to the mission, but the mission has not started yet
			MarsStay,   //CrewMember is staying on the surface of Mars after a final Mars mission
			MarsReturn, //CrewMember has returned from Mars and is now complete
		}

		public enum Gender
		{
			Male,
			Female,
		}

		public string firstName;
		public string lastName;
		public string customName;
		public string guid;
		public Agency agency;

		[@JsonIgnore]
		public bool isMale {get {return gender == Gender.Male;}}

		[@JsonIgnore]
		public bool isFemale {get {return gender == Gender.Female;}}

		public Type type;
		public Gender gender;
		public string portraitAssetId;

		public Date birthDate;
		public Date retirementDate;
		public int monthlySalary;
		public int hireCost;

		public State state;
		public int stateDuration;

		public int employmentLength;
		public int postEmploymentLength;

		public AstronautTrait.TraitId traitId;
		private AstronautTrait trait;

		public List<Mission> missions = new List<Mission>();

		public CrewMember()
		{
			traitId = AstronautTrait.TraitId.Trait_None;
		}

		/// <summary>
		/// Copies every field but missions and the cached trait; the copy starts with an empty
		/// mission list and resolves its trait again on first use.
		/// </summary>
		public CrewMember(CrewMember crewMember)
		{
			guid = crewMember.guid;
			firstName = crewMember.firstName;
			lastName = crewMember.lastName;
			customName = crewMember.customName;
			agency = crewMember.agency;
			type = crewMember.type;
			gender = crewMember.gender;
			portraitAssetId = crewMember.portraitAssetId;

			birthDate = crewMember.birthDate;
			retirementDate = crewMember.retirementDate;
			monthlySalary = crewMember.monthlySalary;
			hireCost = crewMember.hireCost;

			state = crewMember.state;
			stateDuration = crewMember.stateDuration;

			employmentLength = crewMember.employmentLength;
			postEmploymentLength = crewMember.postEmploymentLength;

			traitId = crewMember.traitId;
		}

		[@JsonIgnore]
		public bool isValid {get {return birthDate != null && retirementDate != null;}}

		[@JsonIgnore]
		public bool isEmployable { get { return state != State.Retired && state != State.Dead && state != State.Fired; } }

		public string Name
		{
			get
			{
				if (string.IsNullOrWhiteSpace(customName))
				{
					// Returns an empty name when localisation is not loaded, rather than raw name
					// keys.
					if (Localisation.instance == null)
						return string.Empty;

					string nameLocalised = Localisation.instance.Localise("Name_" + firstName);
					var lastNameLocalised = Localisation.instance.Localise("Name_" + lastName);
					//show localised name if possible, otherwise base name data

					if (agency != null)
					{
						// Chinese and Japanese agencies put the family name first.
						if (agency.type == Agency.Type.China || agency.type == Agency.Type.Japan)
							return $"{lastNameLocalised} {nameLocalised}";
					}

					return $"{nameLocalised} {lastNameLocalised}";
				}
				return customName;
			}
		}

		public string ShortName
		{
			get
			{
				if (string.IsNullOrWhiteSpace(customName))
				{
					if (Localisation.instance == null)
						return string.Empty;

					return Localisation.instance.Localise("Name_" + lastName);
				}
				return customName;
			}
		}

		public override int GetHashCode()
		{
			// Falls back to reference hashing without a guid; a guid set after insertion into a
			// hash set moves the item's bucket.
			if (guid == null)
				return base.GetHashCode();

			return guid.GetHashCode();
		}

		public bool Equals(CrewMember other)
		{
			// Throws when other is null.
			return this.guid == other.guid;
		}

		public override bool Equals(object obj)
		{
			if (obj is CrewMember)
			{
				return this.Equals((CrewMember)obj);
			}

			return false;
		}

		public string GetStatsId()
		{
			return "Crew_" + (guid ?? String.Empty);
		}

		public override string ToString()
		{
			return $"{Name} ({type})";
		}

		[@JsonIgnore]
		public AstronautTrait Trait { get { return trait ?? (trait = Controller.Instance.simulation.GetAstronautTrait(traitId)); } }

		/// <summary>
		/// Order matters: a final Mars mission outranks a station stay, and only the plain rehab
		/// path gets trait and vehicle adjustments.
		/// </summary>
		public void SetPostMissionState(bool spaceStation, Vehicle vehicle, bool isFinalMarsMission)
		{
			if (isFinalMarsMission)
			{
				state = State.MarsStay;
				stateDuration = Data.GetCrewMarsStayTime();
			}
			else if (spaceStation)
			{
				state = State.Station;
				stateDuration = Data.GetCrewSpaceStationTime();
			}
			else
			{
				state = State.Rehab;
				stateDuration = Data.GetCrewRecuperationTime();
				
				if(Trait.Id == AstronautTrait.TraitId.Trait_Athlete || Trait.Id == AstronautTrait.TraitId.Trait_Athlete2) {
					// Increase recovery time by a flat percentage, increasing the value by the trait value.
					stateDuration = MathUtility.RoundToInt(stateDuration + stateDuration * (Trait.Value / 100f));
				}

				// Only vehicle construction traits can skip Astronaut recovery, skip the bonus if they can and set
				// to available
				if (vehicle?.ConstructionTrait != null
				    && vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewRecuperation))
				{
					// The vehicle effect runs after the Athlete change, so it overrides it and
					// skips rehab entirely.
					stateDuration = 0;
					state = State.Available;
				}
			}
		}
	}
}
