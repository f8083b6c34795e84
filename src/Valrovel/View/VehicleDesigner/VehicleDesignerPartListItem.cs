/*
 * Represents one selectable entry in the designer's part list. It shows the part's icon, which
 * loads asynchronously, along with a supplementary badge, a selected marker, validity styling and
 * a hover highlight. Initialise must run before use so the toggle and hover listeners are
 * attached, while Setup can be repeated as pooled items are reused. Turning the toggle on invokes
 * the Setup callback and records the item in a static map, one slot per part type, that all
 * instances share. When another item of that type takes over, or the list calls
 * MarkSelectedAsSeen, the previous item is recorded as seen in GameStats.
 */
using System.Collections.Generic;
using System.Linq;
using Valrovel.Model;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace Valrovel.View.VehicleDesigner
{
    public class VehicleDesignerPartListItem : MonoBehaviour, IPointerClickHandler
    {
        [Header("Icon")]
        [SerializeField] GameObject highlightObject;
        [SerializeField] GameObject noneObject;
        [SerializeField] GameObject noneObjectToggled;
        [SerializeField] Image icon;

        [Header("Additional")]
        [SerializeField] GameObject suppParent;
        [SerializeField] TextSetter suppCount;
        [SerializeField] GameObject selectedIcon;
        [SerializeField] GameObject newIcon;
        [SerializeField] GameObject lockedIcon;
        [SerializeField] WarningIcon warningIcon;

        [Header("Colours")]
        [SerializeField] Color defaultIconColor;
        [SerializeField] Color lockedIconColor;

        [Header("Events")]
        [SerializeField] UIOnClicks events;

        [Header("Interaction")]
        [SerializeField] Toggle toggle;
        [SerializeField] ScriptableSpriteBlock defaultBlock;
        [SerializeField] ScriptableSpriteBlock warningBlock;
        [SerializeField] ScriptableSpriteBlock invalidBlock;


        [Header("Highlight Objects")]
        public Image highlighter;
        [SerializeField] private float scaleIn = 1;
        [SerializeField] private float scaleOut = 1.1f;
        [SerializeField] private float time = 0.1f;
        
        /// <summary>
        /// This map is static, so it is shared by every instance: at most one item per type is
        /// current at a time. Type.None has no slot, which is why the static methods guard it.
        /// </summary>
        static readonly Dictionary<Data.VehiclePart.Type, VehicleDesignerPartListItem> currentlySelected = new Dictionary<Data.VehiclePart.Type, VehicleDesignerPartListItem>
        {
            { Data.VehiclePart.Type.Booster, null },
            { Data.VehiclePart.Type.Upper, null },
            { Data.VehiclePart.Type.Supplementary, null }
        };

        public Data.VehiclePart Part { get; private set; }
        public bool IsLocked { get; private set; }

        System.Action<Data.VehiclePart> callback;
        System.Action onDouble;
        private bool initialised;

        private bool isFocused;
        private Tween activeTween;

        /// <summary>
        /// The flag makes repeated calls harmless, so each listener is added only once.
        /// </summary>
        public void Initialise()
        {
            if (initialised == true)
                return;

            toggle.onValueChanged.AddListener(FireCallback);
            events.onHover.AddListener(OnHover);
            events.onUnhover.AddListener(OnUnhover);

            initialised = true;
        }

        /// <summary>
        /// The callbacks are replaced on every reuse. The highlight is hidden because a pooled item
        /// may still show one from its previous part.
        /// </summary>
        public void Setup(Data.VehiclePart part, VehicleDesignerChecklist.WarningState warning, System.Action<Data.VehiclePart> callback, System.Action onDouble)
        {
            Part = part;
            this.callback = callback;
            this.onDouble = onDouble;

            SetIcon();
            SetNew();
            SetValidState(warning);

            highlighter.gameObject.SetActive(false);
        }

        public void SetSelected(Data.VehiclePart currentPart)
        {
            // The comparison is by reference. The "None" entry also counts as selected when no
            // part is fitted.
            bool selected = Part == currentPart || (Part.id == "None" && currentPart == null);
            selectedIcon.gameObject.SetActive(selected);
        }

        void SetLocked(bool isLocked)
        {
            lockedIcon.SetActive(isLocked);
            icon.color = isLocked ? lockedIconColor : defaultIconColor;
            IsLocked = isLocked;
            if (IsLocked == true)
            {
                newIcon.gameObject.SetActive(false);
            }
        }

        public void SetNew()
        {
            newIcon.gameObject.SetActive(false);
        }

        void SetIcon()
        {
            // The placeholder shows first, and also stays for a null part, "None" or ids
            // containing "Blueprint".
            noneObject.SetActive(true);
            noneObjectToggled.SetActive(true);
            icon.gameObject.SetActive(false);

            if (Part != null && Part.id != "None" && Part.id.Contains("Blueprint") == false)
            {
                icon.enabled = false;
                // The sprite arrives through the callback. If it is null, the image stays disabled
                // but the placeholders are still hidden.
                Bundles.instance.GetPartSprite(Part, (sprite) =>
                {
                    icon.sprite = sprite;
                    icon.enabled = sprite != null;
                    
                    //make none bg's disappear after sprite has loaded
                    noneObject.SetActive(false);
                    noneObjectToggled.SetActive(false);
                    icon.gameObject.SetActive(true);
                });
            }
        }

        public void SetSupplementaryCount(int count)
        {
            // A null text field means this item has no badge, so there is nothing to update.
            if (suppCount == null)
            {
                return;
            }

            if (count == 0)
            {
                suppParent.gameObject.SetActive(false);
            }
            else
            {
                suppCount.text = count.ToString();
                suppParent.gameObject.SetActive(true);
            }
        }

        public void SetValidState(VehicleDesignerChecklist.WarningState warning)
        {
            // Replace BuildingAndResearch with just Research required
            warning = warning == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ? VehicleDesignerChecklist.WarningState.ResearchRequired : warning;

            // Every warning except Critical uses the default toggle block.
            warningIcon.Set(warning);

            if (warning == VehicleDesignerChecklist.WarningState.Critical)
            {
                invalidBlock.ApplyToToggle(toggle);
            }
            else
            {
                defaultBlock.ApplyToToggle(toggle);
            }
        }

        public VehicleDesignerPartListItem Select()
        {
            // Setting an already-on toggle on again raises no change event, so the callback is
            // fired directly. Otherwise this relies on the onValueChanged listener from
            // Initialise. The item is returned so the caller can scroll to it.
            if (toggle.isOn)
            {
                FireCallback(true);
            }
            else
            {
                toggle.SelectAndSetOn();
            }

            return this;
        }

        /// <summary>
        /// The callback runs before the map changes. If A is current and B is turned on, A is
        /// marked seen and the slot then points to B. If the same item fires again, it marks itself
        /// as seen. Turning the toggle off hides the highlight at once, and isFocused stops hover
        /// events from animating a focused item.
        /// </summary>
        void FireCallback(bool isOn)
        {
            if (isOn == true)
            {
                if (callback != null)
                    callback.Invoke(Part);

                if (currentlySelected[Part.type] != null)
                {
                    currentlySelected[Part.type].MarkAsSeen();
                    currentlySelected[Part.type].SetNew();
                }

                currentlySelected[Part.type] = this;

                HighlightInAnimation();
            }
            else
            {
                highlighter.gameObject.SetActive(false);
            }
            
            isFocused = isOn;
        }

        /// <summary>
        /// Marks this item as seen if it's new
        /// </summary>
        void MarkAsSeen()
        {
            if (IsLocked == false && IsNew() == true)
            {
                // A booster is recorded only once every one of its valid supplementaries has a
                // GameStats entry. For example, with two supplementaries where only one has been
                // recorded, the booster stays new.
                if (Part.type != Data.VehiclePart.Type.Booster ||
                    Part.validSupplementaries.All(supp => GameStats.HasEntry("VehiclePart", supp)))
                {
                    GameStats.Set("VehiclePart", Part.id);
                }
            }
        }

        /// <summary>
        /// Returns true if this item is new
        /// </summary>
        bool IsNew()
        {
            // Locked items and the "None" entry never count as new.
            return IsLocked == false && Part.id != "None" && !GameStats.HasEntry("VehiclePart", Part.id);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsLocked)
                return;

            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            // Single clicks are left to the toggle. A left double-click on an unlocked item runs
            // onDouble first and then fires the callback.
            if (eventData.clickCount == 2 && onDouble != null)
            {
                onDouble();

                FireCallback(true);
            }
        }

        public static void ResetSelected(Data.VehiclePart.Type item)
        {
            // The indexer would add a None slot, so the guard keeps the map to its three keys.
            if (item == Data.VehiclePart.Type.None)
                return;

            currentlySelected[item] = null;
        }

        public static void MarkSelectedAsSeen(Data.VehiclePart.Type item)
        {
            // Reading a key that is missing would throw, so None returns early.
            if (item == Data.VehiclePart.Type.None)
                return;

            if (currentlySelected[item] != null)
            {
                currentlySelected[item].MarkAsSeen();
                currentlySelected[item] = null;
            }
        }

        public void OnHover()
        {
            // A focused item keeps the highlight from its selection, and hover is ignored.
            if (!isFocused)
            {
                HighlightInAnimation();
            }
        }

        public void OnUnhover()
        {
            if (!isFocused)
            {
                HighlightOutAnimation();
            }
        }
        
        public void HighlightInAnimation()
        {
            // Killing the running tween stops an in-animation and an out-animation from fighting
            // over scale and alpha.
            if (activeTween != null) { activeTween.Kill(); }
            
            var seq = DOTween.Sequence();
            activeTween = seq;
           highlighter.gameObject.SetActive(true);
            
            seq.Join(highlighter.rectTransform.DOScale(scaleIn, time));
            seq.Join(highlighter.DOFade(1f, time));

        }
        
        /// <summary>
        /// The scale runs for the full time, while the fade starts halfway through. With time at
        /// 0.1, the fade runs from 0.05 to 0.15 and the object is deactivated at 0.15.
        /// </summary>
        public void HighlightOutAnimation()
        {
            if (activeTween != null) { activeTween.Kill(); }
            
            highlighter.gameObject.SetActive(true);
            
            var seq = DOTween.Sequence();
            activeTween = seq;
            
            seq.Join(highlighter.rectTransform.DOScale(scaleOut, time));
            seq.Insert(time * 0.5f, highlighter.DOFade(0f, time));
            seq.AppendCallback(() => { this.highlighter.gameObject.SetActive(false); });
        }
    }
}
