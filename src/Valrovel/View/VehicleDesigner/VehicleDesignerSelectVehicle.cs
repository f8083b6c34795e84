/*
 * Drives one panel of the vehicle designer, which switches between a selection view of ways to
 * obtain a vehicle and a design view of the chosen vehicle's stages, upgrade, contractor, name and
 * save/load buttons. Initialise wires every button to the screen once, and Enable later supplies
 * the shared VehicleDesignerState, fills the payload block, refreshes both button sets and jumps
 * instantly to the current Mode. Transition fades the two canvas groups with DOTween, keeps
 * RefreshVehicleDesign subscribed to state.OnVehicleUpdated only while a designer mode is shown,
 * and raises OnTransition. Presses on the option and payload buttons are reported as
 * ButtonInteraction values through OnInteraction.
 */
using Valrovel.Model.ConstructionTraits;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace Valrovel.View.VehicleDesigner
{
    public class VehicleDesignerSelectVehicle : MonoBehaviour, IVehicleDesignerElement
    {
        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Interaction OnInteraction = a => { };
        public delegate void Interaction(ButtonInteraction interaction);
        public event Transitioned OnTransition = a => { };
        public delegate void Transitioned(EMode eMode);
        /// <summary>
        /// Localisation keys. NoPartName is localised directly in the booster branch of
        /// SetPartButtonText but handed to SetText unlocalised in the upper branch.
        /// </summary>
        private const string NoPartName = "Vehicle_Screen_No_Part";
        private const string PartLevel_Button = "Vehicle_Designer_PartLevel_Button";
        private const string UpgradePts_Button = "Vehicle_Designer_UpgradePts";
        private const string UpgradePts_Error = "Vehicle_Designer_UpgradePts_Error_Simple";
        /// <summary>
        /// A part whose id equals this value is shown as having no part, and the same value is
        /// passed to the checklist for the stage warning states.
        /// </summary>
        private const string EmptyId = "None";
        public enum ButtonInteraction { Payload, BuildNew, LoadDesign, BuildSoundingRocket, BuildShuttle, ReuseShuttle }
        public enum EMode { Select, Designer, Designer_Locked }


        /// <summary>
        /// Returns a handler only in Designer mode, and null in Select and Designer_Locked. The
        /// handler asks for confirmation when state.DesignHasChanged and otherwise calls
        /// ExitElement at once, so unsaved edits are never dropped silently.
        /// </summary>
        public System.Action BackOverride
        {
            get
            {
                if (Mode == EMode.Designer)
                {
                    return () =>
                    {
                        if (state.DesignHasChanged)
                        {
                            screen.OpenConfirmationPopup("Vehicle_Select_Confirm_Leave_Design_Title", "Vehicle_Select_Confirm_Leave_Design_Message",
                                "Vehicle_Select_Confirm_Leave_Design_Cancel", "Vehicle_Select_Confirm_Leave_Design_Accept",
                                ExitElement);
                        }
                        else
                        {
                            ExitElement();
                        }
                    };
                }
                return null;
            }
        }
        public EMode Mode { get; private set; }

        [Header("Animation")]
        [SerializeField] private float tweenTime = 0.25f;
        [SerializeField] private Ease tweenEase = Ease.InOutQuad;

        [Header("Payload")]
        [SerializeField] private GameObject payloadObject;
        [SerializeField] private VehicleDesignerButtonCategory payloadButton;
        [SerializeField] private LayoutElement payloadLayoutElement;
        [SerializeField] private ConstructionReportTraitEffect[] constructionReportTraits;
        [SerializeField] private float payloadLayoutDefaultMinHeight;

        [Header("Vehicle Options")]
        [SerializeField] private VehicleDesignerButtonCategory buildNewButton;
        [SerializeField] private VehicleDesignerButtonCategory reuseDesignButton;
        [SerializeField] private VehicleDesignerButtonCategory buildNewSoundingRocketButton;
        [SerializeField] private VehicleDesignerButtonCategory buildNewShuttleButton;
        [SerializeField] private VehicleDesignerButtonCategory reuseShuttleButton;

        [Header("Vehicle Design")]
        [SerializeField] private VehicleDesignerButtonCategory upperStageButton;
        [SerializeField] private VehicleDesignerButtonCategory boosterStageButton;
        [SerializeField] private VehicleDesignerButtonCategory upgradeButton;
        [SerializeField] private VehicleDesignerButtonCategory contractorButton;
        [SerializeField] private VehicleDesignerButtonCategory nameButton;

        [Header("Vehicle Design Buttons")]
        [SerializeField] private GameObject saveLoadButtonParent;
        [SerializeField] private Button clearVehicleButton;
        [SerializeField] private Button loadDesignButton;
        [SerializeField] private Button saveDesignButton;

        [Header("Colours")]
        [SerializeField] private Color firstColor;
        [SerializeField] private Color secondColor;

        [Header("Canvas Groups")]
        [SerializeField] private CanvasGroup mainCanvasGroup;
        [SerializeField] private CanvasGroup newVehicleCanvasGroup;
        [SerializeField] private CanvasGroup vehicleDesignCanvasGroup;

        private VehicleDesignerScreen screen;
        private VehicleDesignerState state;

        private VehicleDesignerButtonBase[] optionButtons;
        private VehicleDesignerButtonCategory[] designButtons;

        /// <summary>
        /// Both branches restore the design held in slot 2 of the state. In a mission-flow edit the
        /// screen opens its edit setup instead, and this panel does not transition back to Select,
        /// so Mode is left unchanged.
        /// </summary>
        private void ExitElement()
        {
            if (screen.MissionFlowEdit)
            {
                screen.OpenEditSetup();
                state.RestoreDesignInSlot(2);
                return;
            }
            Transition(EMode.Select, false);
            state.RestoreDesignInSlot(2);
        }

        /// <summary>
        /// Must run before Enable and before any button can be pressed. The actions read state
        /// lazily, and state is assigned only in Enable. The payload button gets an interaction but
        /// no action. The design buttons get actions but no interaction, so they never reach
        /// InteractionUpdate.
        /// </summary>
        public void Initialise(VehicleDesignerScreen screen)
        {
            this.screen = screen;

            payloadButton.SetInteraction(a => InteractionUpdate(a));

            buildNewButton.SetAction(() => NewDesign());
            buildNewButton.SetInteraction(a => InteractionUpdate(a));

            // The button for reusing a design opens the load/save view in ReuseDesign mode. It is
            // reported to listeners as LoadDesign in InteractionUpdate.
            reuseDesignButton.SetAction(() => screen.OpenLoadSave(VehicleDesignerLoadSave.Mode.ReuseDesign));
            reuseDesignButton.SetInteraction(a => InteractionUpdate(a));

            buildNewSoundingRocketButton.SetAction(() => UseSoundingRocket());
            buildNewSoundingRocketButton.SetInteraction(a => InteractionUpdate(a));

            buildNewShuttleButton.SetAction(() => UseShuttle());
            buildNewShuttleButton.SetInteraction(a => InteractionUpdate(a));

            reuseShuttleButton.SetAction(() => screen.OpenLoadSave(VehicleDesignerLoadSave.Mode.ReuseShuttle));
            reuseShuttleButton.SetInteraction(a => InteractionUpdate(a));

            upperStageButton.SetAction(() => screen.OpenVehiclePartList(VehicleDesignerPartList.ListMode.Upper));
            boosterStageButton.SetAction(() => screen.OpenVehiclePartList(VehicleDesignerPartList.ListMode.Booster));
            upgradeButton.SetAction(() => screen.OpenContractorUpgradeList(VehicleDesignerContractorUpgradeList.ListMode.Upgrades));
            contractorButton.SetAction(() => screen.OpenContractorUpgradeList(VehicleDesignerContractorUpgradeList.ListMode.Contractors));
            nameButton.SetAction(screen.OpenRenamePopup);

            loadDesignButton.onClick.AddListener(() => screen.OpenLoadSave(VehicleDesignerLoadSave.Mode.LoadDesign));
            saveDesignButton.onClick.AddListener(() => screen.OpenLoadSave(VehicleDesignerLoadSave.Mode.SaveDesign));
            // Clearing is ignored when the temporary vehicle is already empty. Otherwise
            // ResetDesign runs only after the player accepts the confirmation popup.
            clearVehicleButton.onClick.AddListener(() =>
            {
                if (state.IsTempVehicleEmpty == false)
                {
                    screen.OpenConfirmationPopup("Vehicle_Designer_ClearVehicle", "Vehicle_Designer_ClearVehicle_Message",
                                                 "Vehicle_Designer_ClearVehicle_Cancel", "Vehicle_Designer_ClearVehicle_Confirm",
                                                 ResetDesign);
                }
            });

            // The order of this array decides which option is reported first in
            // RefreshVehicleOptions and which one gets the First background.
            optionButtons = new VehicleDesignerButtonBase[] { buildNewButton, reuseDesignButton, buildNewSoundingRocketButton, buildNewShuttleButton, reuseShuttleButton };

            // The order of this array sets the top-to-bottom background pattern of the design view
            // in SetButtonBackgrounds.
            designButtons = new VehicleDesignerButtonCategory[] { upperStageButton, boosterStageButton, upgradeButton, contractorButton, nameButton };
        }

        /// <summary>
        /// Matches the button by reference against each known field and raises the corresponding
        /// ButtonInteraction. A button that matches none of them raises nothing.
        /// </summary>
        private void InteractionUpdate(VehicleDesignerButtonBase button)
        {
            if (button == payloadButton)
            {
                OnInteraction(ButtonInteraction.Payload);
                return;
            }

            if (button == buildNewButton)
            {
                OnInteraction(ButtonInteraction.BuildNew);
                return;
            }

            if (button == reuseDesignButton)
            {
                OnInteraction(ButtonInteraction.LoadDesign);
                return;
            }

            if (button == buildNewSoundingRocketButton)
            {
                OnInteraction(ButtonInteraction.BuildSoundingRocket);
                return;
            }

            if (button == buildNewShuttleButton)
            {
                OnInteraction(ButtonInteraction.BuildShuttle);
                return;
            }

            if (button == reuseShuttleButton)
            {
                OnInteraction(ButtonInteraction.ReuseShuttle);
                return;
            }
        }

        /// <summary>
        /// Only stores the mode. The canvas groups are not touched until Enable calls
        /// Transition(Mode, true), so call this before Enable for it to take effect.
        /// </summary>
        public void SetMode(EMode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// The state is stored first because every refresh below reads it. RefreshVehicleDesign
        /// dereferences state.TempVehicle, so it must not be null here.
        /// </summary>
        public void Enable(VehicleDesignerState state)
        {
            this.state = state;

            // The height is reset before SetPayloadInfo because that method adds 88 per shown
            // trait. Without the reset, the height would grow on every Enable.
            payloadLayoutElement.minHeight = payloadLayoutDefaultMinHeight;

            SetPayloadInfo();

            RefreshVehicleOptions();
            RefreshVehicleDesign(state.TempVehicle);

            // An instant transition, so the panel opens in its stored Mode without a fade.
            Transition(Mode, true);

            EnableCanvasGroup(mainCanvasGroup);
        }
        /// <summary>
        /// Resets the payload height to match Enable and hides the whole panel with a fade.
        /// </summary>
        public void Disable()
        {
            payloadLayoutElement.minHeight = payloadLayoutDefaultMinHeight;

            DisableCanvasGroup(mainCanvasGroup);
        }

        /// <summary>
        /// With no payload the whole block is hidden. Otherwise every trait row is hidden first,
        /// and up to two effects are shown. For example, three effects show two rows, with
        /// minHeight at default + 176. This needs at least two entries in constructionReportTraits
        /// whenever two or more effects exist.
        /// </summary>
        private void SetPayloadInfo()
        {
            if (state.Payload == null)
            {
                payloadObject.SetActive(false);
            }
            else
            {
                for (int j = 0; j < constructionReportTraits.Length; j++)
                {
                    constructionReportTraits[j].gameObject.SetActive(false);
                }

                if (state.Payload.ConstructionTrait != null)
                {
                    List<ConstructionTraitEffect> list = state.Payload.ConstructionTrait.Effects.ToList();
                    if (list.Count > 0)
                    {
                        payloadLayoutElement.minHeight += 88f;
                        constructionReportTraits[0].gameObject.SetActive(true);
                        constructionReportTraits[0].Refresh(state.Payload.ConstructionTrait, list[0], "");
                        if (list.Count > 1)
                        {
                            payloadLayoutElement.minHeight += 88f;
                            constructionReportTraits[1].gameObject.SetActive(true);
                            constructionReportTraits[1].Refresh(state.Payload.ConstructionTrait, list[1], "");
                        }
                    }
                }

                // The payload button is always locked, so the payload can be shown but not changed
                // here.
                payloadButton.SetText(state.Mission.PayloadLocalisationNameTag(), state.Payload.SelectedVaration.LocalisationTag());
                payloadButton.SetLocked(true);
                payloadObject.SetActive(true);
            }
        }

        /// <summary>
        /// A sounding-rocket mission shows only the sounding-rocket button. Otherwise, Build New is
        /// shown, reuse is shown when designs exist, and both shuttle buttons are shown when
        /// shuttles are unlocked and the mission is manned.
        /// </summary>
        private void RefreshVehicleOptions()
        {
            // Vehicle
            buildNewButton.gameObject.SetActive(!state.IsSoundingRocket);

            if (!state.IsSoundingRocket && state.HasDesigns)
            {
                reuseDesignButton.gameObject.SetActive(true);
            }
            else
            {
                reuseDesignButton.gameObject.SetActive(false);
            }

            // Sounding Rocket
            buildNewSoundingRocketButton.gameObject.SetActive(state.IsSoundingRocket);

            // Shuttles
            buildNewShuttleButton.gameObject.SetActive((!state.IsSoundingRocket && state.UnlockedShuttles && state.IsManned));

            if (!state.IsSoundingRocket && state.UnlockedShuttles && state.IsManned)
            {
                int shuttleCount = state.AvailableShuttles;
                // Passes the available shuttle count as a name/value pair. The button stays
                // visible but locked when the count is 0.
                reuseShuttleButton.SetVariables(new object[]
                {
                    "count", shuttleCount
                });
                reuseShuttleButton.SetLocked(shuttleCount == 0);
                reuseShuttleButton.gameObject.SetActive(true);
            }
            else
            {
                reuseShuttleButton.gameObject.SetActive(false);
            }

            // Reports the first visible option button through OnInteraction on each refresh, so
            // listeners receive one event for it. The order follows optionButtons.
            foreach (VehicleDesignerButtonBase button in optionButtons)
            {
                if (button.gameObject.activeSelf)
                {
                    InteractionUpdate(button);
                    break;
                }
            }

            // Run after all visibility changes, because only active buttons take part in the
            // background pattern.
            SetButtonBackgrounds(optionButtons);
        }

        /// <summary>
        /// Called by Enable, by each option action, and as the state.OnVehicleUpdated handler while
        /// a designer mode is shown. Template vehicles lock both stage buttons, and Designer_Locked
        /// locks every design button.
        /// </summary>
        private void RefreshVehicleDesign(Vehicle vehicle)
        {
            bool isTemplateVehicle = vehicle.isTemplate;
            VehicleDesignerChecklist checklist = state.GetChecklist();

            SetPartButtonText(upperStageButton, vehicle, false);
            upperStageButton.SetLocked(isTemplateVehicle || Mode == EMode.Designer_Locked);
            upperStageButton.SetValidState(checklist.GetUpperWarningState(EmptyId));

            SetPartButtonText(boosterStageButton, vehicle, true);
            boosterStageButton.SetLocked(isTemplateVehicle || Mode == EMode.Designer_Locked);
            boosterStageButton.SetValidState(checklist.GetBoosterWarningState(EmptyId));

            SetUpgradeButtonText(upgradeButton, vehicle.vehicleUpgrade);
            // The upgrade button is visible only when upgrades are unlocked and the mission is not
            // a sounding rocket. Its text is still set first either way.
            upgradeButton.gameObject.SetActive((state.UnlockedUpgrades && !state.IsSoundingRocket));
            upgradeButton.SetValidState(checklist.GetUpgradeWarningState());
            upgradeButton.SetLocked(Mode == EMode.Designer_Locked);

            // The contractor button is shown under the same conditions as the upgrade button. The
            // contractor, agency, payload and vehicle are copied onto it, and in Designer_Locked
            // the locked flag is passed to the checklist's warning check.
            if (state.UnlockedContractors && !state.IsSoundingRocket)
            {
                Data.Contractor contractor = state.GetContractor();
                contractorButton.SetTextDirect(contractor.NameLocalised(state.Agency), null);
                contractorButton.SetLocked(Mode == EMode.Designer_Locked);
                contractorButton.SetValidState(checklist.GetContractorWarningState(Mode == EMode.Designer_Locked));
                contractorButton.gameObject.SetActive(true);
                contractorButton.agency = state.Agency;
                contractorButton.contractor = contractor;
                contractorButton.payload = state.Payload;
                contractorButton.vehicle = vehicle;
            }
            else
            {
                contractorButton.gameObject.SetActive(false);
            }

            nameButton.SetTextDirect(vehicle.Name, null);
            nameButton.SetLocked(Mode == EMode.Designer_Locked);

            if (Mode == EMode.Designer_Locked)
            {
                EnableSaveLoadButtons(false);
            }
            else
            {
                // Outside Designer_Locked, each save/load button is enabled on its own condition.
                // Saving also needs both booster and upper set, and this reads state.TempVehicle
                // rather than the vehicle parameter.
                clearVehicleButton.interactable = !isTemplateVehicle;
                loadDesignButton.interactable = (!isTemplateVehicle && state.HasDesigns);
                saveDesignButton.interactable = (!isTemplateVehicle && state.TempVehicle.booster != null && state.TempVehicle.upper != null);
                // The row holding the three buttons is shown when at least one of them is usable.
                // If all three are disabled, the row is hidden.
                EnableSaveLoadButtons(
                    clearVehicleButton.interactable ||
                    loadDesignButton.interactable ||
                    saveDesignButton.interactable);
            }

            // Backgrounds are recomputed here because the upgrade and contractor buttons may have
            // just changed visibility.
            VehicleDesignerButtonBase[] buttons = designButtons;
            SetButtonBackgrounds(buttons);
        }

        /// <summary>
        /// Returns early only when the button argument is null; the text itself is written to the
        /// upgradeButton field. With no upgrade, used points show as 0. Otherwise, with used 5 and
        /// total 4, the error key is chosen, and with used 4 and total 4 the normal key is kept.
        /// </summary>
        private void SetUpgradeButtonText(VehicleDesignerButtonCategory button, Data.VehicleUpgrade upgrade)
        {
            if (button == null)
            {
                return;
            }

            if (upgrade == null)
            {
                int pointsTotal = state.GetVehicleUpgradePoints();
                upgradeButton.SetTextDirect(Data.VehicleUpgrade.EmptyName, ScriptableObjectSingleton<Localisation>.instance.Localise(UpgradePts_Button, new Dictionary<string, string> { { "usedPts", 0.ToString() }, { "totalPts", pointsTotal.ToString() } }));
            }
            else
            {
                int pointsUsed = state.GetVehicleUpgradePointsCost();
                int pointsTotal = state.GetVehicleUpgradePoints();

                string key = pointsUsed <= pointsTotal ? UpgradePts_Button : UpgradePts_Error;
                upgradeButton.SetTextDirect(upgrade.NameLocalised, ScriptableObjectSingleton<Localisation>.instance.Localise(key, new Dictionary<string, string> { { "usedPts", pointsUsed.ToString() }, { "totalPts", pointsTotal.ToString() } }));
            }
        }

        /// <summary>
        /// Does nothing when either argument is null. Each branch shows the localised "Name_" +
        /// part id, with the part level as the sub-text.
        /// </summary>
        private void SetPartButtonText(VehicleDesignerButtonCategory button, Vehicle vehicle, bool isBooster)
        {
            if (button == null || vehicle == null)
            {
                return;
            }

            if (isBooster)
            {
                Data.VehiclePart part = vehicle.booster;
                if (part == null || part.id == EmptyId)
                {
                    button.SetTextDirect(ScriptableObjectSingleton<Localisation>.instance.Localise(NoPartName), null);
                    return;
                }

                string name = ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + part.id);
                string subName = ScriptableObjectSingleton<Localisation>.instance.Localise(PartLevel_Button, new Dictionary<string, string> { { "level", state.GetPartLevel(part).ToString() } });

                // A supplementary part is appended only when one exists and its count is positive,
                // giving text such as "booster name + supplementary name".
                if (vehicle.supplementary != null && vehicle.supplementaryCount > 0)
                {
                    name = name + " + " + ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + vehicle.supplementary.id);
                }

                button.SetTextDirect(name, subName);
            }
            else
            {
                // On a template vehicle, the upper-stage button displays the booster part instead
                // of the upper part.
                Data.VehiclePart part = (vehicle.isTemplate ? vehicle.booster : vehicle.upper);
                if (part == null || part.id == EmptyId)
                {
                    button.SetText(NoPartName, null);
                    return;
                }

                string name = ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + part.id);
                string subName = ScriptableObjectSingleton<Localisation>.instance.Localise(PartLevel_Button, new Dictionary<string, string> { { "level", state.GetPartLevel(part).ToString() } });

                button.SetTextDirect(name, subName);
            }
        }

        /// <summary>
        /// Counts only active buttons. The first gets First, the rest get Middle, and colours
        /// alternate from firstColor. Afterwards the last active button is overwritten with Single
        /// when it was the only one, or Last otherwise. Example: A, hidden B, C and D give A
        /// First/first colour, C Middle/second colour, and D Last/first colour. With no active
        /// buttons, nothing is changed.
        /// </summary>
        private void SetButtonBackgrounds(VehicleDesignerButtonBase[] buttons)
        {
            VehicleDesignerButtonBase lastActive = null;
            int index = 0;
            for (int i = 0, count = buttons.Length; i < count; i++)
            {
                VehicleDesignerButtonBase button = buttons[i];
                if (button.gameObject.activeSelf)
                {
                    button.SetBackgroundSprites(index == 0 ? VehicleDesignerButtonBase.ButtonPosition.First : VehicleDesignerButtonBase.ButtonPosition.Middle);
                    button.SetBackgroundColor(index % 2 == 0 ? firstColor : secondColor);
                    index++;
                    lastActive = button;
                }
            }

            if (lastActive != null)
            {
                lastActive.SetBackgroundSprites(index == 1 ? VehicleDesignerButtonBase.ButtonPosition.Single : VehicleDesignerButtonBase.ButtonPosition.Last);
            }
        }

        /// <summary>
        /// The state creates the design before the refresh, so the view shows the new TempVehicle.
        /// Transition then subscribes to later vehicle updates.
        /// </summary>
        private void NewDesign()
        {
            state.NewDesign();

            RefreshVehicleDesign(state.TempVehicle);
            Transition(EMode.Designer);
        }

        /// <summary>
        /// Only changes the state. The view itself is not refreshed from here.
        /// </summary>
        private void ResetDesign()
        {
            state.ResetDesign();
        }

        private void UseSoundingRocket()
        {
            state.UseSoundingRocket();

            RefreshVehicleDesign(state.TempVehicle);
            Transition(EMode.Designer);
        }

        /// <summary>
        /// Unlike the other options, a shuttle is confirmed in the state immediately after it is
        /// chosen, before the design view opens.
        /// </summary>
        private void UseShuttle()
        {
            state.UseShuttle();
            state.ConfirmVehicle();

            RefreshVehicleDesign(state.TempVehicle);
            Transition(EMode.Designer);
        }

        /// <summary>
        /// The handler is always unsubscribed first, so at most one subscription exists however
        /// often Transition runs. It is added back only for the two designer modes. Mode is set
        /// before OnTransition fires, so listeners see the new value.
        /// </summary>
        private void Transition(EMode mode, bool instant = false)
        {
            state.OnVehicleUpdated -= RefreshVehicleDesign;
            switch (mode)
            {
                case EMode.Select:
                    DisableCanvasGroup(vehicleDesignCanvasGroup, instant);
                    EnableCanvasGroup(newVehicleCanvasGroup, instant);
                    // Entering Select also hides the save/load row, which RefreshVehicleDesign may
                    // have shown.
                    EnableSaveLoadButtons(false);
                    break;

                case EMode.Designer:
                case EMode.Designer_Locked:
                    DisableCanvasGroup(newVehicleCanvasGroup, instant);
                    EnableCanvasGroup(vehicleDesignCanvasGroup, instant);
                    state.OnVehicleUpdated += RefreshVehicleDesign;
                    break;
            }

            Mode = mode;
            OnTransition(mode);
        }

        /// <summary>
        /// Killing the tween first stops a pending fade-out, whose completion would otherwise
        /// deactivate the object just shown. A non-instant enable fades from the current alpha, so
        /// a half-faded group continues smoothly.
        /// </summary>
        private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            cg.DOKill();
            if (instant)
            {
                cg.alpha = 1f;
                cg.gameObject.SetActive(true);
            }
            else
            {
                cg.gameObject.SetActive(true);
                cg.DOFade(1f, tweenTime).SetEase(tweenEase);
            }
        }

        private void DisableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            // Stops any running fade-in, so it cannot keep raising alpha while this fade-out runs.
            cg.DOKill();
            if (instant)
            {
                cg.alpha = 0f;
                cg.gameObject.SetActive(false);
            }
            else
            {
                // The object is deactivated only after the fade completes, so it stays visible
                // while fading out. Enabling the same group again before then kills this tween,
                // so its completion does not switch the object off.
                cg.DOFade(0f, tweenTime).SetEase(tweenEase).onComplete += () => cg.gameObject.SetActive(false);
            }
        }

        private void EnableSaveLoadButtons(bool enable)
        {
            saveLoadButtonParent.SetActive(enable);
        }
    }
}
