using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.View.Cinematics
{
    /// <summary>
    /// Filter logic for resolving whether a CinematicSetup is valid to play, given a cinematic data context. 
    /// Used to decide which CinematicSetup/prefab to use for each particular context.
    /// i.e
    ///     Valid for a Request Mission
    ///     InValid for a Payload Related mission
    /// </summary>
    public class AgencyValidator : CinematicValidator
    {
        public List<Agency.Type> agencyTypes;

        public override ETag Tag
        {
            get { return ETag.Agency; }
        }

        public override bool Validate(CinematicData data)
        {
            if (data.agency == null)
                return false;
            // A null agency always fails; an empty list rejects every agency.
            return agencyTypes.Contains(data.agency.type);
        }
    }
    
    /// <summary>
    ///Filters by which cinematicAsset is being played at the time for the current area (e.g Vehicle_Built....Vehicle_Vertical_Assembly....Vehicle_MockLaunch)
    /// </summary>
    public class CinematicAssetValidator : CinematicValidator
    {
        [Popup("GetCinematicAssetIds")]
        public List<string> cinematicAssetIds;

        private IEnumerable<string> GetCinematicAssetIds()
        {
            return  DataUtility.GetCinematicAssetIds(ModuleView.EType.Base);
        }
        
        public override ETag Tag
        {
            get { return ETag.CinematicAsset; }
        }

        public override bool Validate(CinematicData data)
        {
            // Exact id match; a null or empty list rejects all data.
            return  cinematicAssetIds.Contains(data.cinematicAssetId);
        }
    }
    
    public abstract class CinematicValidator : ScriptableObject
    {
        /// <summary>
        /// Flag values are powers of two so tags can be combined, e.g. Agency | Planet is 5.
        /// </summary>
        [Flags] public enum ETag
        {
            Agency = 1 << 0,
            Mission = 1 << 1,
            Planet = 1 << 2,
            Payload = 1 << 3,
            Vehicle = 1 << 4,
            CinematicAsset = 1 << 5,
            MissionState = 1 << 6,
            LaunchRequirement = 1 << 7,
            LaunchState = 1 << 8,
            Crew = 1 << 9,
            Fatal = 1 << 10,
            Milestone = 1 << 11,
            Request = 1 << 12,
            Building = 1 << 13,
            JointAgency = 1 << 14
        }

        public abstract ETag Tag { get; }

        public abstract bool Validate(CinematicData data);

        protected virtual void Reset()
        {
        }

        protected virtual void OnValidate()
        {
        }

        public override string ToString()
        {
            return Tag.ToString();
        }

        public static string TagToEventReference(ETag tag)
        {
            return tag.ToString();
        }
    }
    
    /// <summary>
    ///Filters by which what kind of mission type we are in.
    /// </summary>
    public class CrewedValidator : CinematicValidator
    {
        public EType crewType;

        public enum EType
        {
            Any,
            Crewed,
            NonCrewed,
        }
        
        public override ETag Tag
        {
            get { return ETag.Crew; }
        }

        public override bool Validate(CinematicData data)
        {
            if (data.mission == null)
                return false;

            switch (crewType)
            {
                case EType.Crewed:
                    // Crewed means the template needs at least one crew member; any value at or
                    // below zero counts as uncrewed.
                    return data.mission.template.minCrew > 0;
                case EType.NonCrewed:
                    return data.mission.template.minCrew <= 0;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// Filters by which fatal type we are in (i.e Whether we have enough remaining progress so far in the campaign to afford failure, and survive)
    /// </summary>
    public class FatalValidator : CinematicValidator
    {
        public EType fatalType;

        public enum EType
        {
            Any,
            Fatal,
            NonFatal,
        }
        
        public override ETag Tag
        {
            get { return ETag.Fatal; }
        }

        public override bool Validate(CinematicData data)
        {
            if (data.mission == null)
                return false;

            switch (fatalType)
            {
                case EType.Fatal:
                    return data.mission.currentTask.isFatal;
                case EType.NonFatal:
                    return !data.mission.currentTask.isFatal;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// Filters by which launch requirement type we are in (i.e The extremity of the task we are in. Small,Medium,Large)
    /// </summary>
    public class LaunchRequirementValidator : CinematicValidator
    {
        public EType launchRequirement;

        public enum EType
        {
            None,
            Small,
            Medium,
            Large,
        }
        
        public override ETag Tag
        {
            get { return ETag.LaunchRequirement; }
        }

        public override bool Validate(CinematicData data)
        {
            return launchRequirement == data.launchRequirement;
        }
    }
    
    /// <summary>
    /// Filters by which launch state we are in (Ascending , Landing, Docking, etc) . Applicable on FlagTask/FinalTask cinematic types
    /// </summary>
    public class LaunchStateValidator : CinematicValidator
    {
        public EType launchState;

        public enum EType
        {
            None,
            Intro,
            Takeoff,
            Success,
            Failure,
        }
        
        public override ETag Tag
        {
            get { return ETag.LaunchState; }
        }

        public override bool Validate(CinematicData data)
        {
            // When the data carries no launch state every setup passes, so this filter only
            // narrows once a state is set.
            return data.launchState == EType.None || launchState == data.launchState;
        }
    }
    
    /// <summary>
    /// Filtered by whether a specific milestone has been unlocked earlier in the game lifecycle (e.g First Kick Sat)
    /// </summary>
    public class MilestoneValidator : CinematicValidator
    {
        [Popup("GetMilestoneIds")]
        public List<string> milestoneIds;

        private IEnumerable<string> GetMilestoneIds()
        {
            return DataUtility.GetMilestoneIds();
        }

        public override ETag Tag
        {
            get { return ETag.Milestone; }
        }

        public override bool Validate(CinematicData data)
        {
            if (data.agency == null)
                return false;
            
            // A null or empty id list passes any agency; otherwise every listed milestone must be
            // present among the agency's completed keys.
            return milestoneIds == null || milestoneIds.Count == 0 || milestoneIds.All(x =>data.agency.milestoneTurnCompletion.Keys.Any(m=>m==x));
        }
    }
    
    /// <summary>
    /// Filtered by whether or not the mission was given in response to repsonding to some known task (e.g Requested Mission, Advanced Mission)
    /// </summary>
    public class MissionRequestValidator : CinematicValidator
    {
        public EMissionType validMissionType;

        public enum EMissionType
        {
            Any,
            Milestone,
            RequestOrJoint,
        }
        
        public override ETag Tag
        {
            get { return ETag.Request; }
        }

        public override bool Validate(CinematicData data)
        {
            if (data.mission == null)
                return false;

            if (validMissionType != EMissionType.Any)
            {
                // Milestone means neither requested nor joint; the two non-Any options never both
                // accept the same mission.
                if (validMissionType == EMissionType.Milestone && data.mission.IsRequestMission== false && data.mission.IsJointMission== false)
                    return true;

                if (validMissionType == EMissionType.RequestOrJoint && (data.mission.IsRequestMission || data.mission.IsJointMission))
                    return true;

                return false;
            }

            return true;
        }
    }
    
    /// <summary>
    /// Filtered by which resolution state we are currently in (e.g Success, Failure, Intro). Used for Results cinematics.
    /// </summary>
    public class MissionStateValidator : CinematicValidator
    {
        public EType result;
        
        public enum EType
        {
            None,
            Intro,
            Success,
            Failure,
        }
        
        public override ETag Tag
        {
            get { return ETag.MissionState; }
        }

        public override bool Validate(CinematicData data)
        {
            // Unlike the launch-state filter, None here only matches data whose state is also
            // None.
            return result == data.missionState;
        }
    }
    
    /// <summary>
    /// Filtered by which mission this cinematic relates to. Most used context to resolve prefabs.
    /// </summary>
    public class MissionValidator : CinematicValidator
    {
        public List<MissionInfo> missionInfos;

        [Serializable]
        public struct MissionInfo
        {
            [Popup("GetMissionTemplateIds")]
            public string missionId;
            
            public bool specifyTask;
            
            [EnableIf(nameof(specifyTask))]
            public int phaseIndex;
            [EnableIf(nameof(specifyTask))]
            public int taskIndex;
            
            private IEnumerable<string> GetMissionTemplateIds()
            {
                return DataUtility.GetMissionTemplateIds();
            }
        }
        
        public override ETag Tag
        {
            get { return ETag.Mission; }
        }

        public override bool Validate(CinematicData data)
        {
            if (data.mission == null)
                return false;

            // Passes if any entry matches the template id and, when specifyTask is set, both
            // indices too; an empty list rejects all.
            return missionInfos.Any(x => x.missionId == data.mission.template.id && (!x.specifyTask || (data.phaseIndex == x.phaseIndex && data.taskIndex == x.taskIndex)));
        }
    }
    
    /// <summary>
    /// Filtered by a specific payload Id. Can be used for sat-related cinematics.
    /// </summary>
    public class PayloadValidator : CinematicValidator
    {
        [Popup("GetPayloadIds")]
        public List<string> payloadIds;

        private IEnumerable<string> GetPayloadIds()
        {
            return DataUtility.GetPayloadIds ();
        }

        public override ETag Tag
        {
            get { return ETag.Payload; }
        }

        public override bool Validate(CinematicData data)
        {
            if (data.payload == null)
                return false;
            return payloadIds.Contains(data.payload.id);
        }
    }

    /// <summary>
    /// Filtered by which planetary body context we are in.
    /// </summary>
    public class PlanetValidator : CinematicValidator
    {
        public EContext context;

        public List<Data.PlanetaryBody> planetaryBodies;

        public enum EContext
        {
            Current,
            Next,
        }

        public override ETag Tag
        {
            get { return ETag.Planet; }
        }

        public override bool Validate(CinematicData data)
        {

            // Unlike most validators there is no null check; the chosen body must simply be in the
            // list.
            switch (context)
            {
                case EContext.Current:
                    return planetaryBodies.Contains(data.currentPlanetaryBody);
                case EContext.Next:
                    return planetaryBodies.Contains (data.nextPlanetaryBody);
                default:
                    return false;
            }
        }
    }
    
    /// <summary>
    /// Filtered by whether we are using a Shuttle, or glider
    /// </summary>
    public class VehicleValidator : CinematicValidator
    {
        public EType vehicleType;

        public enum EType
        {
            Any,
            Shuttle,
            NonShuttle,
        }
        
        public override ETag Tag
        {
            get { return ETag.Vehicle; }
        }

        public override bool Validate(CinematicData data)
        {
            // Missing vehicle data passes every vehicle filter, unlike the mission and payload
            // filters which fail on null.
            if (data.vehicle == null)
                return true;
            switch (vehicleType)
            {
                case EType.Shuttle:
                    return data.vehicle.isShuttle;
                case EType.NonShuttle:
                    return !data.vehicle.isShuttle;
                default:
                    return true;
            }
        }
    }
}
