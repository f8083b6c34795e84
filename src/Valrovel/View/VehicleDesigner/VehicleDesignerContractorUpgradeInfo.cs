/*
 * Fills the designer's detail panel for one contractor or vehicle upgrade: name, description,
 * icon, an optional flag for another agency, and a list of stat rows. Each Refresh re-reads the
 * designer state from the screen, calls SetDirty on the row pool, takes a row through GetGeneric
 * for each stat, and then calls Clean. The select button raises OnPartConfirmed, and Enable and
 * Disable fade the main canvas group with DOTween. Initialise must run before any Refresh, because
 * it creates the pool and wires the button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View.VehicleDesigner
{
    public class VehicleDesignerContractorUpgradeInfo : MonoBehaviour, IVehicleDesignerElement
    {
        /// <summary>
        /// Localisation keys shown when the slot is empty (null or the "None" id).
        /// </summary>
        private const string NoPart = "Vehicle_Screen_No_Part";

        private const string NoPartDesc = "Vehicle_Screen_No_Part_Desc";

        [Header("Text & icon")]
        [SerializeField]
        private TextSetter partName;

        [SerializeField]
        private TextSetter partDesc;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Image otherAgencyFlag;

        [Header("Stats")]
        [SerializeField]
        private PartInfoGenericItem genericStat;

        [SerializeField]
        private RectTransform statsParent;

        [SerializeField]
        private TextSetter upgradeEffect;

        [Header("Interaction")]
        [SerializeField]
        private Image descriptionBackground;

        [SerializeField]
        private Button selectButton;

        [SerializeField]
        private AutoLocalise selectButtonText;

        [Header("Tooltip Data - Upgrades")]
        [SerializeField]
        private TutorialTooltipData upgradePointTooltipData;

        [SerializeField]
        private TutorialTooltipData upgradeCostTooltipData;

        [Header("Tooltip Data- Contractor Events")]

        [SerializeField]
        private TutorialTooltipData launchReliabilityTooltipData;

        [SerializeField]
        private TutorialTooltipData costTooltipData;

        [SerializeField]
        private TutorialTooltipData buildTimeTooltipData;

        [SerializeField]
        private TutorialTooltipData scienceTooltipData;

        [SerializeField]
        private TutorialTooltipData supportTooltipData;

        [SerializeField]
        private TutorialTooltipData payloadReliabilityTooltipData;

        [Header("Colours")]
        [SerializeField]
        private Color colorA;

        [SerializeField]
        private Color colorB;

        [SerializeField]
        private Color positiveColor;

        [SerializeField]
        private Color negativeColor;

        [Header("Animation")]
        [SerializeField]
        private float tweenTime = 0.25f;

        [SerializeField]
        private Ease tweenEase = Ease.InOutQuad;

        [Header("Canvas Groups")]
        [SerializeField]
        private CanvasGroup mainCanvasGroup;

        public delegate void PartConfirmed();

        /// <summary>
        /// Starts with an empty handler, so ConfirmPart can raise the event when nothing has
        /// subscribed.
        /// </summary>
        public event PartConfirmed OnPartConfirmed = delegate
        {
        };

        /// <summary>
        /// Built in Initialise from the genericStat template, with rows parented under statsParent.
        /// </summary>
        private ReusableSimplePooler<PartInfoGenericItem> itemPooler;

        /// <summary>
        /// Replaced from screen.DesignerState at the start of each Refresh; SetIcon and SetPartText
        /// read its agency, so they must run after it is assigned.
        /// </summary>
        private VehicleDesignerState state;

        private VehicleDesignerScreen screen;

        public void Initialise(VehicleDesignerScreen screen)
        {
            this.screen = screen;
            itemPooler = new ReusableSimplePooler<PartInfoGenericItem>(genericStat, statsParent);
            selectButton.onClick.AddListener(ConfirmPart);
        }

        public void Enable(VehicleDesignerState state)
        {
            this.state = state;
            EnableCanvasGroup(mainCanvasGroup);
        }

        public void Disable()
        {
            DisableCanvasGroup(mainCanvasGroup);
        }

        /// <summary>
        /// True only while the button is active, enabled and interactable.
        /// </summary>
        public bool CanSelect() => selectButton.isActiveAndEnabled && selectButton.interactable;

        public void Select()
        {
            screen.InvokeIfEnabled(selectButton);
        }

        /// <summary>
        /// Reads contractor.agency and contractor.effects directly, so a contractor must be passed
        /// in; one stat row is added per effect, in list order.
        /// </summary>
        public void Refresh(Data.Contractor contractor)
        {
            state = screen.DesignerState;
            selectButtonText.tag = "Contractor_Select_Contractor";
            SetPartText(contractor);
            SetIcon(ViewData.GetContractorSprite(contractor), contractor.agency, Simulation.HasSovietUnionFallen());
            // Contractors are always selectable here, unlike upgrades, whose button depends on
            // cost and crew.
            selectButton.interactable = true;
            itemPooler.SetDirty();
            // The upgrade effect line belongs only to upgrades, so it is hidden for contractors.
            upgradeEffect.transform.parent.gameObject.SetActive(false);
            foreach (Data.Contractor.Effect effect in contractor.effects)
            {
                // The row label key is built from the effect type name, e.g.
                // Effect_Contractor_Cost.
                string effectAlkey = $"Effect_Contractor_{effect.effectType}";
                GetGeneric(effectAlkey, GetContractorEffectString(effect), 16, GetContractorEffectIcon(effect), GetContractorEffectTooltip(effect));
            }
            itemPooler.Clean();
        }

        /// <summary>
        /// Each case asks the state for the same figure twice: with the flag false for the text
        /// before the arrow, and true for the coloured text after it. Effect types not listed leave
        /// both texts empty.
        /// </summary>
        private string GetContractorEffectString(Data.Contractor.Effect effect)
        {
            float effectValue = state.GetContractorEffectValue(effect);

            // The sign comes from the value and the magnitude is printed with Mathf.Abs; an effect
            // value of -0.1 gives "(-10%)", because the 0% format multiplies by 100.
            string sign = (effectValue >= 0f) ? "+" : "-";

            string originalValueText = string.Empty;
            string actualValueText = string.Empty;
            // The colour follows IsEffectNegative, not the sign of the value, so the two can
            // differ.
            string effectColorString = ColorUtility.ToHtmlStringRGB(effect.IsEffectNegative() ? negativeColor : positiveColor);

            switch (effect.effectType)
            {
                case Data.Contractor.EffectType.Cost:
                    // The earlier figure is printed as a plain number with a K suffix, while the
                    // later one goes through FormatCost; the null coalescing keeps the text
                    // non-null.
                    originalValueText = $"{state.GetVehicleCost(out _, false):N0}K";
                    actualValueText = Data.instance.FormatCost(state.GetVehicleCost(out _, true), false, true) ?? "";
                    break;

                case Data.Contractor.EffectType.LaunchRating:
                    originalValueText = $"{state.GetLaunchReliability(true, false):0%}";
                    actualValueText = $"{state.GetLaunchReliability(true, true):0%}";
                    break;

                case Data.Contractor.EffectType.BuildTime:
                    originalValueText = Data.instance.FormatTurnDuration(state.GetVehicleBuildOrRefitTime(out _, false), false);
                    actualValueText = Data.instance.FormatTurnDuration(state.GetVehicleBuildOrRefitTime(out _, true), false);
                    break;

                case Data.Contractor.EffectType.Science:
                    originalValueText = state.GetMissionTotalScienceReward(false).ToString("N0");
                    actualValueText = state.GetMissionTotalScienceReward(true).ToString("N0");
                    break;

                case Data.Contractor.EffectType.Support:
                    originalValueText = state.GetMissionTotalSupportReward(false).ToString("N0");
                    actualValueText = state.GetMissionTotalSupportReward(true).ToString("N0");
                    break;

                case Data.Contractor.EffectType.PayloadReliability:
                    originalValueText = $"{state.GetPayloadReliability(true, false):0%}";
                    actualValueText = $"{state.GetPayloadReliability(true, true):0%}";
                    break;
            }

            // Rich text puts an arrow sprite between the two values, and the colour tag covers the
            // new value and the percentage change.
            return $"{originalValueText}    <sprite name=ArrowRight>    <color=#{effectColorString}>{actualValueText}      ({sign}{Mathf.Abs(effectValue):0%})</color>";
        }

        /// <summary>
        /// Returns null for effect types not listed; GetGeneric accepts a null icon.
        /// </summary>
        private Sprite GetContractorEffectIcon(Data.Contractor.Effect effect)
        {
            Sprite contractorEffectIcon = null;
            switch (effect.effectType)
            {
                case Data.Contractor.EffectType.Cost:
                    contractorEffectIcon = ViewData.FundsIconSmall;
                    break;

                case Data.Contractor.EffectType.LaunchRating:
                    contractorEffectIcon = ViewData.LaunchReliabilityIcon;
                    break;

                case Data.Contractor.EffectType.BuildTime:
                    contractorEffectIcon = ViewData.TurnIcon;
                    break;

                case Data.Contractor.EffectType.Science:
                    contractorEffectIcon = ViewData.ScienceIcon;
                    break;

                case Data.Contractor.EffectType.Support:
                    contractorEffectIcon = ViewData.SupportIcon;
                    break;

                case Data.Contractor.EffectType.PayloadReliability:
                    contractorEffectIcon = ViewData.PayloadReliabilityIcon;
                    break;
            }
            return contractorEffectIcon;
        }

        /// <summary>
        /// Returns null for effect types not listed, which GetGeneric accepts as no tooltip.
        /// </summary>
        private TutorialTooltipData GetContractorEffectTooltip(Data.Contractor.Effect effect)
        {
            TutorialTooltipData effectTooltip = null;
            switch (effect.effectType)
            {
                case Data.Contractor.EffectType.Cost:
                    effectTooltip = costTooltipData;
                    break;

                case Data.Contractor.EffectType.LaunchRating:
                    effectTooltip = launchReliabilityTooltipData;
                    break;

                case Data.Contractor.EffectType.BuildTime:
                    effectTooltip = buildTimeTooltipData;
                    break;

                case Data.Contractor.EffectType.Science:
                    effectTooltip = scienceTooltipData;
                    break;

                case Data.Contractor.EffectType.Support:
                    effectTooltip = supportTooltipData;
                    break;
                case Data.Contractor.EffectType.PayloadReliability:
                    effectTooltip = payloadReliabilityTooltipData;
                    break;
            }
            return effectTooltip;
        }

        /// <summary>
        /// A null upgrade means no upgrade: no stat rows are added, the effect line is hidden and
        /// the button stays selectable.
        /// </summary>
        public void Refresh(Data.VehicleUpgrade upgrade)
        {
            state = screen.DesignerState;
            selectButtonText.tag = "Vehicle_Designer_Select_Upgrade";
            SetPartText(upgrade);
            SetIcon(ViewData.GetVehicleUpgradeSprite(upgrade));
            itemPooler.SetDirty();
            if (upgrade != null)
            {
                // Example: a cost of 3 against 2 points fails canAfford, which disables the button
                // and picks the error text key.
                int costPts = state.GetVehicleUpgradePointsCost(upgrade);
                int totalPts = state.GetVehicleUpgradePoints();
                bool canAfford = costPts <= totalPts;
                // True when the mission is not manned but the upgrade affects crew survival at
                // launch or during the mission; such an upgrade cannot be selected even when
                // affordable.
                bool isManningMission = !state.IsManned && (upgrade.effect.type == Data.VehicleUpgrade.Effect.EType.CrewSurviveLaunch || upgrade.effect.type == Data.VehicleUpgrade.Effect.EType.CrewSurviveMission);
                selectButton.interactable = canAfford && !isManningMission;
                string alkey = costPts <= totalPts ? "Vehicle_Designer_UpgradePts" : "Vehicle_Designer_UpgradePts_Error_Simple";
                // Both keys receive the used and total points as placeholder values.
                string pointsString = ScriptableObjectSingleton<Localisation>.instance.Localise(alkey, new Dictionary<string, string>() {
                    { "usedPts", costPts.ToString() },
                    { "totalPts", totalPts.ToString() }
                });
                GetGeneric("Vehicle_Designer_UpgradePoints", pointsString, 16, ViewData.UpgradePointsIcon, upgradePointTooltipData);
                GetGeneric("General_Cost", Data.instance.FormatCostWithoutSprite(state.GetVehicleUpgradeCost()), 16, ViewData.FundsIconSmall, upgradeCostTooltipData);
                // The effect text is wrapped in a named style tag before its line is shown.
                upgradeEffect.text = $"<style=EmphasisBlueprint>{upgrade.EffectLocalised}</style>";
                upgradeEffect.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                upgradeEffect.transform.parent.gameObject.SetActive(false);
                selectButton.interactable = true;
            }
            itemPooler.Clean();
        }

        /// <summary>
        /// The icon's parent is hidden when there is no sprite. The flag shows only for an agency
        /// that is neither None nor the designer state's agency, and only when a sprite exists for
        /// it; the defaults mean upgrades never show a flag.
        /// </summary>
        private void SetIcon(Sprite sprite, Agency.Type otherAgency = Agency.Type.None, bool hasSovietUnionFallen = false)
        {
            icon.sprite = sprite;
            icon.transform.parent.gameObject.SetActive(sprite != null);
            if (otherAgency == Agency.Type.None || otherAgency == state.Agency.type)
            {
                otherAgencyFlag.gameObject.SetActive(false);
            }
            else
            {
                if (ViewData.TryGetAgencyTypeSprite(otherAgency, hasSovietUnionFallen, out Sprite agencyFlagSprite))
                {
                    otherAgencyFlag.sprite = agencyFlagSprite;
                    otherAgencyFlag.gameObject.SetActive(true);
                }
                else
                {
                    otherAgencyFlag.gameObject.SetActive(false);
                }
            }
        }

        private void SetPartText(Data.Contractor contractor)
        {
            if (contractor == null || contractor.id == "None")
            {
                partName.text = ScriptableObjectSingleton<Localisation>.instance.Localise(NoPart);
                partDesc.text = ScriptableObjectSingleton<Localisation>.instance.Localise(NoPartDesc);
            }
            else
            {
                // The name comes from state.GetContractor(), not from the contractor argument.
                partName.text = state.GetContractor().NameLocalised(state.Agency);
                // Holds the localised description text; a diplomacy note is appended when the
                // contractor belongs to another agency.
                string descAlkey = ScriptableObjectSingleton<Localisation>.instance.Localise("Description_" + contractor.id);
                if (contractor.agency != state.Agency.type && contractor.agency != Agency.Type.None)
                {
                    string agencyType = contractor.agency.ToString();
                    // Russia is given as Soviet_Union in the note until HasSovietUnionFallen
                    // returns true; other agencies use their enum name.
                    if (contractor.agency == Agency.Type.Russia && !Simulation.HasSovietUnionFallen())
                    {
                        agencyType = "Soviet_Union";
                    }
                    descAlkey += "<br><br>" + ScriptableObjectSingleton<Localisation>.instance.Localise("Contractor_Available_Due_To_Diplomacy", new Dictionary<string, string>()
                    {
                        { "agency",agencyType }
                    });
                }

                partDesc.text = descAlkey;
            }
        }

        private void SetPartText(Data.VehicleUpgrade upgrade)
        {
            if (upgrade == null || upgrade.id == "None")
            {
                partName.text = ScriptableObjectSingleton<Localisation>.instance.Localise(NoPart);
                partDesc.text = ScriptableObjectSingleton<Localisation>.instance.Localise(NoPartDesc);
            }
            else
            {
                partName.text = upgrade.NameLocalised;
                partDesc.text = upgrade.DescriptionLocalised;
            }
        }

        /// <summary>
        /// A pooled row may keep settings from an earlier use, so its value colour is reset to
        /// white every time.
        /// </summary>
        private PartInfoGenericItem GetGeneric(string alTag, string value, int indent = 16, Sprite icon = null, TutorialTooltipData tooltipData = null)
        {
            PartInfoGenericItem genericItem = itemPooler.Reuse();
            genericItem.Set(alTag, value, indent, icon, tooltipData);
            genericItem.SetValueColor(Color.white);
            return genericItem;
        }

        private void ConfirmPart()
        {
            OnPartConfirmed();
        }

        /// <summary>
        /// Kills any running tween first, so a pending fade-out cannot deactivate the object
        /// afterwards; the fade starts from the current alpha.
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
            // Instant mode skips the tween and deactivates the object at once.
            if (instant)
            {
                cg.alpha = 0f;
                cg.gameObject.SetActive(false);
            }
            else
            {
                // The object is deactivated only when the fade completes, so the fade-out stays
                // visible. A later EnableCanvasGroup kills this tween, so its callback cannot
                // deactivate the object after it has been re-enabled.
                cg.DOKill();
                cg.DOFade(0f, tweenTime).SetEase(tweenEase).onComplete += delegate
                {
                    cg.gameObject.SetActive(false);
                };
            }
        }
    }
}
