/*
 * Defines the message types that carry game actions and state changes, such as universe lifecycle,
 * agency actions, missions, crew, events and AI plans, for SceneController to subscribe to through
 * clientStream.Listen. Each nested class derives from Message, which adds a fixed 16-slot error
 * buffer, a sender and a random state. The sender, errors and _meta fields are marked JsonIgnore,
 * so Newtonsoft.Json writes only randomState and each subclass's payload fields. Most subclasses
 * override ToString to give an uppercase log line. Several of those look up a mission or vehicle
 * design on the agency by guid, so they need the agency field set before they are printed.
 */
using System;
using System.ComponentModel;
using Valrovel.TechTrees.Runtime;
using static Valrovel.Data;
using Messages;
using Newtonsoft.Json;

namespace Valrovel.View {
/// <summary>
/// Serves only as a container; every message type and EventOccurance are nested inside it and named
/// as NetMessages.X elsewhere.
/// </summary>
public class NetMessages {
	/// <summary>
	/// Base of every message; ListenUpdate in SceneController constrains its type parameter to this
	/// class.
	/// </summary>
	public class Message : IMessage {
		/// <summary>
		/// Stores the error in the first slot that is null or empty and stops there. Once all 16
		/// slots hold text, further errors are not stored. Example: right after ClearErrors every
		/// slot is "", so the first call fills slot 0 and the second fills slot 1.
		/// </summary>
		public void AddError(string error) {
			for (int i = 0; i < errors.Length; i++) {
				if (string.IsNullOrEmpty(errors[i])) {
					errors[i] = error;
					return;
				}
			}
		}

		/// <summary>
		/// Resets slots to "" rather than null; AddError treats both as free, so either state works
		/// for reuse.
		/// </summary>
		public void ClearErrors() {
			for (int i = 0; i < errors.Length; i++) {
				errors[i] = "";
			}
		}

		/// <summary>
		/// Not serialised, so a deserialised message has a null sender until something on the
		/// receiving side assigns it.
		/// </summary>
		[JsonIgnore] public Client sender;
		public string randomState;
		/// <summary>
		/// Fixed capacity of 16, allocated per message; AddError never grows it.
		/// </summary>
		[JsonIgnore] public string[] errors = new string[16];
		[JsonIgnore] public bool _meta;
	}

	#region Universe Messages

	public class UniverseCreate : Message {
		public Universe universe;
		public Scenario scenario;
		public Scenario.Modification modification;

		/// <summary>
		/// The cast to object lets ?? combine a Scenario with a string, so a null scenario prints
		/// as "None".
		/// </summary>
		public override string ToString() {
			return string.Format("INIT {0} WITH SCENARIO {1}",
				universe,
				scenario ?? (object)"None");
		}
	}

	public class UniverseStart : Message {
		public Universe universe;

		public override string ToString() {
			return string.Format("START {0}", universe);
		}
	}

	public class UniverseAdvanceTurn : Message {
		public Universe universe;

		public override string ToString() {
			return string.Format("ADVANCE TURN {0}", universe);
		}
	}

	/// <summary> Populate events for the turn. </summary>
	public class PopulateUniverseEvents : Message {
		public EventOccurance[] events;

		public override string ToString() {
			// A null events array prints "No Events" instead of calling ToLine on null.
			return string.Format("GENERATED EVENTS {0}", events != null ? events.ToLine() : "No Events");
		}
	}

	public class AgencyCheat : Message {
		public Agency agency;
		public Simulation.Cheat cheat;
		/// <summary>
		/// Defaults to true, so a cheat message that never sets this field turns the cheat on.
		/// </summary>
		public bool isActive = true;

		public override string ToString() {
			return string.Format("{0} APPLIES {1} CHEAT", agency, cheat);
		}
	}

	public class AgencyCreate : Message {
		public Agency agency;
		public Agency.Type type;
		public bool isAI;
		public Scenario.AgencySetup.CustomData customData;

		public override string ToString() {
			return string.Format("NEW {1} AGENCY {0} - IS AI '{2}'",
				agency,
				type,
				isAI);
		}
	}

	public class AgencyEndTurn : Message {
		public Agency agency;
		/// <summary>
		/// Json.NET consults DefaultValue only when its DefaultValueHandling setting ignores or
		/// populates defaults. Otherwise skip is written like any other bool.
		/// </summary>
		[DefaultValue(false)] public bool skip;

		public override string ToString() {
			return string.Format("{0} COMMITS TURN (skip={1})",
				agency,
				skip);
		}
	}

	public class AgencySetAI : Message {
		public Agency agency;
		public bool isAI;
		/// <summary>
		/// Carried in the payload but left out of the log line.
		/// </summary>
		public int milestoneTargetsPathIndex;

		public override string ToString() {
			return string.Format("{0} AI SET TO {1}",
				agency,
				isAI);
		}
	}

	public class AgencySetActiveResearch : Message {
		public Agency agency;
		public TechNodeData node;
		public string research;

		public override string ToString() {
			// Only research appears in the log; the node field is not printed.
			return string.Format("SET {0} RESEARCH QUEUE TO {1}",
				agency,
				research.ToJoined());
		}
	}

	public class AgencyBuyPlotLegacy : Message {
		public Agency agency;
		public Plot plot;
		public bool isFree;

		public override string ToString() {
			return string.Format("{0} BUYS {1}",
				agency,
				plot);
		}
	}

	public class BuildingCreateLegacy : Message {
		public Agency agency;
		[DefaultValue(false)] public bool initial;
		public Building building;
		public int age;
		public Blueprint blueprint;
		public int x, y, rotation;
		public bool isRebuild;
		public bool isFree;

		public override string ToString() {
			// The suffix is joined onto the format string itself. With initial true and agency A,
			// blueprint B at 3,4 rotated 90, the line reads "A CREATE B at 3,4 rotated 90
			// (initial)".
			return string.Format("{0} CREATE {1} at {2},{3} rotated {4}" + (initial ? " (initial)" : ""),
				agency, blueprint, x, y, rotation);
		}
	}

	#endregion

	#region Agency Messages

	/// <summary>
	/// Shares the agency field across the messages in this region that inherit it. Others below,
	/// such as PersonnelSetGroup and the mission messages, declare their own agency and are not
	/// BaseMessages.
	/// </summary>
	public abstract class BaseMessage : Message {
		public Agency agency;
	}

	public class BaseLayoutCreate : BaseMessage {
		public string name;
		public Data.BaseLayout baseLayout;

		public override string ToString() {
			return string.Format("{0} Base Layout {1}",
				agency,
				name);
		}
	}

	public class BlockerRemove : BaseMessage {
		public Blocker blocker;
		public bool isFree;

		public override string ToString() {
			return string.Format("{0} CLEARED {1}",
				agency,
				blocker);
		}
	}

	/// <summary>
	/// Has no ToString override, so logging it gives the default object text, which is the type
	/// name.
	/// </summary>
	public class BuildingCreate : BaseMessage {
		public Data.Building building;
		public int age;
		public bool isRebuild;
		public bool isFree;
		public bool isImmediate;
		public bool ignoreDependencies;
	}

	public class BuildingDestroy : BaseMessage {
		public Data.Building building;

		public override string ToString() {
			return string.Format("{0} DESTROY {1}",
				agency,
				building);
		}
	}

	public class PersonnelSetGroup : Message {
		public Agency agency;
		public Personnel personnel;
		public Data.Blueprint.Group group;
	}

	public class VehicleDesignSave : Message {
		public Agency agency;
		public VehicleDesign vehicleDesign;

		public override string ToString() {
			return string.Format("{0} CREATE VEHICLE DESIGN {1}",
				agency,
				vehicleDesign.Name);
		}
	}

	public class VehicleDesignDelete : Message {
		public Agency agency;
		public string vehicleDesignGuid;

		public override string ToString() {
			// Resolves the guid against the agency's current designs. If none matches, it prints
			// "UNFOUND DESIGN"; agency itself must be non-null or the Find call throws.
			var vd = agency.vehicleDesigns.Find(x => x.guid == this.vehicleDesignGuid);
			return string.Format("{0} DELETE VEHICLE DESIGN {1}",
				agency,
				vd != null ? vd.Name : "UNFOUND DESIGN");
		}
	}

	public class MissionCreate : Message {
		public Agency agency;

		public string missionGuid;
		public MissionTemplateInstance templateInstance;
		public MissionTemplate.RequestMissionContext requestMissionContext;
		public MissionTemplate.RequestMissionType requestMissionType;

		public override string ToString() {
			// Dereferences templateInstance.template, so both must be set before the message is
			// logged.
			return string.Format("{0} CREATE {1} MISSION",
				agency,
				templateInstance.template.id);
		}
	}

	/// <summary>
	/// Mission build and schedule messages inherit planState, which defaults to Confirmed unless
	/// the sender picks another stage.
	/// </summary>
	public abstract class PlanStage : Message {
		public Mission.EPlanState planState = Mission.EPlanState.Confirmed;
	}

	public class MissionPayloadBuildOrModify : PlanStage {
		public Agency agency;
		public string missionGuid;
		public Data.Payload payload;
		public bool immediate;
		public bool isFree;

		public override string ToString() {
			// If no mission has this guid, m is null and string.Format prints it as an empty
			// string rather than throwing.
			var m = agency.missions.Find(x => x.guid == missionGuid);
			return string.Format("{0} BUILD PAYLOAD {1} FOR MISSION {2}",
				agency,
				payload.modelName,
				m);
		}
	}

	public class MissionPayloadScrap : Message {
		public Agency agency;
		public string missionGuid;

		public override string ToString() {
			var m = agency.missions.Find(x => x.guid == missionGuid);
			return string.Format("{0} SCRAP PAYLOAD FOR MISSION {1}",
				agency,
				m);
		}
	}

	public class MissionVehicleBuildOrModify : PlanStage {
		public Agency agency;
		public string missionGuid;
		public VehicleDesign vehicleDesign;
		public bool isRefit;
		public bool immediate;
		public bool isFree;

		public override string ToString() {
			var m = agency.missions.Find(x => x.guid == missionGuid);
			return string.Format("{0} BUILD VEHICLE {1} FOR MISSION {2}",
				agency,
				vehicleDesign.Name,
				m);
		}
	}

	public class MissionVehicleScrap : Message {
		public Agency agency;
		public string missionGuid;

		public override string ToString() {
			var m = agency.missions.Find(x => x.guid == missionGuid);
			return string.Format("{0} SCRAP VEHICLE FOR MISSION {1}",
				agency,
				m);
		}
	}

	public class MissionScheduleOrReschedule : PlanStage {
		public Agency agency;
		public string missionGuid;
		public string[] astronauts;
		public MissionTraining missionTraining;
		public int launchTurn;
		public LaunchRecommendation launchRecommendation;

		public override string ToString() {
			// Unlike the other mission lookups, this reads m.template.id, so the mission must
			// already exist on the agency or ToString throws.
			var m = agency.missions.Find(x => x.guid == missionGuid);
			return string.Format("{0} SCHEDULE {1} MISSION FOR TURN {2}",
				agency,
				m.template.id,
				launchTurn);
		}
	}

	public class MissionSucceedLaunch : Message {
		public Agency agency;
		public string missionGuid;
		public Valrovel.Model.LaunchConditions.LaunchConditions.State launchConditionsState;
		public Mission.LaunchResult launchResult;

		public override string ToString() {
			return string.Format("{0} SUCCESSFUL LAUNCH OF MISSION GUID {1}",
				agency,
				missionGuid);
		}
	}
	
	public class MissionFailLaunch : Message {
		public Agency agency;
		public string missionGuid;
		public Valrovel.Model.LaunchConditions.LaunchConditions.State launchConditionsState;
		public Mission.LaunchResult launchResult;

		public override string ToString() {
			return string.Format("{0} FAILED LAUNCH OF MISSION GUID {1}",
				agency,
				missionGuid);
		}
	}
	
	public class MissionTaskRestart : Message {
		public string missionGuid;
		public Agency agency;
	}

	public class MissionAbort : Message {
		public string missionGuid;
		public Agency agency;

		public override string ToString() {
			var m = agency.missions.Find(x => x.guid == missionGuid);
			return string.Format("{0} ABORT MISSION {1}",
				agency,
				m);
		}
	}

	public class MissionFinish : Message {
		public Agency agency;

		public string missionGuid;
		public bool isFatal;
		/// <summary>
		/// Obsolete only raises compiler warnings where the field is used; Json.NET still
		/// serialises it.
		/// </summary>
		[Obsolete] public MissionTemplate.MissionReward missionReward;
		public MissionTemplate.MissionPenalty missionPenalty;
		public bool bonusObjectiveMet;
		/// <summary>
		/// Unless the sender sets them, marsReadinessExperience holds its type's default and
		/// isMarsPreparationMission is false.
		/// </summary>
		public MarsReadiness.Experience marsReadinessExperience = default;
		public bool isMarsPreparationMission = false;
		public int turnsRemaining;
		public Agency jointAgency;
		public bool success;

		public override string ToString() {
			return string.Format("{0} FINISH MISSION",
				agency);
		}
	}

	public class MissionPhaseFinish : Message {
		public Agency agency;

		public string missionGuid;
		public string missionTemplateID;
		public int phaseIndex;
		public int turnsRemaining;
		public Mission.ResourceModifier[] resourceModifiers;
		public MarsReadiness missionMarsReadiness;
		public int totalPhases;
		public bool bonusObjectiveMet;
	}

	public class GameFinish : Message {
		public Agency agency;
		public string missionGuid;
	}

	public class CrewMemberRename : Message {
		public Agency agency;
		public CrewMember crew;
		public string guid;
		public string customName;
	}

	public class CrewAddRecruit : Message {
		public Agency agency;
		public string guid;
		public CrewMember.Type type;
		public CrewMember.Gender gender;
		public string firstName;
		public string lastName;
		public string customName;
		public string portraitAssetId;
		public Date birthDate;
		public Date retirementDate;
		public Valrovel.Model.AstronautTraits.AstronautTrait.TraitId trait;
		public int monthlySalary;
		public int hireCost;
	}

	public class CrewRemoveRecruit : Message {
		public Agency agency;
		public string guid;
	}

	public class CrewHire : Message {
		public Agency agency;
		public string guid;
		public string firstName;
		public string lastName;
		public string customName;
		public CrewMember.Type type;
		public Date birthDate;
		public Date retirementDate;
		public int monthlySalary;
		public int hireCost;
		public CrewMember.State state;
		public int stateDuration;
		public Valrovel.Model.AstronautTraits.AstronautTrait.TraitId trait;

		public override string ToString() {
			return string.Format("{0} HIRE CREW {1} ({2})", agency, firstName, type);
		}
	}

	public class CrewDismiss : Message {
		public Agency agency;
		public string guid;
		public string firstName;
		public string lastName;
		public string customName;

		public override string ToString() {
			return string.Format("{0} DISMISS CREW {1}", agency, firstName);
		}
	}

	public class DiplomacyModify : Message {
		public Agency agencyA, agencyB;
		public int statusPoints;
		public override string ToString() {
			return string.Format("MODIFY DIPLOMACY BETWEEN {0} AND {1} TO RATING {2}",
				agencyA, agencyB, statusPoints);
		}
	}
	
	public class ContractorFavourModify : Message {
		public string contractorID;
		public int newFavour;
		public Agency agency;
		
		public override string ToString() {
			// The contractor name comes from the Localisation singleton under the key "Name_" plus
			// contractorID. Logging this message therefore needs that singleton to be available.
			return string.Format("MODIFY FAVOUR BETWEEN AGENCY {0} AND CONTRACTOR {1} TO {2}",
				agency, ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + contractorID, null), newFavour);
		}
	}
	
	#endregion

	#region Event

	/// <summary>
	/// A plain record rather than a Message, used as the element type of
	/// PopulateUniverseEvents.events.
	/// </summary>
	public class EventOccurance {
		public Event @event;
		public Event.Context context;

		public override string ToString() {
			return string.Format("{0} OCCURED ({1})", @event, context);
		}
	}

	public class EventOptionChosen : Message {
		public Event @event;
		public Event.Context context;
		public int option;
		public int[] effects;

		public override string ToString() {
			// The placeholders are out of order on purpose: option ({2}) prints before the event
			// ({0}). Unlike PopulateUniverseEvents, effects has no null check here, so it must be
			// set before logging.
			return string.Format("CHOSE OPTION {2} FOR {0} ({1}) (EFFECT INDICES {3})", @event, context, option, effects.ToLine());
		}
	}

	public class EventBackground : Message {
		public Event @event;
		public Event.Context context;

		public override string ToString() {
			return string.Format("EVENT {0} ({1}) BACKGROUND EFFECTS", @event, context);
		}
	}

	#endregion

	#region Missions

	public class MissionRequest : Message {
		public Agency agency;
		public string milestoneMissionID;
		public MissionTemplate template;
		public MissionTemplate.RequestMissionContext requestMissionContext;
		public MissionTemplate.RequestMissionType requestMissionType;
		public MissionTemplate.VariationData requestVariationData;
		public bool randomPayload;
		public int payloadAdditionalScienceModules;
		/// <summary>
		/// Unless the sender sets them, each ...Modifier field defaults to 100 and each ...Change
		/// field to 0, so a request that leaves them alone carries these values.
		/// </summary>
		public int payloadMassModifier = 100;
		public int driftModifier = 100;
		public int powerModifier = 100;
		public int reliabilityChange = 0;
		public int maxTurnsChange = 0;
		public int completionScienceModifier = 100;
		public int completionFundsModifier = 100;
		public int completionPRModifier = 100;
		public int turnsUntilNextMissionRequest;
		public bool isJointMission = false;
		public float advancePaymentPercentage;
		public Agency friendlyAgency;
		public bool isJointPrompt = false;

		/// <summary>
		/// Declared here but not used by any field of this class.
		/// </summary>
		public enum EType {
			Any,
			Request,
			Joint
		}

		public override string ToString() {
			// Localises the milestone mission id with the same "Name_" key prefix that
			// ContractorFavourModify uses.
			return string.Format("REQUEST MISSION (BASED ON MISSION: {0}) OFFERED TO {1}", ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + this.milestoneMissionID, null), this.agency);
		}
	}

	public class CreateMissionPath : Message {
		public Agency agency;
		public string missionGUID;
		public float launchAngle;
		public float planeAngle;
	}

	public class DestroyMissionPath : Message {
		public Agency agency;
		public string missionGUID;
	}

	#endregion

	#region AI Plans

	/// <summary>
	/// One message type covers every kind of AI action. The mission, vehicle, building and
	/// crew-member field groups sit side by side, and nothing in this class ties them to
	/// actionType.
	/// </summary>
	public class AIActionCreate : Message {
		public Agency agency;
		public AIStrategy.AIAction.EType actionType;
		public AIStrategy.AIAction.EState actionState;
		public string guid;
		public string id;
		public bool isPriority = false;
		public string researchId;

		//mission
		public string missionGuid;
		public MissionTemplateInstance templateInstance;
		public MissionTemplate.RequestMissionContext requestMissionContext;
		public MissionTemplate.RequestMissionType requestMissionType;
		public Data.Payload payload;
		//vehicle
		public VehicleDesign vehicleDesign;
		//building
		public Building building;
		//crew member
		public string crewMemberGuid;
		public CrewMember.State crewMemberState;
		public int crewMemberStateDuration;
	}
	
	/// <summary>
	/// Finds the action through the same guid that AIActionCreate carried; only the state changes.
	/// </summary>
	public class AIActionUpdate : Message {
		public Agency agency;
		public AIStrategy.AIAction.EState actionState;
		public string guid;
	}
	
	/// <summary>
	/// Identifies the action to drop by that same guid.
	/// </summary>
	public class AIActionRemove : Message {
		public Agency agency;
		public string guid;
	}

	/// <summary>
	/// Has no ToString override, so its log line is the type name.
	/// </summary>
	public class ChangeDifficulty : Message {
		public Data.EDifficulty missionDifficulty;
		public Data.EDifficulty resourceDifficult;
		public Data.EDifficulty aiDifficulty;
		public Data.EAutoResolve autoResolve;
		public Agency agency;
	}
	
	#endregion
}
}
