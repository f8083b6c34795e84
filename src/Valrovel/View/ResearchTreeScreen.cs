/*
 * Drives the research screen, which holds three tech trees (Missions, Base and Vehicles) that the
 * player switches between with tabs and gamepad actions. The three containers are created once in
 * AstroInitialise, but they are filled only after history arrives, by a coroutine that also
 * creates the ResearchTreeState shared by the tabs, the filter and the containers. Events from
 * that state drive tree switching, active-research icons, audio, part filtering and the
 * confirmation popup. Every Setup overload reads TreeState, so each one must run only after
 * construction has finished. Each overload ends in the base Setup, which refreshes the state and
 * calls OnTreeSelected. Leaving the screen sends the chosen research through the client only when
 * it differs from the agency's current research.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;
using Valrovel.Tutorial.Tooltips;
using Valrovel.View.Elements;
using Valrovel.View.Research;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class ResearchTreeScreen : AstroViewElement, IHeaderData, IFooterData
    {
        /// <summary>
        /// This is used as the duration both for the research boost banner fade and for tweening in
        /// the tree canvases in OnTreeSelected.
        /// </summary>
        [SerializeField]
        private float boostFadeTime = 0.25f;
        [SerializeField]
        private Ease boostEase = Ease.InOutQuart;

        /// <summary>
        /// Once TreeState exists, this canvas group is faded instead of the root being deactivated
        /// (see SetRootActive).
        /// </summary>
        [SerializeField]
        private CanvasGroup rootCg;

        [Header("Tabs")]
        [SerializeField]
        private TabGroup tabGroup;
        [SerializeField]
        private ResearchTreeTab missionsTab;
        [SerializeField]
        private ResearchTreeTab buildingsTab;
        [SerializeField]
        private ResearchTreeTab vehiclesTab;

        [Header("Filter")]
        [SerializeField]
        private ResearchTreeFilter filter;

        [Header("Content")]
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private RectTransform contentParent;
        [SerializeField]
        private ResearchTreeContainer containerTemplate;
        [SerializeField]
        private GamepadCursorAutoscroll autoScroll;

        [Header("Details")]
        [SerializeField]
        private ResearchDetailsElement details;

        [Header("Research Boost")]
        [SerializeField]
        private CanvasGroup researchBoostCg;
        [SerializeField]
        private LocalisationVariables researchBoostVariables;

        private System.Action onBack;
        private System.Action onTreeTabChanged;
        /// <summary>
        /// Nodes that are currently pulsing, kept so ClearActiveHighlightPulseAnimations can stop
        /// them all.
        /// </summary>
        private readonly List<ResearchTreeNode> highlightedNodes = new List<ResearchTreeNode>();
        /// <summary>
        /// Holds one container for each of Missions, Base and Vehicles, created in AstroInitialise.
        /// Reading any other key, such as None, throws, which is why OnTreeSelected checks for
        /// None.
        /// </summary>
        private readonly IDictionary<TechTree.Type, ResearchTreeContainer> treeContainer = new Dictionary<TechTree.Type, ResearchTreeContainer>();
        
        private Coroutine routine;

        private ResearchTreeTab[] tabs;
        /// <summary>
        /// The tree type that has the milestone challenge bonus. It is recorded in Setup and
        /// compared in OnTreeSelected to decide whether the boost banner shows.
        /// </summary>
        private TechTree.Type boostedTreeType;

        public TechTree.Type LastViewedTree { get; set; }
        public ResearchTreeState TreeState { get; private set; }
        public object GetSelectMode { get; internal set; }

        public override void SetRootActive(bool b)
        {
            // Once TreeState exists, the root is only ever switched on here, never off. Hiding
            // instead sets alpha to 0 and stops interaction and raycasts on rootCg.
            if (TreeState != null)
            {
                // Note: deactivating the root interupts the coroutine causing incomplete construction of the tree, so instead we do a fade and toggle of the canvas group
                if (b && !root.activeSelf)
                {
                    base.SetRootActive(b);
                }

                rootCg.interactable = b;
                rootCg.alpha = b ? 1 : 0;
                rootCg.blocksRaycasts = b;
            }
            else
            {
                base.SetRootActive(b);
            }

            // Autoscroll runs only while the screen is shown and no filter menu is open.
            // OnFilterMenuActive keeps this in step when the menu opens or closes.
            autoScroll.enabled = b && !filter.MenuIsActive;   
        }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            missionsTab.Initialise(TechTree.Type.Missions);
            buildingsTab.Initialise(TechTree.Type.Base);
            vehiclesTab.Initialise(TechTree.Type.Vehicles);
            tabs = new[] { missionsTab, buildingsTab, vehiclesTab };

            filter.Initialise();

            // The tree state is torn down when Host raises onBeforeHistory and rebuilt when it
            // raises onAfterHistory.
            Host.onBeforeHistory += CleanupTechTrees;
            Host.onAfterHistory += InitializeTechTrees;

            treeContainer[TechTree.Type.Base] = Instantiate(containerTemplate, contentParent);
            treeContainer[TechTree.Type.Vehicles] = Instantiate(containerTemplate, contentParent);
            treeContainer[TechTree.Type.Missions] = Instantiate(containerTemplate, contentParent);

            // The template is hidden only after the three copies are made, so the copies keep the
            // template's active state while the template itself stays off.
            containerTemplate.gameObject.SetActive(false);

            controller.CacheRaycaster(treeContainer[TechTree.Type.Base].raycaster);
            controller.CacheRaycaster(treeContainer[TechTree.Type.Vehicles].raycaster);
            controller.CacheRaycaster(treeContainer[TechTree.Type.Missions].raycaster);

            SetAction(UIAction.Navigate_Tab_Next, NextTab);
            SetAction(UIAction.Navigate_Tab_Prev, PreviousTab);

            // Both filter toggles do nothing unless the Vehicles tree is showing.
            SetAction(UIAction.Navigate_Additional_Action_4, ToggleMissionFilter);
            SetAction(UIAction.Navigate_Additional_Action_2, ToggleVehicleFilter);
            SetAction(UIAction.Solar_System_Clear_Event_History, ClearMissionFilter);

            filter.menu.onFilterActive += OnFilterMenuActive;
        }

        private void ToggleMissionFilter()
        {
            if (LastViewedTree != TechTree.Type.Vehicles)
            {
                return;
            }

            filter.ToggleMissionMenu();
        }
        
        private void ToggleVehicleFilter()
        {
            if (LastViewedTree != TechTree.Type.Vehicles)
            {
                return;
            }

            filter.ToggleVehicleMenu();
        }

        private void ClearMissionFilter()
        {
            // Clears the filter only while a filter menu is active; otherwise this action does
            // nothing.
            if (!filter.MenuIsActive)
            {
                return;
            }

            filter.menu.ClearFilter();
        }

        private void OnFilterMenuActive(bool b)
        {
            autoScroll.enabled = !b && root.activeSelf;
        }

        /// <summary>
        /// Steps through tabs in array order (0 Missions, 1 Base, 2 Vehicles): Missions goes to
        /// Base and Base goes to Vehicles. On Vehicles nothing happens, so the tabs do not wrap
        /// around. If a filter menu is active, ToggleMissionMenu is called before the switch.
        /// </summary>
        private void NextTab()
        {
            if (LastViewedTree == TechTree.Type.Missions)
            {
                if (filter.MenuIsActive)
                {
                    filter.ToggleMissionMenu();
                }

                tabs[1].Select();
            }
            else if (LastViewedTree == TechTree.Type.Base)
            {
                if (filter.MenuIsActive)
                {
                    filter.ToggleMissionMenu();
                }

                tabs[2].Select();
            }
        }
        /// <summary>
        /// Mirrors NextTab: Base goes to Missions and Vehicles goes to Base, while Missions stays
        /// put.
        /// </summary>
        private void PreviousTab()
        {
            if (LastViewedTree == TechTree.Type.Base)
            {
                if (filter.MenuIsActive)
                {
                    filter.ToggleMissionMenu();
                }

                tabs[0].Select();
            }
            else if (LastViewedTree == TechTree.Type.Vehicles)
            {
                if (filter.MenuIsActive)
                {
                    filter.ToggleMissionMenu();
                }

                tabs[1].Select();
            }
        }

        /// <summary>
        /// TreeState is cleared before SetRootActive(false), so that call takes the plain path and
        /// really deactivates the root. Every SoftMaskable under this object is disabled first.
        /// </summary>
        private void CleanupTechTrees(Messages.EventStream<NetMessages.Message> eventStream)
        {
            TreeState = null;

            foreach (SoftMasking.SoftMaskable masked in GetComponentsInChildren<SoftMasking.SoftMaskable>())
            {
                masked.enabled = false;
            }

            SetRootActive(false);
        }

        /// <summary>
        /// Does nothing when there is no agency. Missions is set as the default tree before
        /// ConstructTrees may replace it with the active research tree. The controller stays in
        /// processing mode until ConstructTrees calls FinishedProcessing.
        /// </summary>
        private void InitializeTechTrees()
        {
            if (agency == null)
            {
                return;
            }

            LastViewedTree = TechTree.Type.Missions;

            controller.SetProcessing(this);

            StartCoroutine(ConstructTrees());
        }

        /// <summary>
        /// Builds the trees in the order Base, Missions, Vehicles. Before each container builds,
        /// the shared state selects that tree, and a one-frame gap follows each build.
        /// LastViewedTree becomes the active research tree when there is one.
        /// </summary>
        private IEnumerator ConstructTrees()
        {
            TreeState = new ResearchTreeState(agency, astroController.simulation);

            if (TreeState.ActiveResearchTree != TechTree.Type.None)
            {
                LastViewedTree = TreeState.ActiveResearchTree;
            }

            TreeState.SelectTree(TechTree.Type.Base);
            yield return StartCoroutine(treeContainer[TechTree.Type.Base].ConstructTree(TreeState));

            yield return null;

            TreeState.SelectTree(TechTree.Type.Missions);
            yield return StartCoroutine(treeContainer[TechTree.Type.Missions].ConstructTree(TreeState));

            yield return null;

            TreeState.SelectTree(TechTree.Type.Vehicles);
            yield return StartCoroutine(treeContainer[TechTree.Type.Vehicles].ConstructTree(TreeState));
            
            yield return null;

            treeContainer[TechTree.Type.Base].name = "TechTree - Base";
            treeContainer[TechTree.Type.Missions].name = "TechTree - Missions";
            treeContainer[TechTree.Type.Vehicles].name = "TechTree - Vehicles";
            
            // Forces the layout of all three trees to be computed now, rather than waiting for the
            // usual layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(treeContainer[TechTree.Type.Base].GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(treeContainer[TechTree.Type.Vehicles].GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(treeContainer[TechTree.Type.Missions].GetComponent<RectTransform>());

            Debug.Log($"ERAS: {TreeState.GetEras().Count()}");

            // The state's events are hooked only after all three trees have been built.
            TreeState.OnTreeSelected += OnTreeSelected;

            TreeState.OnNodeConfirmed += OnNodeConfirmed;
            TreeState.OnNodeConfirmed += PlayResearchAudio;

            TreeState.OnFiltered += OnFiltered;

            TreeState.OnConfirmationRequired += OnConfirmationRequired;

            yield return null;

            // Turn the root on and off so the filter menu is validly created on the proper canvas
            base.SetRootActive(false);
            base.SetRootActive(true);
            // Finishes hidden through the override. Because TreeState is now set, this only fades
            // the canvas group out and leaves the root active.
            SetRootActive(false);
            
            yield return null;
            yield return null;

            // Ends the processing state begun in InitializeTechTrees, two frames after the screen
            // is hidden.
            controller.FinishedProcessing(this);
        }

        public void Setup(TechTree.Type type, TechNodeData node, System.Action onBack = null)
        {
            TreeState.SelectTree(type);
            LastViewedTree = type;
            
            // The jump is deferred until OnTreeSelected runs from the base Setup. That comes after
            // the base Setup clears old pulses, so this node's 5.5 pulse survives the clear.
            onTreeTabChanged = () =>
            {            
                GoToNode(node, true);
            };
            
            Setup(onBack);
        }
        
        public void Setup(TechTree.Type type, TechNodeData[] nodes, System.Action onBack = null)
        {
            TreeState.SelectTree(type);
            LastViewedTree = type;

            // If nodes is empty or holds only nulls, no callback is set, and OnTreeSelected falls
            // back to its default focus.
            var firstNode = nodes.FirstOrDefault(n => n != null);
            
            if (firstNode != null)
            {
                onTreeTabChanged = () =>
                {            
                    GoToNode(firstNode, false);
                };
            }

            Setup(onBack);

            // The pulses are added after Setup(onBack) because that call clears highlightedNodes;
            // nodes with no mapped tree node are skipped.
            foreach (var node in nodes)
            {
                if (node == null)
                {
                    continue;
                }
                
                var resNode = TreeState.GetMappedNode(node);
                if (resNode == null)
                {
                    continue;
                }
                
                resNode.TweenPulse(3f);
                highlightedNodes.Add(resNode);
            }
        }
        
        /// <summary>
        /// The scroll happens one frame later through DelayedScrollToShowItem. Nothing is done when
        /// the node has no mapped tree node.
        /// </summary>
        private void GoToNode(TechNodeData node, bool highlightNode = false)
        {
            var mappedNode = TreeState.GetMappedNode(node);
            if (mappedNode)
            {
                StartCoroutine(DelayedScrollToShowItem(mappedNode.gameObject));
                
                if (highlightNode)
                {
                    mappedNode.TweenPulse(5.5f);
                    highlightedNodes.Add(mappedNode);
                }
            }
        }

        public void ClearActiveHighlightPulseAnimations()
        {
            foreach (var node in highlightedNodes)
            {
                node.StopTweenPulse();
            }
            
            highlightedNodes.Clear();
        }

        private IEnumerator DelayedScrollToShowItem(GameObject ob)
        {
            yield return null;
            ScrollToShowItem(ob);
        }
        
        public void Setup(TechTree.Type type, System.Action onBack = null, Mission filteredMission = null)
        {
            TreeState.SelectTree(type);
            LastViewedTree = type;
            
            // Suggestions are pulsed after this call for the same reason as in the array overload.
            // The id of each suggested part is looked up as a node id in the active tree, and
            // parts with no matching node, or no mapped node, are skipped.
            Setup(onBack, filteredMission);
            
            //IF we are loading the Mission choose node tree - highlight all suggested nodes
            if (filteredMission != null)
            {
                var nodeIds = PartsToIds(TreeState.MissionSuggestions);
                foreach (var nodeID in nodeIds)
                {
                    var node = TreeState.ActiveTree.FindNode<TechNodeData>(nodeID);
                    if (node == null)
                    {
                        continue;
                    }
                    
                    var suggestedNode = TreeState.GetMappedNode(node);
                    if (suggestedNode == null)
                    {
                        continue;
                    }
                    
                    suggestedNode.TweenPulse(3);
                    highlightedNodes.Add(suggestedNode);
                }
            }
        }

        public void Setup(System.Action onBack = null, Mission filteredMission = null)
        {
            this.onBack = onBack;

            // Note: due to setting focus below if the active research changes then the previous state is refreshed
            //       This needs to be called first before the focus
            TreeState.Refresh();

            // The filtered mission is applied to the state here, once it has been refreshed, and
            // before the filter and the tabs read it.
            TreeState.SetFilteredMission(filteredMission, true);

            filter.OnStateCreate(TreeState);

            foreach (var tab in tabs)
            {
                tab.SetState(TreeState);
                tab.SetActiveResearchIcon(TreeState.ActiveResearchTree == tab.Type);
                // The "0%" format multiplies by 100, so a modifier of 0.25 shows as "25%".
                tab.SetBoostedVisuals(agency.milestoneChallengeResearchBonus.Type == tab.Type, 
                    $"{astroController.simulation.GetMilestoneChallengeResearchCostModifier(agency):0%}");
            }

            boostedTreeType = agency.milestoneChallengeResearchBonus.Type;

            // The banner starts transparent, and OnTreeSelected fades it in only when the boosted
            // tree is the one shown.
            researchBoostCg.alpha = 0f;
            researchBoostVariables.Set(
                "value", $"{astroController.simulation.GetMilestoneChallengeResearchCostModifier(agency):0%}", 
                "duration", Data.instance.FormatTurnDuration(agency.milestoneChallengeResearchBonus.TurnsRemaining, true));

            // If no tab matches LastViewedTree, as with None, Find returns null and no tab is
            // selected.
            var lastTab = System.Array.Find(tabs, t => t.Type == LastViewedTree);
            if (lastTab)
            {
                lastTab.Select();
                
                var selectHighlighter = lastTab.GetComponent<UISelectHighlighter>();
                if (selectHighlighter)
                {
                    selectHighlighter.Select();
                }
            }
            
            
            // Pulses from earlier visits are stopped before OnTreeSelected runs, since that call
            // may start a new one.
            ClearActiveHighlightPulseAnimations();
            
            OnTreeSelected(LastViewedTree);
        }

        private void PlayResearchAudio(TechTree.Type tree, TechNodeData previousNode, TechNodeData newNode)
        {
            // A non-null new node plays the select sound, while a null one, meaning the research
            // was removed, plays the remove sound.
            if (newNode != null)
            {
                AudioManager.Instance.Play(AudioClipId.SFX_TechTreeSelect);
            }
            else
            {
                AudioManager.Instance.Play(AudioClipId.SFX_TechTreeRemove);
            }
        }

        /// <summary>
        /// The state's callback runs only when the player picks Confirm; Cancel just refreshes the
        /// glyphs. The toggle stores the inverse of its value with SetResearchActiveWarning. The
        /// popup variables fall back to an empty string when a node has no research.
        /// </summary>
        private void OnConfirmationRequired(TechNodeData previousNode, TechNodeData newNode, System.Action callback)
        {
            var cv = astroController.clientViewer;
            var popup = cv.GetPopup<GenericPopupElement>(cv.genericPopupPrefab);
            popup.Setup(
                "ResearchTree_Popup_ConfirmResearchHeader",
                "ResearchTree_Popup_ConfirmResearchMessage",
                false,
                new GenericPopupElement.PopupToggleField(
                    "ResearchTree_Popup_ConfirmResearchToggleMessage",
                    UIAction.Navigate_Additional_Action_2,
                    isOn => astroController.settings.SetResearchActiveWarning(!isOn)),
                new GenericPopupElement.Option("ResearchTree_Popup_Cancel", UIAction.Navigate_Cancel, RefreshGlyphs),
                new GenericPopupElement.Option("ResearchTree_Popup_Confirm", UIAction.Navigate_Additional_Action_1, () =>
                {
                    callback();
                    RefreshGlyphs();
                }));

            var prevResearch = previousNode.GetResearch(agency.type, astroController.simulation);
            var newResearch = newNode.GetResearch(agency.type, astroController.simulation);

            popup.variables.Set(
                "currentResearch", prevResearch != null ? prevResearch.id : string.Empty, 
                "newResearch", newResearch != null ? newResearch.id : string.Empty);
        }

        /// <summary>
        /// Part lists are turned into case-insensitive id sets and applied to all three containers,
        /// not just the one being shown.
        /// </summary>
        private void OnFiltered(List<Data.VehiclePart> missionParts, HashSet<Data.VehiclePart> designParts)
        {
            var missionPartIds = PartsToIds(missionParts);
            var designPartIds = PartsToIds(designParts);

            foreach (var tree in treeContainer)
            {
                tree.Value.FilterNodes(missionPartIds, designPartIds);
            }
        }

        private static HashSet<string> PartsToIds(IEnumerable<Data.VehiclePart> parts)
        {
            // Ids that differ only in case collapse into a single entry.
            var result = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var part in parts)
            {
                result.Add(part.id);
            }

            return result;
        }

        /// <summary>
        /// Runs in this order: hide the old canvases, swap the scroll content, record the type,
        /// fade the banner, refresh the filter and the container, then scroll to the top. After
        /// that, either a queued jump runs once or a default node is picked to focus on. Last of
        /// all, the filter is applied again and the new canvases are tweened in.
        /// </summary>
        private void OnTreeSelected(TechTree.Type type)
        {
            // First hide all canvases (without this any newly added nodes will be drawn first)
            if (LastViewedTree != TechTree.Type.None)
            {
                treeContainer[LastViewedTree].HideCanvases();
            }

            // Then tween up the new ones
            scrollRect.content = treeContainer[type].GetComponent<RectTransform>();    
            LastViewedTree = type;
            
            researchBoostCg.DOFade(boostedTreeType == LastViewedTree ? 1f : 0f, boostFadeTime).SetEase(boostEase);

            filter.Refresh(TreeState.FilteredMission);
            treeContainer[type].Refresh();
            // A normalized vertical position of 1 is the top of the scroll view.
            scrollRect.verticalNormalizedPosition = 1;

            if (onTreeTabChanged != null)
            {
                onTreeTabChanged();
                // The callback is cleared after one use, so later tab switches fall back to the
                // default focus.
                onTreeTabChanged = null;
            }
            else
            {
                TechNodeData goToNode = null;
                
                //If there is a suggested Mission, focus in on the relevant node
                if (TreeState.MissionSuggestions?.Count > 0 && TreeState.ActiveTree.type == TechTree.Type.Vehicles)
                {
                    // When there are mission suggestions, the Vehicles tree focuses on the node
                    // for the last suggested part.
                    var missionPart = TreeState.MissionSuggestions[TreeState.MissionSuggestions.Count - 1];
                    goToNode = TreeState.ActiveTree.FindNode<TechNodeData>(missionPart.id);
                }
                else if (TreeState.ActiveTree.Contains(TreeState.ActiveResearchNode))
                {
                    goToNode = TreeState.ActiveResearchNode;
                }
                else
                {
                    // Each completed node overwrites goToNode, so the last completed node in
                    // traversal order wins. If none is completed, nothing is focused.
                    TreeState.ActiveTree.Traverse(baseNode =>
                    {
                        var node = baseNode as TechNodeData;
                        if (node != null && agency.HasCompletedResearch(node.GetResearch(agency.type, astroController.simulation)))
                        {
                            goToNode = node;
                        }
                    });
                }

                if (goToNode != null)
                {
                    GoToNode(goToNode);
                }
            }
            
            // Re-apply the filter to the new tree
            TreeState.SetFilteredMission(TreeState.FilteredMission, true);

            // Tween root in last after all transform arrangement has done
            treeContainer[type].TweenCanvases(1f, boostFadeTime);

            // Ensure any tutorial popups are reparented
            RefreshTutorialPopups();
        }

        /// <summary>
        /// Switches the active-research icon off on the previous node and on for the new one. On
        /// the tabs, only the tab of the confirmed tree shows the icon, and none does when newNode
        /// is null.
        /// </summary>
        private void OnNodeConfirmed(TechTree.Type type, TechNodeData previousNode, TechNodeData newNode)
        {
            // Update research icon for node that is no longer active
            if (previousNode != null)
            {
                var prevState = TreeState.GetMappedNode(previousNode);
                if (prevState != null)
                {
                    prevState.SetActiveResearchIconState(false);
                }
            }
            
            // Update research icon for the newly active node
            if (newNode != null)
            {
                var newState = TreeState.GetMappedNode(newNode);
                if (newState != null)
                {
                    newState.SetActiveResearchIconState(true);
                }
            }

            // Update research icons for all tree tabs
            foreach (var tab in tabs)
            {
                tab.SetActiveResearchIcon(tab.Type == type && newNode != null);
            }

            TutorialTooltipManager.Refresh();
        }

        string IHeaderData.GetTitle(out bool localise)
        {
            localise = true;
            return "Research";
        }

        public bool ShowResources() { return true; }

        /// <summary>
        /// While a filter menu is open, back only closes that menu. Otherwise it hides the details
        /// and tooltips, sends the active research if it changed, and then calls onBack, or enters
        /// the default context when there is no onBack.
        /// </summary>
        public System.Action BackAction()
        {
            return () =>
            {
                if (filter.MenuIsActive)
                {
                    filter.Close();
                    return;
                }

                details.Hide(false, false);

                TutorialTooltipManager.Hide();

                // When the screen's active research matches the agency's, nothing is sent.
                if (agency.activeResearch != TreeState.ActiveResearch)
                {
                    UpdateActiveResearch();
                }

                if (onBack != null)
                {
                    onBack();
                }
                else
                {
                    astroController.clientViewer.EnterDefaultContext();
                }
            };
        }

        public IFooterActionData ContinueAction()
        {
            // There is no continue action, so the footer receives null.
            return default(IFooterActionData);
        }

        private void UpdateActiveResearch()
        {
            // The research id is sent as an empty string when there is no active research.
            client.Send(new NetMessages.AgencySetActiveResearch()
            {
                agency = agency,
                node = TreeState.ActiveResearchNode,
                research = TreeState.ActiveResearch != null ? TreeState.ActiveResearch.id : string.Empty
            }, true);
        }
    }
}
