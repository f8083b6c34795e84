/*
 * Runs the vehicle designer's part-choice list, showing either upper or booster parts depending on
 * the mode set before Enable. Enable fills pooled items from the state's part list for that type,
 * giving each one its checklist warning. It then defers AutoSelect, which selects the fitted part
 * or the first item and scrolls to it. Turning an item on calls SetPart, which writes the choice
 * into the state. A double-click saves and returns to vehicle select, while BackOverride restores
 * the design instead. Disable marks the chosen item as seen and fades the panel out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Valrovel.View.VehicleDesigner
{
    public class VehicleDesignerPartList : MonoBehaviour, IVehicleDesignerElement
    {
        public enum ListMode
        {
            Upper,
            Booster
        }

        [Header("Animation")]
        [SerializeField] float tweenTime = 0.25f;
        [SerializeField] Ease tweenEase = Ease.OutQuint;

        [Header("Header")]
        [SerializeField] AutoLocalise partCategory;

        [Header("List")]
        [SerializeField] VehicleDesignerPartListItem partTemplate;
        [SerializeField] RectTransform partsParent;

        [Header("Canvas Groups")]
        [SerializeField] CanvasGroup mainCanvasGroup;

        [Header("Construction Traits")]
        [SerializeField] ConstructionReportTraitEffect[] constructionReportTraits;

        private const string CategoryName_Format = "Module_Type_{0}";

        ReusableSimplePooler<VehicleDesignerPartListItem> partsPooler;

        private VehicleDesignerScreen screen;
        private VehicleDesignerState state;
        private Data.VehiclePart.Type partType;
        private bool forceRefresh;

        public ListMode CurrentListMode { get; private set; }

        /// <summary>
        /// Each get builds a new delegate that reads this.state when it runs, so it only works
        /// after Enable; unlike SaveAndExit, it discards the edits by restoring the design.
        /// </summary>
        public System.Action BackOverride
        {
            get
            {
                return delegate {
                    this.state.RestoreDesign();
                    this.screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
                };
            }
        }

        /// <summary>
        /// Must run before Enable, since Enable and AutoSelect use the pool; the callback
        /// initialises each pooled item, and the template is hidden so it never shows as an extra
        /// list entry.
        /// </summary>
        public void Initialise(VehicleDesignerScreen screen)
        {
            this.screen = screen;
            partsPooler = new ReusableSimplePooler<VehicleDesignerPartListItem>(partTemplate, partsParent, 30, i =>
            {
                i.Initialise();
            });

            partTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets the list to either Upper or Booster 
        /// </summary>
        public void SetListMode(ListMode mode)
        {
            // Enable reads this value, so call this before Enable; changing it later has no effect
            // until the next Enable.
            CurrentListMode = mode;
        }

        public void Enable(VehicleDesignerState state)
        {
            // The first SetPart after this call, normally the one from AutoSelect, passes false to
            // UpdateUpper or UpdateBooster; every later selection passes true.
            forceRefresh = true;
            this.state = state;
            // For example, ListMode.Booster gives the tag "Module_Type_Booster".
            partCategory.tag = string.Format(CategoryName_Format, CurrentListMode);
            partType = CurrentListMode == ListMode.Booster ? Data.VehiclePart.Type.Booster : Data.VehiclePart.Type.Upper;

            // Update list of parts
            VehicleDesignerChecklist checklist = state.GetChecklist();
            // Clears the shared record of the selected item for this type, so the auto-selection
            // that follows does not mark an item from the previous showing as seen.
            VehicleDesignerPartListItem.ResetSelected(partType);
            // SetDirty and Clean bracket the Reuse calls for the rebuild; keep every Reuse between
            // them.
            partsPooler.SetDirty();

            foreach (Data.VehiclePart part in state.GetPartList(partType))
            {
                VehicleDesignerPartListItem item = partsPooler.Reuse();

                if (partType == Data.VehiclePart.Type.Booster)
                {
                    VehicleDesignerChecklist.BoosterState boosterState;
                    // The out booster state is not used; only the returned warning is passed on.
                    // Booster items show how many supplementaries they accept.
                    item.Setup(part, checklist.ValidWithBooster(part, out boosterState), SetPart, SaveAndExit);

                    item.SetSupplementaryCount(part.validSupplementaries.Length);
                    item.SetSelected(state.TempVehicle.booster);
                }
                else
                {
                    item.Setup(part, checklist.ValidWithUpper(part), SetPart, SaveAndExit);
                    // Upper parts pass zero, which hides the supplementary badge.
                    item.SetSupplementaryCount(0);
                    item.SetSelected(state.TempVehicle.upper);
                }
            }
            // AutoSelect runs through CoroutineSingleton.Delay rather than directly, after the
            // rebuilt list is in place.
            partsPooler.Clean();

            // Auto select & scroll
            CoroutineSingleton.instance.Delay(1, AutoSelect);

            ShowPayloadConstructionTraits();

            EnableCanvasGroup(mainCanvasGroup);
        }

        /// <summary>
        /// Looks for the active item whose part id matches the fitted part; if nothing is fitted or
        /// no item matches, it selects the first active item. For example, if the fitted booster is
        /// not in the list, item 0 is chosen. Selecting fires SetPart while forceRefresh is still
        /// true.
        /// </summary>
        void AutoSelect()
        {
            if (partsPooler.Count > 0)
            {
                VehicleDesignerPartListItem item = null;
                bool selected = false;
                var checkPart = CurrentListMode == VehicleDesignerPartList.ListMode.Booster ? state.TempVehicle.booster : state.TempVehicle.upper;
                if (checkPart != null)
                { 
                    var foundItem = partsPooler.Active.FirstOrDefault(p => p.Part.id == checkPart.id);
                    if (foundItem != null)
                    {
                        item = foundItem.Select();
                        selected = true;
                    }
                }
                if (selected == false)
                {
                    item = partsPooler.Active[0].Select();   
                }
                
                screen.ScrollToShowItem(item.gameObject);
            }
        }
        
        /// <summary>
        /// Records the selected item as seen before its slot is cleared, then hides the trait
        /// widgets and fades out.
        /// </summary>
        public void Disable()
        {
            VehicleDesignerPartListItem.MarkSelectedAsSeen(partType);

            foreach (var trait in constructionReportTraits)
            {
                trait.gameObject.SetActive(false);
            }
            
            DisableCanvasGroup(mainCanvasGroup);
        }

        void SetPart(Data.VehiclePart part)
        {
            // The "None" entry stands for an empty slot, so it is stored as null; SetSelected on
            // the item treats a null current part as matching "None".
            if (part.id == "None")
            {
                part = null;
            }
 
            if (CurrentListMode == ListMode.Upper)
            {
                state.UpdateUpper(part, !forceRefresh);
            }
            else if (CurrentListMode == ListMode.Booster)
            {
                state.UpdateBooster(part, !forceRefresh);
            }

            forceRefresh = false;
            screen.RefreshTutorialPopups();
        }
        
        /// <summary>
        /// With no payload, the method returns before touching the widgets, which stay as Disable
        /// left them. At most two effects are shown, so the array needs at least two entries once a
        /// trait has two or more effects; any further effects are not displayed.
        /// </summary>
        void ShowPayloadConstructionTraits()
        {
            if (state.Payload == null)
            {
                return;
            }
            
            foreach (var trait in constructionReportTraits)
            {
                trait.gameObject.SetActive(false);
            }

            if (state.Payload.ConstructionTrait != null)
            {
                var effects = state.Payload.ConstructionTrait.Effects.ToList();
                if (effects.Count > 0)
                {
                    constructionReportTraits[0].gameObject.SetActive(true);
                    constructionReportTraits[0].Refresh(state.Payload.ConstructionTrait, effects[0], "");

                    if (effects.Count > 1)
                    {
                        constructionReportTraits[1].gameObject.SetActive(true);
                        constructionReportTraits[1].Refresh(state.Payload.ConstructionTrait, effects[1], "");
                    }
                }
            }
        }

        /// <summary>
        /// Passed to each item as its double-click action.
        /// </summary>
        public void SaveAndExit()
        {
            state.SaveChanges();
            screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
        }

        private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            // Killing the tweens also stops a pending fade-out, so its deactivate callback cannot
            // hide the object after this call.
            cg.DOKill();
            if (instant)
            {
                cg.alpha = 1f;
                cg.gameObject.SetActive(true);
            }
            else
            {
                // The object is activated before the fade so the tween is visible; alpha fades
                // from its current value to 1.
                cg.gameObject.SetActive(true);
                cg.DOFade(1f, tweenTime).SetEase(tweenEase);
            }
        }

        private void DisableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            // An instant disable also cancels any fade in progress before setting alpha to 0
            // directly.
            cg.DOKill();
            if (instant)
            {
                cg.alpha = 0f;
                cg.gameObject.SetActive(false);
            }
            else
            {
                // The object is deactivated only after the fade finishes. An EnableCanvasGroup
                // started during the fade kills this tween, so the callback does not run.
                cg.DOFade(0f, tweenTime).SetEase(tweenEase).onComplete += () => { cg.gameObject.SetActive(false); };
            }        
        }
    }
}
