/*
 * Holds the shared state of a research tree screen for one agency and simulation. It loads the
 * Base, Missions and Vehicles trees, tracks the selected tree and the active research, and maps
 * tech and connector data to their view objects. SelectTree sorts the chosen tree's nodes into era
 * lists ordered by era. Active research changes are only recorded here and announced through
 * OnNodeConfirmed, and a confirmation handler may have to run a callback before any change is
 * made. The filter methods build sets of mission and design parts and send them out through
 * OnFiltered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;

namespace Valrovel.View.Research
{
    public class ResearchTreeState
    {
        public delegate void TreeSelected(TechTree.Type type);
        /// <summary>
        /// The second argument is empty unless ShowFilteredParts is on.
        /// </summary>
        public delegate void Filtered(List<Data.VehiclePart> missionParts, HashSet<Data.VehiclePart> designParts);
        public delegate void NodeConfirmed(TechTree.Type tree, TechNodeData previousNode, TechNodeData newNode);
        public delegate void ConfirmationRequired(TechNodeData previousNode, TechNodeData newNode, Action callback);

        /// <summary>
        /// Contains only the tree types that the simulation actually returned.
        /// </summary>
        readonly Dictionary<TechTree.Type, TechTreeData> trees;

        readonly Dictionary<TechNodeData, ResearchTreeNode> nodeMapping;
        readonly Dictionary<ConnectorNodeData, ResearchTreeConnector> connectorMapping;

        /// <summary>
        /// Kept sorted by era number, so GetEras returns the lists in ascending era order.
        /// </summary>
        readonly SortedList<int, ResearchTreeEraList> eraList;

        HashSet<Data.VehiclePart> designParts;
        List<Data.VehiclePart> suggestedMissionParts;

        public event Filtered OnFiltered;
        public event TreeSelected OnTreeSelected;
        public event NodeConfirmed OnNodeConfirmed;
        public event ConfirmationRequired OnConfirmationRequired;

        /// <summary>
        /// Trees are loaded before Refresh, because Refresh searches them to find the tree that
        /// holds the agency's active research.
        /// </summary>
        public ResearchTreeState(Agency agency, Simulation sim)
        {
            Agency = agency;
            Simulation = sim;

            nodeMapping = new Dictionary<TechNodeData, ResearchTreeNode>();
            connectorMapping = new Dictionary<ConnectorNodeData, ResearchTreeConnector>();

            trees = new Dictionary<TechTree.Type, TechTreeData>();
            eraList = new SortedList<int, ResearchTreeEraList>();

            TryRetrieveTrees(
                TechTree.Type.Base,
                TechTree.Type.Missions,
                TechTree.Type.Vehicles
                );

            Refresh();
        }

        /// <summary>
        /// Copies the active research from the agency and rebuilds the set of design parts. If no
        /// loaded tree holds the active node, ActiveResearchTree keeps its previous value. With no
        /// agency the tree is set to None and the design parts to an empty set.
        /// </summary>
        public void Refresh()
        {
            if (Agency != null)
            {
                ActiveResearch = Agency.activeResearch;
                ActiveResearchNode = Agency.ActiveResearchNode;

                if (ActiveResearchNode != null)
                {
                    //Find tree being researched
                    foreach (var tree in trees)
                    {
                        if (tree.Value.Contains(ActiveResearchNode))
                        {
                            ActiveResearchTree = tree.Key;
                            break;
                        }
                    }
                }

                else
                {
                    ActiveResearchTree = TechTree.Type.None;
                }

                designParts = GetPartsRequiringResearch();
            }

            else
            {
                ActiveResearchTree = TechTree.Type.None;
                designParts = new HashSet<Data.VehiclePart>();
            }
        }

        /// <summary>
        /// Sets FilteredMission only. MissionSuggestions stays null until SetFilteredMission runs.
        /// </summary>
        public ResearchTreeState(Agency agency, Simulation sim, Mission filteredMission) : this(agency, sim)
        {
            FilteredMission = filteredMission;
        }

        public Agency Agency { get; private set; }
        public Simulation Simulation { get; private set; }

        public TechTreeData ActiveTree { get; private set; }

        public Data.Research ActiveResearch { get; private set; }    //Research being, or to be, researched
        public TechNodeData ActiveResearchNode { get; private set; } //Research node being, or to be, researched

        public TechTree.Type ActiveResearchTree { get; private set; }

        public Mission FilteredMission { get; private set; }

        public bool ShowFilteredParts { get; private set; } = false;

        /// <summary>
        /// Counts the design parts whether or not ShowFilteredParts is on.
        /// </summary>
        public bool HasFilteredParts => designParts.Count > 0;
        public int FilteredPartsCount => designParts.Count;

        public HashSet<Data.VehiclePart> DesignSuggestions => designParts;
        public List<Data.VehiclePart> MissionSuggestions => suggestedMissionParts;

        public IEnumerable<ResearchTreeNode> MappedNodes => nodeMapping.Values;

        public bool NodeIsBoosted
        {
            get
            {
                return Agency.milestoneChallengeResearchBonus.IsNodeInTree(ActiveResearchNode);
            }
        }

        /// <summary>
        /// Returns null for a tree type that was not loaded.
        /// </summary>
        public TechTreeData this[TechTree.Type type]
        {
            get
            {
                if (!trees.ContainsKey(type))
                {
                    return null;
                }

                return trees[type];
            }
        }

        public IEnumerable<ResearchTreeEraList> GetEras()
        {
            foreach (KeyValuePair<int, ResearchTreeEraList> pair in eraList)
            {
                yield return pair.Value;
            }
        }

        /// <summary>
        /// Uses Dictionary.Add, so mapping the same data twice throws ArgumentException.
        /// </summary>
        public void MapNode(TechNodeData data, ResearchTreeNode node)
        {
            nodeMapping.Add(data, node);
        }

        /// <summary>
        /// Returns null for null or unmapped data instead of throwing.
        /// </summary>
        public ResearchTreeNode GetMappedNode(TechNodeData data)
        {
            if (data == null || !nodeMapping.ContainsKey(data))
            {
                return null;
            }

            return nodeMapping[data];
        }

        public void MapConnector(ConnectorNodeData data, ResearchTreeConnector connector)
        {
            connectorMapping.Add(data, connector);
        }

        public ResearchTreeConnector GetMappedConnector(ConnectorNodeData data)
        {
            if (data == null || !connectorMapping.ContainsKey(data))
            {
                return null;
            }

            return connectorMapping[data];
        }

        public bool IsResearchCompleted(TechNodeData node)
        {
            Data.Research research = node.GetResearch(Agency.type, Simulation);

            return research != null && Simulation.HasAgencyCompletedResearch(Agency, research.id);
        }
        public bool IsResearchCompleted(Data.Research research)
        {
            return research != null && Simulation.HasAgencyCompletedResearch(Agency, research.id);
        }

        /// <summary>
        /// Reads ActiveTree, so SelectTree must have set a tree first.
        /// </summary>
        public bool IsResearchUnlockable(Data.Research research)
        {
            return research != null && ActiveTree.IsNodeUnlockable(Agency, Simulation, research.id);
        }

        /// <summary>
        /// Does nothing for an unloaded tree or for the tree already selected. Otherwise it
        /// rebuilds the era lists from a full traversal that keeps only tech and connector nodes,
        /// with era 0 as the default. It then attaches era rewards, where a later reward for the
        /// same era replaces an earlier one. OnTreeSelected is raised last, so handlers see the
        /// finished lists.
        /// </summary>
        public void SelectTree(TechTree.Type type)
        {
            TechTreeData tree = this[type];

            if (tree == null || tree == ActiveTree)
            {
                return;
            }

            ActiveTree = tree;

            eraList.Clear();

            tree.Traverse((node) =>
            {
                if (node is TechNodeData || node is ConnectorNodeData)
                {
                    int era = 0;

                    if (node is TechNodeData tech)
                    {
                        era = tech.era;
                    }

                    else if (node is ConnectorNodeData connector)
                    {
                        era = connector.era;
                    }

                    GetEraList(era).Add(node);
                }
            });

            //Apply era shortcut rewards
            if (tree.eraRewards != null)
            {
                foreach (EraCompletionReward reward in tree.eraRewards)
                {
                    if (reward == null)
                    {
                        continue;
                    }

                    ResearchTreeEraList list = GetEraList(reward.era);

                    if (list != null)
                    {
                        list.CompletionReward = reward;
                    }
                }
            }

            OnTreeSelected?.Invoke(type);
        }

        //invokeEvent should be used when selecting and filtering in the mission window
        //This avoids incorrectly invoking SetFilteredParts as they share the same event
        public void SetFilteredMission(Mission mission, bool invokeEvent = true)
        {
            FilteredMission = mission;

            //Mission of null means no mission
            if (mission == null)
            {
                suggestedMissionParts = new List<Data.VehiclePart>();
            }

            else
            {
                Data.Payload payload = mission.Payload ?? mission.template.GetDefaultPayload(Agency, Agency.marsReadinessCurrent);
                int error = mission.template.GetSuggestedPartLimit;

                suggestedMissionParts = Simulation.GetSuggestedVehicleParts(Agency, mission.template, payload, false, true, error);
            }

            if (invokeEvent)
            {
                InvokeFilteredEvent();
            }
        }

        /// <summary>
        /// Suppresses the mission event so the pair of changes raises OnFiltered only once, through
        /// SetFilteredParts.
        /// </summary>
        public void SetFilteredMissionAndParts(Mission mission, bool filtered)
        {
            SetFilteredMission(mission, false);
            SetFilteredParts(filtered);
        }

        public void SetFilteredParts(bool filtered)
        {
            ShowFilteredParts = filtered;
            InvokeFilteredEvent();
        }

        void InvokeFilteredEvent()
        {
            // When the parts are hidden, a new empty set is passed instead of null, so handlers
            // can always iterate it.
            OnFiltered?.Invoke(suggestedMissionParts, ShowFilteredParts ? designParts : new HashSet<Data.VehiclePart>());
        }

        /// <summary>
        /// A HashSet lists a part used by several vehicles only once. For example, two vehicles
        /// sharing an unresearched booster add one entry.
        /// </summary>
        HashSet<Data.VehiclePart> GetPartsRequiringResearch()
        {
            var returnable = new HashSet<Data.VehiclePart>();

            foreach (var vehicle in Agency.vehicles)
            {
                if (vehicle.booster != null && !Agency.HasCompletedResearch(vehicle.booster.id))
                {
                    returnable.Add(vehicle.booster);
                }

                if (vehicle.upper != null && !Agency.HasCompletedResearch(vehicle.upper.id))
                {
                    returnable.Add(vehicle.upper);
                }

                //Only include supplementary engines if we have any
                if (vehicle.supplementary != null && vehicle.supplementaryCount > 0 && !Agency.HasCompletedResearch(vehicle.supplementary.id))
                {
                    returnable.Add(vehicle.supplementary);
                }
            }

            return returnable;
        }

        /// <summary>
        /// previousNode is captured before the action runs. Asking the player happens only when
        /// switching away from a different active node with the warning setting on; the handler
        /// gets the action and must call it, and with no handler nothing changes. Choosing the same
        /// node again runs the action directly and raises OnNodeConfirmed again.
        /// </summary>
        public void ConfirmActiveResearch(TechNodeData node)
        {
            if (node == null)
            {
                return;
            }

            TechNodeData previousNode = ActiveResearchNode;

            //Action to confirm research with agency
            Action researchAction = () =>
            {
                Data.Research research = node.GetResearch(Agency.type, Simulation);

                // A node with no research for this agency leaves the state unchanged and raises no
                // event.
                if (research != null)
                {
                    ActiveResearch = research;
                    ActiveResearchNode = node;

                    ActiveResearchTree = ActiveTree.type;

                    OnNodeConfirmed?.Invoke(ActiveTree.type, previousNode, ActiveResearchNode);
                }
            };

            //If there's an active bit of research and it isn't the new bit of research to move to, prompt confirm
            if (previousNode != null && previousNode != node)
            {
                if (Controller.Instance.settings.general.researchActiveWarning)
                {
                    OnConfirmationRequired?.Invoke(previousNode, node, researchAction);
                }

                else
                {
                    researchAction();
                }
            }

            else
            {
                researchAction();
            }
        }

        /// <summary>
        /// Clears without asking the player and raises OnNodeConfirmed with a null new node.
        /// ActiveResearchTree is left unchanged.
        /// </summary>
        public void ClearActiveResearch()
        {
            TechNodeData previousNode = ActiveResearchNode;

            ActiveResearch = null;
            ActiveResearchNode = null;

            OnNodeConfirmed?.Invoke(ActiveTree.type, previousNode, ActiveResearchNode);
        }

        /// <summary>
        /// Creates the list for an era on first use, so it never returns null.
        /// </summary>
        ResearchTreeEraList GetEraList(int era)
        {
            if (!eraList.ContainsKey(era))
            {
                eraList.Add(era, new ResearchTreeEraList(era));
            }

            return eraList[era];
        }

        /// <summary>
        /// Types already loaded are skipped. A tree the simulation cannot return is logged and left
        /// out, so the indexer returns null for it.
        /// </summary>
        void TryRetrieveTrees(params TechTree.Type[] types)
        {
            foreach (TechTree.Type type in types)
            {
                if (!trees.ContainsKey(type))
                {
                    //Retrieve existing tree. Note: this cannot 'try' to load if a tree doesn't exist.
                    var tree = Simulation.GetTechTree(type);

                    if (tree != null)
                    {
                        trees.Add(type, tree);
                    }
                    else
                    {
                        Debug.LogError($"[ResearchTreeState] Cannot retrieve tree of type: {type}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list of the agency's missions that are not yet complete.
        /// </summary>
        public List<Mission> GetPlannedMissions()
        {
            return Agency.missions.Where(x => !x.IsComplete).ToList();
        }
    }
}
