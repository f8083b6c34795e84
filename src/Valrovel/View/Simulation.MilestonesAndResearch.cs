/*
 * Tracks each agency's progress for the simulation: eras, milestones, research, land, base
 * buildings, astronaut recruits and mission requests, all held as agency fields stamped with
 * universe.turn. In a research turn, PerformAgencyResearch spends an agency's science on its
 * active research. When the cost is met, AgencyCompleteResearch records the result, adds Mars
 * expertise, posts notices and may complete era or tree reward research through
 * CheckForEraResearchCompletion. AgencyTryProgressEra then raises the agency's eras. Building
 * creation and removal keep buildingAdjacencies symmetric, and the recruit helpers grow, top up
 * and trim the astronaut recruit pool within limits.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Valrovel.Common.Utilities;
using Valrovel.Control;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;

using Debug = UnityEngine.Debug;

#endregion

namespace Valrovel.View
{
    public partial class Simulation
    {
#region Internal Classes



#endregion

#region Milestones

        /// <summary>
        /// Raises the agency's per-tree era and overall era to the node's era, never lowering
        /// either. The player gets notices and encyclopedia unlocks, while AI agencies only get
        /// event log entries.
        /// </summary>
        private void AgencyTryProgressEra( Agency agency, TechNodeData tech, bool showNotifications = true )
        {
            // Clamps the node's own era into 0..4 in place, so every later reader of this node
            // sees the clamped value.
            tech.era = Mathf.Clamp( tech.era, 0, 4 );

            switch ( GetTechTreeType( tech ) )
            {
                case TechTree.Type.Base:
                {
                    // Math.Max keeps the tree era from going down, e.g. finishing an era 1 node
                    // after reaching era 3 leaves the value at 3. Trees of any other type change
                    // only the overall era below.
                    agency.baseResearchEra = Math.Max( agency.baseResearchEra, tech.era );
                    break;
                }
                case TechTree.Type.Missions:
                {
                    agency.missionResearchEra = Math.Max( agency.missionResearchEra, tech.era );
                    break;
                }
                case TechTree.Type.Vehicles:
                {
                    agency.vehicleResearchEra = Math.Max( agency.vehicleResearchEra, tech.era );
                    break;
                }
            }

            // Only a strictly higher era counts, so finishing another node of the current era
            // triggers no event, unlock or notice.
            if ( agency.era < tech.era )
            {
                agency.era = tech.era;

                if ( !agency.isAI )
                {
                    ViewData.TryUnlockSpacepediaArticles( agency.era );
                }

                // The player logs every era advance, but AI agencies are only logged from era 2
                // upward, so an AI reaching era 1 is silent.
                if ( !agency.isAI || agency.era > 1 )
                {
                    EventLog.AddOccurred( new GameEventLog.GameEvent( agency, GameEventLog.GameEvent.EType.Era_Advanced, $"{agency.type}_Era_Advanced", universe.turn, agency.isAI ? "EventLog_Era_AI" : "EventLog_Era", values: new [] { "agency", agency.NameLocalised, "era", agency.era.ToString() } ) );
                }

                if ( showNotifications )
                {
                    agency.notifications.Add( new Data.Notification { id = $"Notification_Reached_Era_{agency.era}", parameters = new [] { "era", agency.era.ToString() }, type = Data.Notification.EType.EraAdvanced, turn = universe.turn } );

                    // Equality means the Mars notice fires only when the agency lands exactly on
                    // the unlock era. A jump that goes straight past it posts no Mars notice.
                    if ( agency.era == gamedata.rules.marsUnlockEra )
                    {
                        agency.notifications.Add( new Data.Notification { id = "Notification_Mars_Preparation_Unlocked", type = Data.Notification.EType.MarsPreparationUnlocked, turn = universe.turn } );
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the milestone by exact, case-sensitive id. An id that is already completed or
        /// has no matching milestone is ignored without any message.
        /// </summary>
        private void AgencyAchieveMilestone( Agency agency, string milestoneID, Mission mission = null, Data.Date date = null )
        {
            if ( this.HasAgencyCompletedMilestone( agency, milestoneID ) )
            {
                return;
            }

            var milestone = gamedata.milestones.FirstOrDefault( m => m.id == milestoneID );

            if ( milestone != null)
            {
                this.AgencyAchieveMilestone( agency, milestone, mission, date );  
            }
        }

        /// <summary>
        /// Records a first completion in three places: the agency's completed set, its completion
        /// turn, and the universe-wide list of agencies per milestone. It can also attach the
        /// milestone to the mission that earned it.
        /// </summary>
        private void AgencyAchieveMilestone( Agency agency, Data.Milestone milestone, Mission mission = null, Data.Date date = null )
        {
            if ( this.HasAgencyCompletedMilestone( agency, milestone.id ) )
            {
                return;
            }

            // The completed set stores the id in lower case, while the turn map and the universe
            // map below are keyed by the id exactly as written in the milestone data.
            agency.milestonesCompleted.Add( milestone.id.ToLowerInvariant() );
            // A supplied date backdates the completion to date.turn. Otherwise it is stamped with
            // the current universe turn. Rank ordering in GetAgencyMilestoneRank reads this turn.
            agency.milestoneTurnCompletion[ milestone.id ] = date != null ? date.turn : universe.turn;

            // Creates the per-milestone agency list the first time any agency completes that
            // milestone.
            if ( !universe.milestoneAgencyCompletion.TryGetValue( milestone.id, out List<Agency> agenciesCompleted ) )
            {
                agenciesCompleted = new List<Agency>();
                universe.milestoneAgencyCompletion[ milestone.id ] = agenciesCompleted;
            }

            // Checks for the agency first so it is listed once, even if its own completion record
            // were cleared and the milestone achieved again.
            if ( !agenciesCompleted.Contains( agency ) )
            {
                agenciesCompleted.Add( agency );
            }

            if ( mission != null )
            {
                mission.milestonesCompleted.Add( milestone );
            }
        }

        /// <summary>
        /// Returns true only if every id is completed, stopping at the first one that is not. An
        /// empty array returns true.
        /// </summary>
        public bool HasAgencyCompletedMilestones( Agency agency, string[] ids )
        {
            var hasCompleted = true;

            foreach ( var milestone in ids )
            {
                hasCompleted &= this.HasAgencyCompletedMilestone( agency, milestone );

                if ( !hasCompleted )
                {
                    break;
                }
            }

            return hasCompleted;
        }

        public bool HasAgencyCompletedMilestone( Agency agency, string milestoneID )
        {
            return agency.HasCompletedMilestone( milestoneID );
        }

        /// <summary>
        /// Maps an id to its milestone data and reads the stored completion turn. turn is 0 when
        /// the result is false.
        /// </summary>
        public bool TryGetAgencyTurnCompletedMilestone( Agency agency, string milestoneID, out int turn )
        {
            var milestone = gamedata.milestones.FirstOrDefault( m => m.id == milestoneID );

            return TryGetAgencyTurnAchievedMilestone( agency, milestone, out turn );
        }

        public static bool TryGetAgencyTurnAchievedMilestone( Agency agency, Data.Milestone milestone, out int turn )
        {
            return agency.milestoneTurnCompletion.TryGetValue( milestone.id, out turn );
        }

        /// <summary>
        /// Picks the milestone with the highest completion turn. On equal turns the Aggregate keeps
        /// the right-hand entry, so the later-enumerated one wins. It returns false when the agency
        /// is null, has no completions, or the id matches no milestone.
        /// </summary>
        public bool TryGetAgencyRecentMilestone( Agency agency, out Data.Milestone recent) 
        {
            recent = null;
            if (agency == null)
                return false;

            var milestones = agency.milestoneTurnCompletion;
            if (milestones == null || milestones.Count == 0)
                return false;

            var mostRecent = milestones
                .Aggregate((l, r) => l.Value > r.Value ? l : r).Key;

            recent = gamedata.milestones
                .FirstOrDefault(x => x.id == mostRecent);

            return recent != null;
        }

        /// <summary>
        /// Reports only the mission's primary milestone: the list holds that id and the result is
        /// true while the agency has not completed it. Otherwise the list stays empty and the
        /// result is false.
        /// </summary>
        public bool TryGetAgencyMissionIncompleteMilestones(Agency agency, Mission mission, out List<string> milestonesIds )
        {
            milestonesIds = new List<string>();

            if (agency == null || mission == null)
                return false;

            var coreMilestoneCompleted = TryGetAgencyTurnCompletedMilestone( agency, mission.template.primaryMilestone, out var turnCompleted );
            if( !coreMilestoneCompleted )
            {
                milestonesIds.Add( mission.template.primaryMilestone );
            }

            return !coreMilestoneCompleted;
        }

        /// <summary>
        /// Returns the agency's 1-based position among all agencies that completed the milestone,
        /// ordered by AgencyMilestoneCompletionComparer over turn, player flag and a roll. An
        /// agency that has not completed it gets one past the last, e.g. rank 3 when two agencies
        /// are done.
        /// </summary>
        public int GetAgencyMilestoneRank( Agency agency, string milestoneID )
        {
            var completions = new List<AgencyMilestoneCompletion>();
            var rank = 1;

            foreach ( var a in universe.agencies )
            {
                if ( a != null && a.HasCompletedMilestone( milestoneID ) )
                {
                    // The indexer needs a turn recorded under exactly this id, the same key
                    // AgencyAchieveMilestone writes.
                    var turn = a.milestoneTurnCompletion[ milestoneID ];
                    var roll = MissionProgress.GetRoll( a, this, turn, milestoneID );

                    completions.Add( new AgencyMilestoneCompletion( a.type, turn, !a.isAI, roll ) );

                    // rank ends as the number of completers plus one and is only returned when the
                    // agency is not among them.
                    rank++;
                }
            }

            completions.Sort( new AgencyMilestoneCompletionComparer() );

            var index = completions.FindIndex( x => x.agency == agency.type );

            if ( index >= 0 )
            {
                return index + 1;
            }

            return rank;
        }

        /// <summary>
        /// A victorious other agency always wins, even over a victorious agency. Otherwise victory
        /// or a strictly higher readiness percentage counts as ahead, so equal percentages return
        /// false.
        /// </summary>
        public bool IsAgencyAheadInMarsReadiness( Agency agency, Agency other )
        {
            if ( other.victorious )
            {
                return false;
            }

            return agency.victorious || agency.marsReadinessCurrent.GetPercentage() > other.marsReadinessCurrent.GetPercentage();
        }

        public bool HasAgencyUnlockedMarsPreparation( Agency agency )
        {
            return agency.era >= gamedata.rules.marsUnlockEra;
        }

        /// <summary>
        /// Compares counts of required templates with distinct successfully completed required
        /// templates, so repeating one mission does not count twice.
        /// </summary>
        public bool HasAgencyUnlockedFinalMarsMission( Agency agency )
        {
            return this.GetMarsRequiredMissions().Count() == this.GetAgencyMarsRequiredMissionsCompleted( agency ).Count();
        }

        public IEnumerable< Data.MissionTemplate > GetMarsRequiredMissions()
        {
            return gamedata.missionTemplates.Where( m => m.isMarsRequiredMission );
        }

        public IEnumerable< Data.MissionTemplate > GetAgencyMarsRequiredMissionsCompleted( Agency agency )
        {
            return agency.missions.Where( m => m.template.isMarsRequiredMission && m.missionState == Mission.EState.Successful ).Select( m => m.template ).Distinct();
        }

        /// <summary>
        /// Uses set difference on the template objects, so duplicate templates collapse into one.
        /// </summary>
        public IEnumerable< Data.MissionTemplate > GetAgencyMarsRequiredMissionsRemaining( Agency agency )
        {
            return this.GetMarsRequiredMissions().Except( this.GetAgencyMarsRequiredMissionsCompleted( agency ) );
        }

        public IEnumerable< Data.MissionTemplate > GetMarsPreparationMissions()
        {
            return gamedata.missionTemplates.Where( m => m.isMarsPreparationMission );
        }

        public IEnumerable< Data.MissionTemplate > GetAgencyMarsPreparationMissionsCompleted( Agency agency )
        {
            return this.GetMarsPreparationMissions().Where( m => agency.IsPreparationMissionComplete( m ) );
        }

        public IEnumerable< Data.MissionTemplate > GetAgencyMarsPreparationMissionsRemaining( Agency agency )
        {
            return this.GetMarsPreparationMissions().Where( m => !agency.IsPreparationMissionComplete( m ) );
        }

        /// <summary>
        /// Gives the share each preparation mission adds, e.g. 4 missions give 25. With no
        /// preparation missions the float division yields positive infinity.
        /// </summary>
        public float GetMarsPreparationPercentageAmount()
        {
            return ( 100f / this.GetMarsPreparationMissions().Count() );
        }

        /// <summary>
        /// Uses the mission's primary milestone and whether this is its last phase. A null mission
        /// or template logs an error and gives 0.
        /// </summary>
        public float GetAgencyMilestoneRewardBonus( Agency agency, Mission mission )
        {
            if ( mission?.template == null )
            {
                Debug.LogError( "Null argument passed to calculation" );
                return 0f;
            }

            var milestone = mission.template.primaryMilestone;

            return this.GetAgencyMilestoneRewardBonus( agency, milestone, mission.IsLastPhase );
        }

        /// <summary>
        /// Pays a bonus only on the last phase and only if the agency has not yet completed the
        /// milestone. Its rank is then the number of agencies already done plus one.
        /// </summary>
        public float GetAgencyMilestoneRewardBonus( Agency agency, string milestone, bool isLastPhase )
        {
            if ( agency == null )
            {
                Debug.LogError( "Null argument passed to calculation" );
                return 0f;
            }

            if ( string.IsNullOrEmpty( milestone ) )
            {
                Debug.LogError( $"Invalid milestone id passed: {milestone}" );
                return 0f;
            }

            if ( !isLastPhase )
            {
                return 0f;
            }

            if ( agency.HasCompletedMilestone( milestone ) )
            {
                return 0f;
            }

            var rank = this.GetAgencyMilestoneRank( agency, milestone );

            return this.GetAgencyMilestoneRewardBonus( agency, rank );
        }

        /// <summary>
        /// Starts at 1 and adds each PublicSupportForMilestones trait value, then scales the
        /// rank-based game bonus. For example, traits of 0.1 and 0.15 give 1.25 times the base
        /// bonus.
        /// </summary>
        public float GetAgencyMilestoneRewardBonus( Agency agency, int rank )
        {
            var bonus = 1f;

            foreach ( var t in agency.GetAgencyTraits( Data.AgencyTrait.EAgencyTrait.PublicSupportForMilestones ) )
            {
                bonus += t.value;
            }

            return bonus * gamedata.GetMilestoneRewardBonus( agency, rank );
        }

#endregion

#region Territory

        /// <summary>
        /// Deducts the plot cost unless free, without checking that funds cover it, and adds the
        /// plot's cells to the legacy available land.
        /// </summary>
        private void AgencyBuyPlot( Agency agency, Data.Plot plot, bool free = false )
        {
            if ( !free )
            {
                agency.funds -= this.GetAgencyCostToBuyPlot( agency, plot );
            }

            agency.availableLandLegacy.UnionWith( plot.cells );

            agency.plotsLegacy.Add( plot );
        }

        /// <summary>
        /// Clearing only deactivates the blocker object. Its cost is deducted unless free, again
        /// with no funds check.
        /// </summary>
        private void AgencyClearBlocker( Agency agency, Data.Blocker blocker, bool free = false )
        {
            if ( !free )
            {
                agency.funds -= this.GetAgencyCostToBuyBlocker( agency, blocker );
            }

            blocker.isActive = false;
        }

#endregion

#region Research and tech tree

        /// <summary>
        /// Returns the first tree of the given type, or null after logging an error when none
        /// exists.
        /// </summary>
        public TechTreeData GetTechTree( TechTree.Type type )
        {
            TechTreeData tree = null;

            foreach ( var t in gamedata.techTrees )
            {
                if ( t.type == type )
                {
                    tree = t;
                    break;
                }
            }

            if ( tree == null )
            {
                Debug.LogError( $"Unable to find tech tree of type {type}" );
            }

            return tree;
        }

        public static Data.Research GetAgencyCurrentResearch( Agency agency )
        {
            return agency.activeResearch;
        }

        public bool AgencyCompleteResearch( Agency agency, string researchId, bool showNotification = false, bool checkEraCompletion = true )
        {
            return this.AgencyCompleteResearch( agency, researchId, out _, showNotification, checkEraCompletion );
        }

        /// <summary>
        /// node is set from the lookup even when completion fails, so callers get the node back
        /// whenever the id maps to one. An unknown id logs an error and returns false.
        /// </summary>
        public bool AgencyCompleteResearch( Agency agency, string researchId, out TechNodeData node, bool showNotification = false, bool checkEraCompletion = true )
        {
            node = this.GetNodeFromResearch( researchId );

            if ( node != null )
            {
                var research = node.GetResearch( agency.type, this );

                return this.AgencyCompleteResearch( agency, research, showNotification, checkEraCompletion );
            }

            Debug.LogErrorFormat( "Could not find TechNodeData for '{0}' with {1}", researchId, agency);

            return false;
        }

        /// <summary>
        /// Completes any unfinished research in the given tree whose stored progress already meets
        /// its cost. Any of those that is also the active research stops being active.
        /// </summary>
        private void CheckTreeForCompletedResearches( Agency agency, TechTree.Type tree )
        {
            // Iterates over a copy because completing research writes back into researchProgress.
            // Changing a dictionary while enumerating it throws.
            foreach( var pair in new Dictionary<string, int>( agency.researchProgress ) )
            {
                if( !agency.HasCompletedResearch( pair.Key ) )
                {
                    var node = GetNodeFromResearch( pair.Key );
                    if( node != null && node.techTree == tree )
                    {
                        var research = GetResearch( pair.Key );
                        if( research != null )
                        {
                            // The cost here is computed with the third argument true, unlike the
                            // completion path, which writes the cost with false.
                            var cost = research.GetCost( agency, this, true );
                            if( pair.Value >= cost )
                            {
                                // Completion here always shows notices and checks era completion.
                                // The agency's era is not advanced on this path.
                                if( this.AgencyCompleteResearch( agency, research, true, true ) )
                                {
                                    if( agency.activeResearch != null && agency.activeResearch.id == research.id )
                                    {
                                        agency.ClearActiveResearch();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks research done for the agency. It returns false and changes nothing for null
        /// research, research not valid for the agency's type, or research already completed.
        /// </summary>
        private bool AgencyCompleteResearch( Agency agency, Data.Research research, bool showNotification = true, bool checkEraCompletion = true )
        {
            if ( research == null || !research.IsValidForAgency( agency.type ) || agency.HasCompletedResearch( research ) )
            {
                return false;
            }

            // Mars preparation access is sampled before the change and worked out for after it
            // from the research's era (the agency's era only moves later, in
            // AgencyTryProgressEra), so the unlock notice fires only on the research that crosses
            // the threshold.
            var hasMarsPreparationBefore = this.HasAgencyUnlockedMarsPreparation( agency );

            // Sets progress to the full cost so stored progress matches a finished state, whatever
            // was spent before.
            agency.researchProgress[ research.id ] = research.GetCost( agency, this, false );

            var researchNode = this.GetNodeFromResearch( research );
            // The node's era is clamped to 0..4 here as in AgencyTryProgressEra, so the threshold
            // test agrees with the era the agency will reach.
            var hasMarsPreparationAfter = hasMarsPreparationBefore || ( researchNode != null && Mathf.Clamp( researchNode.era, 0, 4 ) >= gamedata.rules.marsUnlockEra );

            if ( hasMarsPreparationAfter )
            {
                if ( !hasMarsPreparationBefore )
                {
                    // The player's notice comes from AgencyTryProgressEra when the era advances.
                    if ( agency.isAI )
                    {
                        EventLog.AddOccurred( new GameEventLog.GameEvent( agency, GameEventLog.GameEvent.EType.AI, "Agency_Mars_Prep_Unlocked", universe.turn, "EventLog_AI_MarsPrepUnlocked", important: true, values: new [] { "agency", agency.NameLocalised } ) );
                    }
                }

                // Expertise is only added once Mars preparation is open, including on the research
                // that opens it. Earlier research adds nothing.
                agency.marsReadinessCurrent.expertise.value += research.expertise;
            }

            if ( showNotification && !agency.isAI )
            {
                this.CreateResearchCompleteNotification( agency, research );
            }

            if ( !agency.isAI )
            {
                // Encyclopedia articles unlock for the player whether or not a notice is shown.
                // showNotification is only passed along.
                Controller.Instance.spacepedia.UnlockArticle( showNotification, research.SpacepediaIDs ); 
            }

            // Ids are stored in lower case in both the completed set and the turn map, so lookups
            // must use the same case.
            agency.researchCompleted.Add( research.id.ToLowerInvariant() );
            agency.researchTurnCompleted[ research.id.ToLowerInvariant() ] = universe.turn;

            // Each research adds to exactly one per-tree counter. Type None counts as other
            // research.
            switch ( GetTechTreeType( this.GetNodeFromResearch( research ) ) )
            {
                case TechTree.Type.Base:
                {
                    agency.baseResearchCompletedCount++;
                    break;
                }
                case TechTree.Type.Missions:
                {
                    agency.missionResearchCompletedCount++;
                    break;
                }
                case TechTree.Type.Vehicles:
                {
                    agency.vehicleResearchCompletedCount++;
                    break;
                }
                case TechTree.Type.None:
                {
                    agency.otherResearchCompletedCount++;
                    break;
                }
            }

            // Runs after the research is recorded, so the era and tree checks count this research
            // as completed.
            if ( checkEraCompletion )
            {
                this.CheckForEraResearchCompletion( agency, research, showNotification );
            }

            // The completion event fires last, after all agency state has been updated.
            onResearchComplete?.Invoke( agency, research );

            return true;
        }

        /// <summary>
        /// Finds the tree holding the research's node and may complete two kinds of reward
        /// research: the reward for finishing the node's era, and the rewards for finishing the
        /// whole tree.
        /// </summary>
        private void CheckForEraResearchCompletion( Agency agency, Data.Research research, bool showNotification )
        {
            TechTreeData techTree = null;

            var node = this.GetNodeFromResearch( research.id );
            // With no break, a node found in several trees resolves to the last matching tree.
            foreach( var t in gamedata.techTrees )
            {
                if( t.Contains( node ) )
                {
                    techTree = t;
                }
            }

            if( techTree != null )
            {
                var era = node.era;

                // The era reward is granted once, when the agency's completed count for that era
                // reaches the required count and the reward is not yet completed.
                if( techTree.TryGetEraCompletionReward( era, out var reward ) &&
                    !this.HasAgencyCompletedResearch( agency, new []{ reward.id } ) )
                {
                    var completed = techTree.EraResearchesCompleted( agency, this, reward );
                    var required = techTree.EraCompletionRequired( agency, this, reward );

                    if( completed >= required )
                    {
                        // Passes false for era checking so reward research cannot start another
                        // round of era and tree checks.
                        this.AgencyCompleteResearch( agency, this.GetResearch( reward.id ), showNotification, false );
                    }
                }

                if( techTree.TryGetTreeCompletionRewards( out var treeRewards ) )
                {
                    foreach( var r in treeRewards )
                    {
                        // The tree check runs once per reward not yet held. Every outstanding
                        // reward is granted in the same call once the tree counts as completed.
                        if( !this.HasAgencyCompletedResearch( agency, new []{ r.id } ) &&
                            techTree.TreeCompleted( agency, this ) )
                        {
                            this.AgencyCompleteResearch( agency, this.GetResearch( r.id ), showNotification, false );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a research-complete notice with the research id, its description, a building name
        /// and its value, and logs the event.
        /// </summary>
        private void CreateResearchCompleteNotification( Agency agency, Data.Research research )
        {
            var node = this.GetNodeFromResearch( research );
            var building = "Building";

            if( node != null )
            {
                if( node is BuildingLimitTechNodeData )
                {
                    // Removes the last 7 characters, the length of "_LimitX", from a
                    // building-limit research id. For example, a 20-character id keeps its first
                    // 13, and that becomes the building's name key.
                    var researchId = research.id.Substring( 0, research.id.Length - "_LimitX".Length );
                    building = $"Name_{researchId}";
                }
            }
            else
            {
                // Research with no tree node may be an era reward. A temporary EraNodeData
                // supplies its description. Otherwise the raw research id is used.
                var reward = this.GetEraCompletionRewardFromResearch( research );

                if( reward != null )
                {
                    node = new EraNodeData( reward, research );
                }
            }

            agency.notifications.Add( new Data.Notification { id = "Notification_Research_Complete", 
                                                         parameters = new [] { "research", research.id, 
                                                                               "researchDesc", node != null ? node.GetNodeDescLocalisation( agency.type, this ) : research.id, 
                                                                               "building", building,
                                                                               "value", research.value.ToString() }, 
                                                         type = Data.Notification.EType.ResearchComplete, 
                                                         turn = universe.turn } );

            this.EventLog.AddOccurred( new GameEventLog.GameEvent( agency, GameEventLog.GameEvent.EType.Research, "Agency_Completed_Research", universe.turn, "EventLog_ResearchComplete", values: new [] { "research", research.id } ) );
        }

        /// <summary>
        /// Runs once per turn for each agency: it first settles a research bonus window, then
        /// spends science on the active research.
        /// </summary>
        private void PerformAgencyResearch()
        {
            for ( var agency = 0; agency < universe.agencies.Count; agency++ )
            {
                var ag = universe.agencies[ agency ];

                // While the agency has a milestone challenge bonus with turns left, research in
                // that tree whose progress already covers its cost is completed here.
                if( ag.milestoneChallengeResearchBonus.Type != TechTree.Type.None &&
                    ag.milestoneChallengeResearchBonus.TurnsRemaining > 0 )
                {
                    this.CheckTreeForCompletedResearches( ag, ag.milestoneChallengeResearchBonus.Type );
                }

                // Agencies with no active research, no node for it, or no science are skipped,
                // keeping their science unspent.
                if( ag.activeResearch == null ||
                    ag.ActiveResearchNode == null ||
                    ag.science <= 0 )
                {
                    continue;
                }

                {
                    // how much research needed
                    var remaining = GetAgencyResearchScienceRemaining( ag, ag.activeResearch );

                    // add research
                    var availableResearch = Mathf.Min( remaining, ag.science );
                    // Spends no more than what remains. For example, 30 remaining and 50 science
                    // adds 30 and leaves 20. With 30 remaining and 10 science, 10 is added and the
                    // research stays open.
                    ag.researchProgress[ ag.activeResearch.id ] += availableResearch;
                    ag.science -= availableResearch;

                    // completion
                    if ( remaining - availableResearch <= 0 )
                    {
                        // Completion comes first, then the era change, while ActiveResearchNode is
                        // still set. Clearing the research before either would lose the node the
                        // era check reads.
                        this.AgencyCompleteResearch( ag, ag.activeResearch );

                        this.AgencyTryProgressEra( ag, ag.ActiveResearchNode );

                        ag.ClearActiveResearch();
                    }
                }
            }
        }

#endregion

#region Base

        /// <summary>
        /// Refunds and detaches the mission's vehicle. For the player, the upcoming event keyed by
        /// the vehicle guid is removed while it is still under construction or refit.
        /// </summary>
        private void ScrapMissionVehicle( Agency agency, Mission mission )
        {
            if ( mission.vehicle != null )
            {
                if ( !agency.isAI )
                {
                    if ( mission.vehicle.isUnderConstruction || mission.vehicle.isUnderRefit )
                    {
                        this.EventLog.RemoveUpcoming( $"Vehicle_{mission.vehicle.guid}" );
                    }
                }

                this.ApplyAgencyVehicleRefund( agency, mission );
            }

            // Runs whether or not there was a vehicle, so the mission never keeps a vehicle
            // reference after scrapping.
            mission.vehicle = null;
        }

        /// <summary>
        /// Places a building in the base layout and charges for it unless free. It links neighbours
        /// and either completes it now or schedules the player's completion event.
        /// </summary>
        private Data.Building CreateBuilding( Agency agency, Data.Building building, bool isImmediate = false, bool isRebuild = false, bool isFree = false )
        {
            // The layout is refreshed right after adding, before cost and adjacency, so the new
            // building is part of the layout from here on.
            agency.baseLayout.buildings.Add( building );
            agency.baseLayout.Refresh();

            if ( !isFree )
            {
                agency.funds -= this.GetAgencyBuildingCost( agency, building.Blueprint, isRebuild );
            }

            AddAdjacencies( agency, building );

            // A building whose age already reaches its build time counts as complete at once. Age
            // is capped at the build time and the completion event fires.
            if ( isImmediate || building.age >= building.buildTime )
            {
                building.age = building.buildTime;

                onBuildingComplete?.Invoke( agency, building );
            }
            else if ( !agency.isAI && building.ConstructionTimeRemaining > 0 )
            {
                // The upcoming event key is the blueprint id. RemoveBuilding removes events by the
                // same key.
                EventLog.AddUpcoming( agency, GameEventLog.GameEvent.EType.Building, building.Blueprint.id, universe.turn + building.ConstructionTimeRemaining, "EventLog_BuildingComplete", values: new [] { "buildingId", building.Blueprint.id } );
            }
            
            return building;
        }

        /// <summary>
        /// Older grid-based placement: the building's cells are removed from available land.
        /// Initial buildings cost nothing and start complete, without scheduling an event.
        /// </summary>
        private void CreateBuildingLegacy( Agency agency, Data.Building building, bool initial = false, bool isRebuild = false, bool isFree = false )
        {
            agency.buildingsLegacy.Add( building );

            if ( !initial && !isFree )
            {
                agency.funds -= this.GetAgencyBuildingCost( agency, building.Blueprint, isRebuild );
            }

            agency.availableLandLegacy.ExceptWith( building.Cells );
            
            AddAdjacencies( agency, building );

            if ( initial )
            {
                building.age = building.buildTime;
                return;
            }

            if ( !agency.isAI && building.ConstructionTimeRemaining > 0 )
            {
                EventLog.AddUpcoming( agency, GameEventLog.GameEvent.EType.Building, building.Blueprint.id, universe.turn + building.ConstructionTimeRemaining, "EventLog_BuildingComplete", values: new [] { "buildingId", building.Blueprint.id } );
            }
        }

        /// <summary>
        /// Removing a building gives its cells back to legacy land and unlinks its neighbours. Some
        /// training blueprints also remove recruits of the trait level they provided.
        /// </summary>
        private void RemoveBuilding( Agency agency, Data.Building building )
        {
            agency.buildings.Remove( building );
            agency.baseLayout.Refresh();

            agency.availableLandLegacy.UnionWith( building.Cells );

            RemoveAdjacencies( agency, building );

            switch ( building.Blueprint.id )
            {
                case BuildingAstronautTraining + "_Buoyancy":
                {
                    // Removing the buoyancy building drops level 2 recruits and the centrifuge
                    // drops level 3 recruits.
                    agency.astronautRecruitPool.RemoveAll( x => x.Trait.Level == 2 );
                    break;
                }
                case BuildingAstronautTraining + "_Centrifuge":
                {
                    agency.astronautRecruitPool.RemoveAll( x => x.Trait.Level == 3 );
                    break;
                }
            }

            // Only unfinished player buildings have a pending completion event to remove.
            if ( !agency.isAI && !building.IsComplete )
            {
                this.EventLog.RemoveUpcoming(building.Blueprint.id);
            }
        }

        /// <summary>
        /// Rebuilds every adjacency set from scratch, checking each pair once. For example, three
        /// buildings need three checks: (1,0), (2,0) and (2,1).
        /// </summary>
        private void RefreshAdjacencies( Agency agency )
        {
            for ( var i = 0; i < agency.buildings.Count; i++ )
            {
                // Building i's set is created before its inner loop. Every j below i already has
                // its set from an earlier pass, so both indexers find their keys.
                agency.buildingAdjacencies[ agency.buildings[ i ].guid ] = new HashSet< Data.Building >();

                for ( var j = 0; j < i; j++ )
                {
                    var buildingA = agency.buildings[ i ];
                    var buildingB = agency.buildings[ j ];

                    if ( Data.Building.Adjacent( buildingA, buildingB ) )
                    {
                        agency.buildingAdjacencies[buildingB.guid].Add( buildingA );
                        agency.buildingAdjacencies[buildingA.guid].Add( buildingB );
                    }
                }
            }
        }

        /// <summary>
        /// Resets the new building's set and links it both ways to each adjacent building. Every
        /// other building must already have an entry in buildingAdjacencies, or the indexer throws.
        /// </summary>
        private void AddAdjacencies( Agency agency, Data.Building building )
        {
            agency.buildingAdjacencies[ building.guid ] = new HashSet< Data.Building >();
            for ( var i = 0; i < agency.buildings.Count; i++ )
            {
                if ( agency.buildings[ i ] == building )
                {
                    continue;
                }

                if ( Data.Building.Adjacent( building, agency.buildings[ i ] ) )
                {
                    agency.buildingAdjacencies[ agency.buildings[ i ].guid ].Add( building );
                    agency.buildingAdjacencies[ building.guid ].Add( agency.buildings[ i ] );
                }
            }
        }

        /// <summary>
        /// Unlinks the building from each neighbour and then drops its own entry. The entry must
        /// exist, or the indexer throws.
        /// </summary>
        private void RemoveAdjacencies( Agency agency, Data.Building building )
        {
            foreach ( var b in agency.buildingAdjacencies[ building.guid ] )
            {
                agency.buildingAdjacencies[ b.guid ].Remove( building );
            }

            agency.buildingAdjacencies.Remove( building.guid );
        }

#endregion

#region Astronauts

        /// <summary>
        /// Scales the starting count by each recruitment trait, rounding after each one so traits
        /// compound. For example, 10 with traits 0.2 and 0.1 gives 12, then 13.2, which rounds to
        /// 13.
        /// </summary>
        public int GetAgencyStartingRecruits( Agency agency )
        {
            var amount = gamedata.rules.startingAstronautRecruits;

            foreach ( var t in agency.GetAgencyTraits( Data.AgencyTrait.EAgencyTrait.AstronautRecruitmentPool ) )
            {
                amount = MathUtility.RoundToInt( amount * ( 1f + t.value ) );
            }

            return amount;
        }

        /// <summary>
        /// Adds building effects and the event stat to the base limit first, then applies the trait
        /// multipliers to that sum.
        /// </summary>
        public int GetAgencyRecruitPoolLimit( Agency agency )
        {
            int limit = gamedata.rules.astronautRecruitPoolLimit;

            limit += this.GetAgencyBuildingEffectStrength( agency, Data.Effect.Type.Recruit_Pool_Limit, false );

            limit += GameStats.GetInt( agency.ToString(), "Event_Astronaut_Pool_Limit", 0 );

            foreach ( var t in agency.GetAgencyTraits( Data.AgencyTrait.EAgencyTrait.AstronautRecruitmentPool ) )
            {
                limit = MathUtility.RoundToInt( limit * ( 1f + t.value ) );
            }

            return limit;
        }

        public int GetAgencyRecruitTierIncrease( Agency agency )
        {
            int increase = gamedata.rules.astronautRecruitTierIncrease;

            foreach ( var t in agency.GetAgencyTraits( Data.AgencyTrait.EAgencyTrait.AstronautRecruitmentPool ) )
            {
                increase = MathUtility.RoundToInt( increase * ( 1f + t.value ) );
            }

            return increase;
        }

        /// <summary>
        /// Each agency rolls once per turn, and only agencies with a completed training building,
        /// matched by id ignoring case, gain recruits.
        /// </summary>
        private void UpdateAgencyRecruitPools()
        {
            foreach ( var a in universe.agencies )
            {
                if ( UnityEngine.Random.value < gamedata.rules.astronautRecruitGeneration.chancePerTurn )
                {
                    if ( a.buildings.Any( building => building.IsComplete && string.Equals( building.Blueprint.id, BuildingAstronautTraining, StringComparison.InvariantCultureIgnoreCase ) ) )
                    {
                        // Random.Range with integers excludes its upper bound, so the +1 makes
                        // maxAmount possible. For example, 1 and 3 give 1, 2 or 3.
                        var amount = UnityEngine.Random.Range( gamedata.rules.astronautRecruitGeneration.minAmount, gamedata.rules.astronautRecruitGeneration.maxAmount + 1 );

                        this.AgencyRefreshAstronautPool( a, 0, this.GetAgencyRecruitPoolLimit( a ), amount );
                    }
                }
            }
        }

        /// <summary>
        /// Adds poolChange recruits, tops the pool up to min, then removes recruits from the front
        /// of the list until it is within max. Nothing happens while history is being replayed.
        /// </summary>
        private void AgencyRefreshAstronautPool( Agency agency, int min, int max, int poolChange, int traitTier = -1 )
        {
            if (Host.isReplayingHistory)
                return;
            // can't go below min and can't go above max
            var list = agency.astronautRecruitPool;

            for ( var add = 0; add < poolChange; add++ )
            {
                this.AgencyGenerateRecruit( agency, traitTier );
            }

            while ( list.Count < min )
            {
                this.AgencyGenerateRecruit( agency, traitTier );
            }

            var count = 0;

            while ( list.Count > max || count++ > list.Count )
            {
                var r = list[ 0 ];

                this.AgencyRemoveRecruit( agency, r );
            }
        }

        /// <summary>
        /// The first call, with a max of 0, empties the pool. The second fills it to exactly
        /// newRecruits at the agency's talent tier.
        /// </summary>
        private void AgencyRegenerateRecruitPool( Agency agency, int newRecruits )
        {
            var traitTier = this.GetAgencyRecruitTalentTier( agency );

            AgencyRefreshAstronautPool( agency, 0, 0, 0, traitTier );

            AgencyRefreshAstronautPool( agency, newRecruits, newRecruits, 0, traitTier );
        }

        /// <summary>
        /// Moves a hired astronaut to the lost crew as fired, with its state duration reset. An
        /// unknown guid does nothing.
        /// </summary>
        private void AgencyDismissCrew( Agency agency, string guid )
        {
            var crewMember = agency.astronauts.Find( c => c.guid == guid );

            if ( crewMember == null )
            {
                return;
            }

            agency.astronauts.Remove( crewMember );
            crewMember.state = CrewMember.State.Fired;
            crewMember.stateDuration = 0;
            agency.lostCrew.Add( crewMember );
        }

        /// <summary>
        /// Assigns the agency to the recruit and moves it from the recruit pool into the active
        /// astronauts.
        /// </summary>
        private void AgencyHireCrew( Agency agency, CrewMember crew )
        {
            crew.agency = agency;
            agency.astronautRecruitPool.Remove( crew );
            agency.astronauts.Add( crew );
        }

        /// <summary>
        /// Same as dismissal but marks the crew member retired. An unknown guid does nothing.
        /// </summary>
        private void AgencyRetireCrew( Agency agency, string guid )
        {
            var crewMember = agency.astronauts.Find( c => c.guid == guid );

            if ( crewMember == null )
            {
                return;
            }

            agency.astronauts.Remove( crewMember );
            crewMember.state = CrewMember.State.Retired;
            crewMember.stateDuration = 0;
            agency.lostCrew.Add( crewMember );
        }

        /// <summary>
        /// Advances the state duration of every active astronaut in every agency once per call.
        /// </summary>
        private void TickCrewStateDurations()
        {
            for ( var a = 0; a < universe.agencies.Count; a++ )
            {
                Agency agency = universe.agencies[ a ];

                for ( var c = 0; c < agency.astronauts.Count; c++ )
                {
                    AgencyTickDownCrewMemberStateDuration( agency, agency.astronauts[ c ] );
                }
            }
        }
#endregion

#region Mission Requests

        /// <summary>
        /// Ticks both the solo and the joint mission request lists for each agency in turn.
        /// </summary>
        private void TickAgencyRequestMissions()
        {
            for ( var a = 0; a < universe.agencies.Count; a++ )
            {
                Agency agency = universe.agencies[ a ];

                this.TickRequestMissionLists( agency, agency.missionRequests );
                this.TickRequestMissionLists( agency, agency.jointMissionRequests );
            }
        }
#endregion
    }

}
