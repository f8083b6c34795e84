/*
 * Shows one research requirement (the mission itself, its default payload, or the vehicle parts it
 * suggests) for a sidebar mission, and hides itself once nothing is left to research. SetMission
 * starts from Locked and works out the state from the simulation's research queries for the
 * configured type. Unless the element has been hidden, it then fills in the icon, the localised
 * text and a click handler that opens the research view. The Locked and Active indicator images
 * are toggled from the final state. SetIcon and SetActive are helpers used only along that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel;
using Valrovel.TechTrees;
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Valrovel.TechTrees.Runtime;

namespace Valrovel.View
{
    public class MissionSidebarResearchRequirementsButton : ScreenElement<MissionSidebarScreen>
    {
        public enum EType
        {
            Mission,
            Payload,
            Vehicle,
        }
        
        public enum EState
        {
            Locked,
            Active,
            Complete,
            Hidden,
        }

        public EType Type =>  type;
        public EState State { get; private set;}
        /// <summary>
        /// Only the vehicle-parts requirement is optional; the mission and payload entries count as
        /// required.
        /// </summary>
        public bool IsRequired => type != EType.Vehicle;
        public bool IsComplete => State == EState.Complete;
        public bool IsHidden => State == EState.Hidden;
        
        [SerializeField] private EType type;
        [SerializeField] private Button button;
        [SerializeField] private Image icon;
        [SerializeField] private TextSetter mainText;
        [SerializeField] private Image lockedIcon;
        [SerializeField] private Image glyphIcon;
        [SerializeField] private TextSetter headerText;
        [SerializeField] private AnimatedResearchIcon activeResearchIcon;

        /// <summary>
        /// The icon stays disabled until the research image callback delivers a sprite, and it
        /// stays off if that sprite is null.
        /// </summary>
        private void SetIcon(TechNodeData techNodeData)
        {
            icon.enabled = false;
            techNodeData.GetResearchImage(agency.type, client.simulation, (sprite) =>
            {
                icon.sprite = sprite;
                icon.enabled = sprite != null;
            });
        }

        /// <summary>
        /// Each call starts again from Locked and removes earlier click listeners, so one button
        /// can be rebound to different missions. onBack defaults to reopening Mission Control in
        /// MissionSelect on this mission.
        /// </summary>
        public void SetMission(Mission mission, Action onBack = null)
        {
            // With no mission the button and its header are hidden and no state is computed.
            if (mission == null)
            {
                SetActive(false);
                return;
            }
            SetActive(true);
            State = EState.Locked;
            switch (type)
            {
                case EType.Mission:
                {
                    // The mission's own node is looked up by its template id.
                    var techNodeData = client.simulation.GetNodeFromResearch(mission.template.id, true);

                    // If the agency cannot research the node and has not completed it, the state
                    // stays Locked and the locked icon is shown below.
                    if (client.simulation.GetAgencyCanResearch(agency, techNodeData))
                    {
                        State = EState.Active;
                    }
                    // Completion is checked after the Active check, so a completed node always
                    // ends as Complete and hidden.
                    if (client.simulation.HasAgencyCompletedResearch(agency, mission.template.id))
                    {
                        State = EState.Complete;
                        SetActive(false);
                    }
                    else
                    {
                        // The researching animation runs only when this exact node is the agency's
                        // active research and it is currently researchable.
                        activeResearchIcon.gameObject.SetActive(agency.ActiveResearchNode == techNodeData && State == EState.Active);
                        SetIcon(techNodeData);
                        mainText.text = ScriptableObjectSingleton<Localisation>.instance.Localise(
                            techNodeData.GetNodeNameLocalisation(agency.type, astroController.simulation));
                        // This branch is only reached when the state is not Complete, so the
                        // button is always interactable here.
                        button.interactable = State != EState.Complete;
                        button.onClick.RemoveAllListeners();
                        button.onClick.AddListener(() =>
                        {
                            astroController.clientViewer.EnterResearchContext(TechTree.Type.Missions, techNodeData, onBack ?? (() => MissionControl.Open(MissionControl.EState.MissionSelect, mission)));
                        });
                    }
                    break;
                }
 
                case EType.Payload:
                {
                    // The payload is the template default for the mission's own Mars readiness, or
                    // for the agency's current readiness when the mission has none.
                    var payload = mission.template.GetDefaultPayload(agency, mission.marsReadiness ?? agency.marsReadinessCurrent);
                    
                    if (payload != null)
                    {
                        var techNodeData = client.simulation.GetNodeFromResearch(payload.ResearchId, false);
                        if (client.simulation.GetAgencyCanResearch(agency, techNodeData))
                        {
                            State = EState.Active;
                        }
                        if (client.simulation.HasAgencyCompletedResearch(agency, payload.ResearchId))
                        {
                            State = EState.Complete;
                            SetActive(false);
                        }
                        else
                        {
                            activeResearchIcon.gameObject.SetActive(agency.ActiveResearchNode == techNodeData && State == EState.Active);
                            SetIcon(techNodeData);
                            mainText.text = ScriptableObjectSingleton<Localisation>.instance.Localise(
                                techNodeData.GetNodeNameLocalisation(agency.type, astroController.simulation));
                            button.interactable = State != EState.Complete;
                            button.onClick.RemoveAllListeners();
                            button.onClick.AddListener(() =>
                            {
                                astroController.clientViewer.EnterResearchContext(TechTree.Type.Missions, techNodeData, onBack ?? (() => MissionControl.Open(MissionControl.EState.MissionSelect, mission)));
                            });
                        }
                    }
                    else
                    {
                        State = EState.Complete;
                        SetActive(false);
                    }
                    break;
                }
                
                case EType.Vehicle:
                {
                    var payload = mission.template.GetDefaultPayload(agency, mission.marsReadiness ?? agency.marsReadinessCurrent);
                    if (payload != null)
                    {
                        // The suggestion list is filtered down to parts the agency has not yet
                        // researched. For example, if three parts are suggested and two are
                        // already researched, only one remains and the entry stays visible.
                        int suggestedPartCount = mission.template.GetSuggestedPartLimit;
                        var suggestedVehicleParts = client.simulation.GetSuggestedVehicleParts(agency, mission.template, payload, false, true, suggestedPartCount).Where(x => !(client.simulation.HasAgencyResearchedPart(agency, x))).ToList();
                        
                        if (suggestedVehicleParts.Count > 0)
                        {
                            // Looks up the agency's own copy of the mission by guid, which is the
                            // one whose completion counts.
                            var missionInPlay = agency.missions.Find(x => x.guid == mission.guid); // Included in this check as the mission controller may be showing a mission execution from read-only memory (i.e. PlannedMissions -> Selected -> With some parts missing -> Start launch).
                            if (missionInPlay != null && missionInPlay.IsComplete)
                            {
                                // For a completed mission the entry is hidden outright. The break
                                // leaves the switch, so the Complete fallback at the end of this
                                // case is skipped.
                                State = EState.Hidden;
                                SetActive(false);
                                break;
                            }

                            TechNodeData techNodeData;
                            foreach (VehiclePart suggestedPart in suggestedVehicleParts)
                            {
                                // With a non-empty list the first pass always moves Locked to
                                // Active, so this entry is never Locked while parts remain.
                                if (State == EState.Locked)
                                {
                                    State = EState.Active;
                                }

                                if (client.simulation.HasAgencyCompletedResearch(agency, suggestedPart.id) && State == EState.Active)
                                {
                                    State = EState.Complete;
                                    SetActive(false);
                                    // This break only leaves the loop, so the icon, text and
                                    // listener below are still set up. When the state is Complete
                                    // the button is made non-interactable.
                                    break;
                                }
                            }

                            // The icon comes from the first remaining part, while the text is one
                            // generic label for all of the vehicle parts.
                            techNodeData = client.simulation.GetNodeFromResearch(suggestedVehicleParts[0].id, false);
                            activeResearchIcon.gameObject.SetActive(CheckAnySuggestedPartIsResearching(suggestedVehicleParts) && State == EState.Active);
                            SetIcon(techNodeData);
                            mainText.text = ScriptableObjectSingleton<Localisation>.instance.Localise("MissionControl_ResearchRequirements_MissionVehicleParts");
                            button.interactable = State != EState.Complete;
                            button.onClick.RemoveAllListeners();
                            button.onClick.AddListener(() =>
                            {
                                // Vehicle research is opened with the mission itself rather than
                                // one node, so the research view receives the whole mission.
                                astroController.clientViewer.EnterResearchContext(TechTree.Type.Vehicles, mission, onBack ?? (() => MissionControl.Open(MissionControl.EState.MissionSelect, mission)));
                            });
                            break;
                        }
                    }
                
                    // Reached when there is no payload or every suggested part is already
                    // researched.
                    State = EState.Complete;
                    SetActive(false);
                    break;
                }
            }
            
            // Hidden and Complete show neither indicator.
            lockedIcon.gameObject.SetActive(State == EState.Locked);
            glyphIcon.gameObject.SetActive(State == EState.Active);
        }

        /// <summary>
        /// Returns true on the first part whose node is the agency's active research node. Parts
        /// with no node are skipped, and an empty list gives false.
        /// </summary>
        private bool CheckAnySuggestedPartIsResearching(List<VehiclePart> suggestedParts)
        {
            foreach (var part in suggestedParts)
            {
                TechNodeData techNodeData = client.simulation.GetNodeFromResearch(part.id, false);
                if (techNodeData != null)
                {
                    if (agency.ActiveResearchNode == techNodeData)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        private void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
            // The header is optional and is shown or hidden together with the button when it is
            // assigned.
            if (headerText)
            {
                headerText.gameObject.SetActive(isActive);
            }
        }
    }
}
