/*
 * Drives the vehicle designer's part information panel: it shows the chosen part's name, level and
 * description, and builds a striped list of stat rows from pooled items, with an extra
 * supplementary section for boosters. Initialise creates the pools and hooks the buttons, so it
 * must run before anything else. Refresh is the main entry point. It resets the text, collapses
 * the panel, marks the pools dirty, fills `active` with rows, sets the warning tooltip, cleans the
 * pools and then stripes the rows. Expanding the panel or choosing a supplementary repeats the
 * SetDirty, SetPartText, SetPartStats, Clean sequence but keeps the pooled supplementary item
 * alive.
 */
using UnityEngine;
using DG.Tweening;
using Valrovel.View.VehicleDesigner.Tooltips;
using Valrovel.Tutorial.Tooltips;
using UnityEngine.UI;
using System.Collections.Generic;
using VehiclePart = Valrovel.Data.VehiclePart;

namespace Valrovel.View.VehicleDesigner
{
    /// <summary>
    /// Serves as the designer's part panel and exposes the current designer state and part through
    /// its two explicit IDataBinding implementations.
    /// </summary>
    public class VehicleDesignerPartInfo : MonoBehaviour, IVehicleDesignerElement, IDataBinding<VehicleDesignerState>, IDataBinding<VehiclePart>
    {
        [Header("Animation")]
        [SerializeField] float tweenTime = 0.25f;
        [SerializeField] Ease tweenEase = Ease.InOutQuad;
        [SerializeField] float expandTime = 0.25f;
        [SerializeField] Ease expandEase = Ease.InOutQuad;

        [Header("Text")]
        [SerializeField] AutoLocalise partName = null;
        [SerializeField] GameObject levelObject = null;
        [SerializeField] AutoLocalise partLevel = null;
        [SerializeField] AutoLocalise partDesc = null;
        [SerializeField] TextSetter suppName = null;
        [SerializeField] AutoLocalise suppDesc = null;
        [Header("Stats")]
        [SerializeField] PartInfoGenericItem genericStat = null;
        [SerializeField] PartInfoSupplementaryItem supplementaryStat = null;
        [SerializeField] PartInfoReliabilityItem reliabilityStat = null;
        [SerializeField] RectTransform statsParent = null;
        [SerializeField] VehicleDesignerTooltip tooltip = null;
        [Header("Interaction")]
        [SerializeField] Image descriptionBackground = null;
        [SerializeField] Button selectButton = null;
        [SerializeField] AutoLocalise selectButtonText = null;
        [SerializeField] Button lessInfoButton = null;
        [Header("Colours")]
        [SerializeField] Color colorA = default;
        [SerializeField] Color colorB = default;
        [SerializeField] Color warningColor = default;
        [Header("Canvas Groups")]
        [SerializeField] CanvasGroup mainCanvasGroup = null;
        [SerializeField] RectTransform statsRect = null;
        [Header("Tooltip Contexts")]
        [SerializeField] TutorialTooltipData weightTooltipData = null;
        [SerializeField] TutorialTooltipData upperCapTooltipData = null;
        [SerializeField] TutorialTooltipData upperDestTooltipData = null;
        [SerializeField] TutorialTooltipData launchReliabilityTooltipData = null;
        [SerializeField] TutorialTooltipData partCostTooltipData = null;
        [SerializeField] TutorialTooltipData partBuildTimeTooltipData = null;
        [SerializeField] TutorialTooltipData liftCapTooltipData = null;
        [SerializeField] TutorialTooltipData upgradePointTooltipData = null;
        [SerializeField] TutorialTooltipData sizeTooltipData = null;

        #region Private Variables

        /// <summary>
        /// Localisation key for the name shown when there is no part or the part has the
        /// placeholder id.
        /// </summary>
        private const string NoPart = "Vehicle_Screen_No_Part";
        private const string NoPartDesc = "Vehicle_Screen_No_Part_Desc";
        /// <summary>
        /// Id that marks a placeholder part. It is also the id passed to the checklist warning
        /// queries in SetTooltip.
        /// </summary>
        private const string EmptyId = "None";
        /// <summary>
        /// Placeholder text for value cells when there is no part, or no real supplementary in the
        /// separated layout.
        /// </summary>
        private const string Empty = "- - -";

        /// <summary>
        /// Chooses between the consolidated and separated stat layouts in SetPartStats. Only
        /// SetExpandedState writes it.
        /// </summary>
        private bool expanded = false;
        /// <summary>
        /// Set by Enable and consumed by the next SelectSupplementary, which passes its negation to
        /// UpdateSupplementary and then clears it.
        /// </summary>
        private bool forceRefresh = false;
        private VehiclePart part;
        private VehiclePart.Type type;
        /// <summary>
        /// Pooled supplementary row kept across rebuilds that leave the supplementary pool clean.
        /// Refresh nulls it so the next rebuild fetches a new one.
        /// </summary>
        private PartInfoSupplementaryItem suppItem;
        /// <summary>
        /// RectTransform of suppItem, resized together with statsRect. It is null whenever the last
        /// consolidated rebuild was not for a booster.
        /// </summary>
        private RectTransform supplementaryListRt;

        // Item pool
        private ReusableSimplePooler<PartInfoGenericItem> genericItems = null;
        private ReusableSimplePooler<PartInfoReliabilityItem> reliabilityItems = null;
        private ReusableSimplePooler<PartInfoSupplementaryItem> supplementaryItems = null;

        // Current UI stats text
        private readonly List<PartInfoBaseItem> active = new List<PartInfoBaseItem>();

        // Screen
        private VehicleDesignerScreen screen = null;
        private VehicleDesignerState state = null;
        #endregion

        #region Initialisation
        /// <summary>
        /// Must run before Refresh or SetExpandedState, because the pools and the screen reference
        /// are only assigned here.
        /// </summary>
        public void Initialise(VehicleDesignerScreen screen)
        {
            this.screen = screen;
            
            genericItems = new ReusableSimplePooler<PartInfoGenericItem>(genericStat, statsParent, 10);
            reliabilityItems = new ReusableSimplePooler<PartInfoReliabilityItem>(reliabilityStat, statsParent, 1);
            supplementaryItems = new ReusableSimplePooler<PartInfoSupplementaryItem>(supplementaryStat, statsParent, 1);

            selectButton.onClick.AddListener(ConfirmPart);
            // The "less info" button only collapses the supplementary row's toggle, and does
            // nothing until a supplementary row exists.
            lessInfoButton.onClick.AddListener(() =>
            {
                if (suppItem != null)
                    suppItem.SetToggle(false);
            });
        }

        /// <summary>
        /// True only when the select button is active in the hierarchy, enabled and interactable.
        /// </summary>
        public bool CanSelect()
        {
            return selectButton.isActiveAndEnabled && selectButton.interactable;
        }

        public void Select()
        {
            screen.InvokeIfEnabled(selectButton, true);
        }

        /// <summary>
        /// Stores the state and raises forceRefresh before fading in, so the first supplementary
        /// selection after enabling is passed to UpdateSupplementary with false.
        /// </summary>
        public void Enable(VehicleDesignerState state)
        {
            forceRefresh = true;
            this.state = state;
            EnableCanvasGroup(mainCanvasGroup);
        }

        public void Disable()
        {
            // Marks the selected supplementary list entry as seen before the fade-out starts.
            VehicleDesignerPartListItem.MarkSelectedAsSeen(VehiclePart.Type.Supplementary);
            DisableCanvasGroup(mainCanvasGroup);
        }

        public void RefreshSelectButton()
        {
            // Assigns the same localisation key on every call, in the way the other AutoLocalise
            // fields here receive their keys through tag.
            selectButtonText.tag = "Vehicle_Screen_Select_Part";
        }
        #endregion

        #region General Methods
        public void Refresh(VehiclePart.Type type, VehiclePart part)
        {
            // Supplementary parts never replace the shown part. They reach the panel through
            // SelectSupplementary instead.
            if (type == VehiclePart.Type.Supplementary)
                return;

            this.type = type;
            this.part = part;
            state = screen.DesignerState;

            SetPartText(part);
            // The instant path only sets sizes and does not rebuild rows, so the rebuild below is
            // still needed.
            SetExpandedState(false, true);
            // Dirties all three pools, including the supplementary one. Together with suppItem
            // being nulled, this makes the stat pass fetch a fresh supplementary row.
            SetDirty();
            VehicleDesignerPartListItem.ResetSelected(VehiclePart.Type.Supplementary);
            suppItem = null;
            SetPartStats(type, part);
            SetTooltip(type, part);
            Clean();

            // Runs last, so every row requested during the rebuild is striped.
            SetBackgroundColors();
        }

        /// <summary>
        /// Even indices in active get colorA and odd indices get colorB. The supplementary row
        /// instead gets warningColor when booster capacity is only reachable with supplementaries.
        /// </summary>
        private void SetBackgroundColors()
        {
            int count = 0;
            foreach (var item in active)
            {
                if (item is PartInfoSupplementaryItem)
                {
                    if (state.GetChecklist().BoosterCapacityState == VehicleDesignerChecklist.BoosterState.PossibleWithSupplementaries)
                        item.SetBackgroundColor(warningColor);
                    else
                        item.SetBackgroundColor(count % 2 == 0 ? colorA : colorB);
                }
                else
                {
                    item.SetBackgroundColor(count % 2 == 0 ? colorA : colorB);
                }
                ++count;
            }
            // The description background takes the colour of the next index, so it continues the
            // alternation. For example, 3 rows give index 3 and colorB, while 4 rows give colorA.
            // With no rows the Max makes the index 1, which gives colorB.
            count = Mathf.Max(1, count);

            descriptionBackground.color = count % 2 == 0 ? colorA : colorB;
        }

        public void SetExpandedState(bool expanded, bool instant = false)
        {
            this.expanded = expanded;

            Vector2 s = statsRect.sizeDelta;
            // The width is 906 when expanded and 504 when collapsed, and the current height is
            // kept.
            Vector2 size = expanded ? new Vector2(906, s.y) : new Vector2(504, s.y);

            if (instant)
            {
                statsRect.sizeDelta = size;

                if (supplementaryListRt != null)
                    supplementaryListRt.sizeDelta = size;
            }
            else
            {
                // The size tweens run on their own, while the rows below are rebuilt straight away
                // without waiting for the animation to finish.
                var sequence = DOTween.Sequence();
                sequence.Join(statsRect.DOSizeDelta(size, expandTime).SetEase(expandEase));
                if (supplementaryListRt != null)
                    sequence.Join(supplementaryListRt.DOSizeDelta(size, expandTime).SetEase(expandEase));

                // Passing false keeps the cached supplementary row. The rebuild then picks the
                // consolidated or separated layout according to the new expanded value.
                SetDirty(false);
                SetPartText(part);
                SetPartStats(type, part);
                Clean();
            }
        }

        private void SetPartStats(VehiclePart.Type type, VehiclePart part)
        {
            // Upper parts always use the consolidated layout. Boosters use it only while the panel
            // is collapsed.
            if (type == VehiclePart.Type.Upper || !expanded)
                SetPartStatsConsolidated(type, part);
            else
                SetPartStatsSeparated(type, part);
        }

        private void SetTooltip(VehiclePart.Type type, VehiclePart part)
        {
            // The warning is taken from the checklist for the placeholder id, not for the shown
            // part, so it depends only on the part type.
            var checkList = state.GetChecklist();
            var warningState = type == VehiclePart.Type.Booster ? checkList.GetBoosterWarningState(EmptyId) : checkList.GetUpperWarningState(EmptyId);
            // Both None and Critical hide the tooltip.
            if (warningState == VehicleDesignerChecklist.WarningState.None || warningState == VehicleDesignerChecklist.WarningState.Critical)
            {
                tooltip.gameObject.SetActive(false);
                return;
            }

            // BuildingAndResearchRequired is shown as a plain research warning.
            warningState = warningState == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ? VehicleDesignerChecklist.WarningState.ResearchRequired : warningState;

            string msg;
            if (warningState == VehicleDesignerChecklist.WarningState.ResearchRequired)
                msg = part == null || state.Sim.GetNodeFromResearch(part.id) != null ? "Vehicle_Designer_Tooltip_Research" : "Vehicle_Designer_Tooltip_EraReward";
            else
                msg = "Vehicle_Designer_Tooltip_Launchpad";

            tooltip.Set(warningState, msg, msg, true);
            tooltip.gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows a single column of totals. For a booster with a supplementary, the supplementary's
        /// stats are folded into those totals.
        /// </summary>
        private void SetPartStatsConsolidated(VehiclePart.Type type, VehiclePart part)
        {
            if (part == null)
            {
                SetEmptyPartStats(type);
                return;
            }

            float reliability = state.GetPartReliability(part);
            int capacity = part.capacity;
            int buildTime = state.GetPartBuildTime(part);
            int buildCost = state.GetPartBuildCost(part);

            if (type == VehiclePart.Type.Booster && state.TempVehicle.supplementary != null)
            {
                var supp = state.TempVehicle.supplementary;
                // The supplementary reliability is a percentage added to a 0–1 fraction and capped
                // at 0.99. For example, 0.92 + 5/100 gives 0.97, and 0.97 + 5/100 gives 1.02,
                // which is clamped to 0.99.
                reliability = Mathf.Clamp(reliability + supp.reliability / 100f, 0f, 0.99f);
                capacity = capacity + supp.capacity;
                buildTime = buildTime + state.GetPartBuildTime(supp);
                buildCost = buildCost + state.GetPartBuildCost(supp);
            }

            levelObject.SetActive(true);
            // The size row depends on the part's own type, not on the panel's type field.
            if (part.type == VehiclePart.Type.Booster)
                GetGeneric("Vehicle_Select_Part_Effect_Size", Localisation.instance.Localise($"Module_Size_{part.size}"), 16, ViewData.SizeIcon, sizeTooltipData);

            bool isUpper = type == VehiclePart.Type.Upper;
            Sprite icon = type == VehiclePart.Type.Upper ? ViewData.PayloadCapacityIcon : ViewData.LiftCapacityIcon;
            TutorialTooltipData tooltipData = isUpper ? upperCapTooltipData : liftCapTooltipData;
            GetGeneric("Vehicle_Select_Part_Effect_Capacity", Data.instance.FormatWeight(capacity), 16, icon, tooltipData);

            GetReliability(reliability, ViewData.LaunchReliabilityIcon, launchReliabilityTooltipData);
            GetGeneric("Vehicle_Select_Part_Effect_Build_Time", Data.instance.FormatTurnDuration(buildTime, true), 16, ViewData.TurnIcon, partBuildTimeTooltipData);
            GetGeneric("Vehicle_Select_Part_Effect_Build_Cost", Data.instance.FormatCostWithoutSprite(buildCost), 16, ViewData.FundsIconSmall, partCostTooltipData);

            // Only upper parts get the mass and destination rows.
            if (type == VehiclePart.Type.Upper)
            {
                GetGeneric("Vehicle_Select_Part_Effect_Mass", Data.instance.FormatWeight(part.mass), 16, ViewData.WeightIcon, weightTooltipData);
                GetGeneric("Vehicle_Select_Part_Effect_Destination", Localisation.instance.Localise($"Distance_{part.maxDistance}_Long"), 16, ViewData.DestinationIcon, upperDestTooltipData);
            }

            if (state.UnlockedUpgrades)
            {
                int points = state.GetPartUpgradePoints(part);
                GetGeneric("Vehicle_Select_Part_Upgrade_Points", points.ToString(), 16, ViewData.UpgradePointsIcon, upgradePointTooltipData);
            }

            if (type == VehiclePart.Type.Booster)
            {
                // The first booster rebuild takes a supplementary row from the pool and caches its
                // transform for resizing.
                if (suppItem == null)
                {
                    suppItem = GetSupplementary(state);
                    supplementaryListRt = (RectTransform)suppItem.transform;
                }
                else
                {
                    // A cached row was not dirtied, so it is added to active again, moved to the
                    // last sibling to sit below the rebuilt rows, and the list is restriped.
                    active.Add(suppItem);
                    supplementaryListRt.SetAsLastSibling();
                    SetBackgroundColors();
                }
            }
            else
                supplementaryListRt = null;
        }

        /// <summary>
        /// Shows the booster's own stats with the supplementary's values in a second column,
        /// instead of summing them.
        /// </summary>
        private void SetPartStatsSeparated(VehiclePart.Type type, VehiclePart part)
        {
            if (part == null)
            {
                SetEmptyPartStats(type);
                return;
            }

            // Upper parts fall back to the consolidated layout.
            if (type == VehiclePart.Type.Upper)
            {
                SetPartStatsConsolidated(type, part);
                return;
            }

            float reliability = state.GetPartReliability(part);
            int capacity = part.capacity;
            int buildTime = state.GetPartBuildTime(part);
            int buildCost = state.GetPartBuildCost(part);

            string supplementaryCap;
            string supplementaryRel;
            string supplementaryBt;
            string supplementaryBc;

            var supp = state.TempVehicle.supplementary;
            // A supplementary with the placeholder id counts as none, so every second-column cell
            // shows the Empty text.
            if (supp != null && supp.id != EmptyId)
            {
                supplementaryCap = Data.instance.FormatWeight(supp.capacity);
                // The percentage format scales the fraction, so a reliability of 5 becomes 0.05
                // and is shown as "5%".
                supplementaryRel = $"<sprite name=Reliability> {supp.reliability/100f:0%}";
                supplementaryBt = Data.instance.FormatTurnDuration(state.GetPartBuildTime(supp), false);
                supplementaryBc = Data.instance.FormatCost(state.GetPartBuildCost(supp));
            }
            else
            {
                supplementaryCap = Empty;
                supplementaryRel = Empty;
                supplementaryBt = Empty;
                supplementaryBc = Empty;
            }

            levelObject.SetActive(true);
            GetGeneric("Vehicle_Select_Part_Effect_Size", Localisation.instance.Localise($"Module_Size_{part.size}"), 16, ViewData.SizeIcon, sizeTooltipData);

            bool isUpper = type == VehiclePart.Type.Upper;
            Sprite icon = type == VehiclePart.Type.Upper ? ViewData.PayloadCapacityIcon : ViewData.LiftCapacityIcon;
            TutorialTooltipData tooltipData = isUpper ? upperCapTooltipData : liftCapTooltipData;
            GetGeneric("Vehicle_Select_Part_Effect_Capacity", Data.instance.FormatWeight(capacity), supplementaryCap, 16, icon, tooltipData);

            GetReliability(reliability, supplementaryRel, ViewData.LaunchReliabilityIcon, launchReliabilityTooltipData);
            GetGeneric("Vehicle_Select_Part_Effect_Build_Time", Data.instance.FormatTurnDuration(buildTime, true), supplementaryBt, 16, ViewData.TurnIcon, partBuildTimeTooltipData);
            GetGeneric("Vehicle_Select_Part_Effect_Build_Cost", Data.instance.FormatCostWithoutSprite(buildCost), supplementaryBc, 16, ViewData.FundsIconSmall, partCostTooltipData);

            if (state.UnlockedUpgrades)
            {
                int points = state.GetPartUpgradePoints(part);
                GetGeneric("Vehicle_Select_Part_Upgrade_Points", points.ToString(), 16, ViewData.UpgradePointsIcon, upgradePointTooltipData);
            }

            // Shares the caching rule of the consolidated layout, but always adds the
            // supplementary row because only boosters reach this point.
            if (suppItem == null)
            {
                suppItem = GetSupplementary(state);
                supplementaryListRt = (RectTransform)suppItem.transform;
            }
            else
            {
                active.Add(suppItem);
                supplementaryListRt.SetAsLastSibling();
                SetBackgroundColors();
            }
        }

        /// <summary>
        /// Builds the same row structure with no labels and placeholder values, so the layout keeps
        /// its shape when no part is chosen.
        /// </summary>
        private void SetEmptyPartStats(VehiclePart.Type type)
        {
            if (type == VehiclePart.Type.Booster)
            {
                GetGeneric("", Empty, 16, ViewData.SizeIcon, sizeTooltipData);
            }

            // Hides the level line, since there is no part level to show.
            levelObject.SetActive(false);

            bool isUpper = type == VehiclePart.Type.Upper;
            Sprite icon = type == VehiclePart.Type.Upper ? ViewData.PayloadCapacityIcon : ViewData.LiftCapacityIcon;
            TutorialTooltipData tooltipData = isUpper ? upperCapTooltipData : liftCapTooltipData;
            GetGeneric("", Empty, 16, icon, tooltipData);
            GetReliabilityEmpty(Empty, ViewData.LaunchReliabilityIcon, launchReliabilityTooltipData);
            GetGeneric("", Empty, 16, ViewData.TurnIcon, partBuildTimeTooltipData);
            GetGeneric("", Empty, 16, ViewData.FundsIconSmall, partCostTooltipData);

            if (type == VehiclePart.Type.Upper)
            {
                GetGeneric("", Empty, 16, ViewData.WeightIcon, weightTooltipData);
                GetGeneric("", Empty, 16, ViewData.DestinationIcon, upperDestTooltipData);
            }

            if (state.UnlockedUpgrades)
                GetGeneric("", Empty, 16, ViewData.UpgradePointsIcon, upgradePointTooltipData);
        }

        private void SetPartText(VehiclePart part)
        {
            // Only the name and description are reset in the empty case. The level and
            // supplementary texts keep their previous values.
            if (part == null || part.id == EmptyId)
            {
                partName.text = Localisation.instance.Localise(NoPart);
                partDesc.tag = NoPartDesc;
                return;
            }

            // The name and description keys are built from the part id, and the level comes from
            // the designer state.
            partName.tag = "Name_" + part.id;
            partDesc.tag = "Description_" + part.id;

            int level = state.GetPartLevel(part);
            partLevel.variables.Set("level", level.ToString());
            
            // The supplementary line is filled only for boosters whose supplementary is not null
            // and not the placeholder id.
            if (type == VehiclePart.Type.Booster && state.TempVehicle.supplementary != null && state.TempVehicle.supplementary.id != EmptyId)
            {
                var supp = state.TempVehicle.supplementary;
                // Shows the localised supplementary name with a leading "+".
                suppName.text = "+" + Localisation.instance.Localise("Name_" + supp.id);
                suppDesc.tag = "Description_" + supp.id;
            }
            else
            {
                suppName.text = string.Empty;
                suppDesc.tag = "Vehicle_Designer_NoSupplementary";
            }
        }

        /// <summary>
        /// Takes the next generic item from the pool and resets its value colour to white, so no
        /// colour from an earlier use carries over. It then appends the item to active for
        /// striping.
        /// </summary>
        private PartInfoGenericItem GetGeneric(string alTag, string value, int indent = 16, Sprite icon = null, TutorialTooltipData data = null)
        {
            var item = genericItems.Reuse();
            item.Set(alTag, value, indent, icon, data);
            item.SetValueColor(Color.white);
            active.Add(item);
            return item;
        }

        /// <summary>
        /// Same as the single-column overload, but it also passes the supplementary column text.
        /// </summary>
        private PartInfoGenericItem GetGeneric(string alTag, string value, string supp, int indent = 16, Sprite icon = null, TutorialTooltipData data = null)
        {
            var item = genericItems.Reuse();
            item.Set(alTag, value, supp, indent, icon, data);
            item.SetValueColor(Color.white);
            active.Add(item);
            return item;
        }

        /// <summary>
        /// Fills a pooled reliability row with a 0–1 value and records it for striping.
        /// </summary>
        private PartInfoReliabilityItem GetReliability(float reliability, Sprite icon = null, TutorialTooltipData data = null)
        {
            var item = reliabilityItems.Reuse();
            item.Set(reliability, icon, data);
            active.Add(item);
            return item;
        }

        /// <summary>
        /// Reliability row with a second column of preformatted supplementary text.
        /// </summary>
        private PartInfoReliabilityItem GetReliability(float reliability, string supp, Sprite icon = null, TutorialTooltipData data = null)
        {
            var item = reliabilityItems.Reuse();
            item.Set(reliability, supp, icon, data);
            active.Add(item);
            return item;
        }

        /// <summary>
        /// Reliability row showing placeholder text instead of a value.
        /// </summary>
        private PartInfoReliabilityItem GetReliabilityEmpty(string emptyString, Sprite icon = null, TutorialTooltipData data = null)
        {
            var item = reliabilityItems.Reuse();
            item.SetEmpty(emptyString, icon, data);
            active.Add(item);
            return item;
        }

        /// <summary>
        /// Binds the pooled row to this panel and the current supplementary. The row is striped
        /// only when it reports itself as visible.
        /// </summary>
        private PartInfoSupplementaryItem GetSupplementary(VehicleDesignerState state)
        {
            var item = supplementaryItems.Reuse();
            item.Set(this, state, state.TempVehicle.supplementary, out bool visible);
            if (visible)
                active.Add(item);
            return item;
        }

        /// <summary>
        /// Upper parts take no supplementary. UpdateSupplementary gets false on the first call
        /// after Enable and true after that.
        /// </summary>
        public void SelectSupplementary(VehiclePart supp)
        {
            if (type == VehiclePart.Type.Upper)
                return;
            
            state.UpdateSupplementary(supp, !forceRefresh);
            forceRefresh = false;

            // Rebuilds the rows only when a part is shown. The supplementary pool stays clean, so
            // the cached row survives the rebuild.
            if (part != null)
            {
                SetDirty(false);
                SetPartText(part);
                SetPartStats(type, part);
                Clean();
            }
        }

        /// <summary>
        /// Empties active and marks the pools dirty before a rebuild. Every caller here follows it
        /// with Reuse calls and then Clean.
        /// </summary>
        private void SetDirty(bool dirtySupplementary = true)
        {
            active.Clear();

            genericItems.SetDirty();
            reliabilityItems.SetDirty();

            if (dirtySupplementary)
                supplementaryItems.SetDirty();
        }

        private void Clean()
        {
            genericItems.Clean();
            reliabilityItems.Clean();
            supplementaryItems.Clean();
        }

        // Event
        public delegate void PartConfirmed();
        /// <summary>
        /// Starts with an empty handler, so ConfirmPart can raise the event even when nothing has
        /// subscribed.
        /// </summary>
        public event PartConfirmed OnPartConfirmed = () => {};

        public void ConfirmPart()
        {
            OnPartConfirmed();
        }
        #endregion

        #region Tweening
        private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            // Killing running tweens first stops an unfinished fade-out from later deactivating
            // the object, because DOKill without completion does not fire onComplete.
            cg.DOKill();
            if (instant)
            {
                cg.alpha = 1;
                cg.gameObject.SetActive(true);
            }
            else
            {
                // The object is activated before the fade so the fade-in is visible. The fade
                // starts from whatever alpha is current.
                cg.gameObject.SetActive(true);
                cg.DOFade(1f, tweenTime).SetEase(tweenEase);
            }
        }

        private void DisableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            if (instant)
            {
                cg.alpha = 0;
                cg.gameObject.SetActive(false);
            }
            else
            {
                // The group stays active while it fades and is deactivated only when the fade
                // finishes.
                cg.DOFade(0f, tweenTime).SetEase(tweenEase).onComplete += () =>
                {
                    cg.gameObject.SetActive(false);
                };
            }
        }
        #endregion

        #region IDataBinding
        /// <summary>
        /// Returns the state stored by Enable or Refresh, or null before either has run.
        /// </summary>
        VehicleDesignerState IDataBinding<VehicleDesignerState>.GetBinding() => state;
        /// <summary>
        /// Returns the part last passed to Refresh, which may be null.
        /// </summary>
        VehiclePart IDataBinding<VehiclePart>.GetBinding() => part;
        #endregion
    }
}
