/*
 * Shows one research tech node in the tree view and turns clicks into research choices on a shared
 * ResearchTreeState. Set registers the node with the state through MapNode and then runs Setup,
 * which fills text, image and shadow once and ends with Refresh. Refresh reads completion,
 * unlockability and progress from the state and simulation, then picks sprites, colours and icons.
 * Left clicks and submit both go through Select, which ignores completed or locked nodes and
 * otherwise runs the selection action that Set stored. The second Set overload shows an era reward
 * as an EraNodeData with no selection action, and TweenPulse adds a timed highlight.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valrovel.TechTrees.Runtime;
using Valrovel.TechTrees;
using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View.Research
{
    public class ResearchTreeNode : MonoBehaviour, IPointerClickHandler, ISubmitHandler, IDataBinding<Agency>, IDataBinding<Data.MarsReadiness.Catergory>, IDataBinding<Data.Research>, IDataBinding<ResearchTreeState>, IDataBinding<EraCompletionReward>
    {
        /// <summary>
        /// Visual state reported by NodeState; it is worked out on each read and never stored.
        /// </summary>
        public enum State
        {
            Locked,
            Unlocked,
            Complete,
            Researching
        }

        [Header("Text")]

        [SerializeField]
        AutoLocalise categoryText;

        [SerializeField]
        RectTransform categoryTextRect;

        [SerializeField]

        [Space]
        AutoLocalise nameText;

        [SerializeField]
        RectTransform nameTextRect;

        [Header("Progress")]

        [SerializeField]
        GameObject progressObject;

        [SerializeField]
        Image progressFill;

        [Header("Icons")]

        [SerializeField]
        Image researchImage;

        [SerializeField]
        GameObject completedIcon;

        [SerializeField]
        GameObject lockedIcon;

        [Header("Shadow")]

        [SerializeField]
        Shadow shadow;

        [Space]

        [SerializeField]
        Color shadowComplete;

        [SerializeField]
        Color shadowLocked;

        [SerializeField]
        Color shadowUnlocked;

        [Header("Filters")]

        [SerializeField]
        GameObject filterContainer;

        [Space]

        [SerializeField]
        GameObject vehicleDesignFilter;

        [SerializeField]
        GameObject missionFilter;

        [Header("Line Connections")]

        [SerializeField]
        float inOffset;

        [SerializeField]
        float outOffset;

        [Header("Interaction")]

        [SerializeField]
        ButtonMultistate button;

        [SerializeField]
        UIOnClicks events;

        [Header("Sprite Blocks")]

        [SerializeField]
        ScriptableSpriteBlock backgroundSpritesLocked;

        [SerializeField]
        ScriptableSpriteBlock backgroundSpritesUnlocked;

        [SerializeField]
        ScriptableSpriteBlock backgroundSpritesCompleted;

        [Space]

        [SerializeField]
        ScriptableSpriteBlock nametagSpritesLocked;

        [SerializeField]
        ScriptableSpriteBlock nametagSpritesUnlocked;

        [SerializeField]
        ScriptableSpriteBlock nametagSpritesCompleted;

        [Space]

        [SerializeField]
        ScriptableColorBlock textColorsLocked;

        [SerializeField]
        ScriptableColorBlock textColorsUnlocked;

        [Header("Animated Research Icon")]

        [SerializeField]
        AnimatedResearchIcon researchIcon;

        [Space]

        [SerializeField]
        Color lockedResearchColor;

        [SerializeField]
        Color unlockedResearchColor;

        [Header("Notification Pulse")]

        [SerializeField]
        Image pulseImage;

        [SerializeField]
        Color pulseColorTo;

        [SerializeField]
        Color pulseColorFrom;

        Action onSelect;

        bool completed;
        bool unlockable;

        ResearchTreeState state;
        TechNodeData node;

        bool categoryTextActive;

        Tween activeTween;

        /// <summary>
        /// Checks run in priority order: a completed node reports Complete even if it is still the
        /// state's active research node, and an unlockable node that is not active reports
        /// Unlocked. Set must have run first, because every branch after the first reads state.
        /// </summary>
        public State NodeState
        {
            get
            {
                if (completed)
                {
                    return State.Complete;
                }

                else if (state.ActiveResearchNode == node)
                {
                    return State.Researching;
                }

                else if (!unlockable)
                {
                    return State.Locked;
                }

                return State.Unlocked;
            }
        }

        public Vector3 InPosition
        {
            // Takes the anchored position and adds half the width and half the height plus
            // inOffset; for example, position (0,0), size 200x100 and inOffset 10 give (100, 60).
            get
            {
                RectTransform rTrans = (RectTransform)transform;

                Vector3 pos = rTrans.anchoredPosition;

                pos.x += rTrans.sizeDelta.x / 2f;
                pos.y += rTrans.sizeDelta.y / 2f + inOffset;

                return pos;
            }
        }

        public Vector3 OutPosition
        {
            // This mirrors InPosition downward, so the same node with outOffset 10 gives (100,
            // -60).
            get
            {
                RectTransform rTrans = (RectTransform)transform;

                Vector3 pos = rTrans.anchoredPosition;

                pos.x += rTrans.sizeDelta.x / 2f;
                pos.y -= rTrans.sizeDelta.y / 2f + outOffset;

                return pos;
            }
        }

        /// <summary>
        /// Call this once per node per state: MapNode uses Dictionary.Add, which throws on a
        /// TechNodeData that is already mapped. The stored action toggles research. Picking the
        /// node that is already active clears it, and any other node goes to ConfirmActiveResearch,
        /// which may ask the player to confirm first.
        /// </summary>
        public void Set(ResearchTreeState state, TechNodeData node)
        {
            this.state = state;
            this.node = node;

            state.MapNode(node, this);

            Setup();

            onSelect = () =>
            {
                if (state.ActiveResearchNode == node)
                {
                    state.ClearActiveResearch();
                }

                else
                {
                    state.ConfirmActiveResearch(node);
                }
            };
        }

        /// <summary>
        /// Wraps the reward and research in a new EraNodeData so that the same Setup and Refresh
        /// path can show it.
        /// </summary>
        public void Set(ResearchTreeState state, EraCompletionReward reward, Data.Research research)
        {
            this.state = state;
            this.node = new EraNodeData(reward, research);

            state.MapNode(node, this);

            Setup();

            //Era nodes are not researchable directly
            onSelect = null;
        }

        /// <summary>
        /// Runs once per Set. It depends on state and node being assigned already, and it ends with
        /// Refresh so the first frame already shows the right state.
        /// </summary>
        void Setup()
        {
            SetOrHideText(categoryText, node.GetCategoryLocalisation());
            SetOrHideText(nameText, node.GetNodeNameLocalisation(state.Agency.type, state.Simulation));

            // This must follow SetOrHideText, because PositionText lays out the name according to
            // whether the category text was left active.
            PositionText();

            // The image stays hidden until the callback supplies a sprite that is not null, so a
            // missing image leaves no empty frame.
            researchImage.enabled = false;

            node.GetResearchImage(state.Agency.type, state.Simulation, (spr) =>
            {
                researchImage.sprite = spr;
                researchImage.enabled = (spr != null);
            });

            shadow.enabled = node.UseResearchImageShadow();
            pulseImage.gameObject.SetActive(false);

            Refresh();
        }

        //Purely changes visual states
        public void Refresh()
        {
            Data.Research researchData = node.GetResearch(state.Agency.type, state.Simulation);

            completed = state.IsResearchCompleted(node);
            unlockable = completed || state.ActiveTree.IsNodeUnlockable(state.Agency, state.Simulation, node);

            int cost = researchData.GetCost(state.Agency, state.Simulation, true);

            // The fill is progress divided by cost; for example, 30 of 120 gives 0.25. The bar is
            // hidden at zero progress and once the research is complete. A cost of zero or less
            // skips the division and hides the bar.
            if (cost > 0)
            {
                float t = state.Simulation.GetAgencyResearchProgress(state.Agency, researchData) / (float)cost;

                progressFill.fillAmount = t;
                progressObject.SetActive(!Mathf.Approximately(0f, t) && !completed);
            }

            else
            {
                progressObject.SetActive(false);
                progressFill.fillAmount = 0f;
            }

            // Only the node that is the state's active research shows the animated icon.
            researchIcon.gameObject.SetActive(state.ActiveResearchNode == node);

            SetNodeVisuals();
        }

        /// <summary>
        /// Two nulls count as equal and a single null as unequal. Otherwise the nodes match when
        /// their GetComparerHash values are equal.
        /// </summary>
        static bool CompareNodes(TechNodeData nodeA, TechNodeData nodeB)
        {
            if (nodeA == null && nodeB == null)
            {
                return true;
            }

            if (nodeA == null || nodeB == null)
            {
                return false;
            }

            return nodeA.GetComparerHash() == nodeB.GetComparerHash();
        }

        /// <summary>
        /// Each filter icon turns on if any of the node's ids is in the matching set, and the
        /// container shows if either icon is on. Matching compares id strings exactly.
        /// </summary>
        public void RefreshFilterIcons(System.Collections.Generic.HashSet<string> missionParts, System.Collections.Generic.HashSet<string> designParts)
        {
            string[] thisIds = node.GetIds();
            int count = thisIds.Length;

            bool hasMissionPart = false;

            for (int i = 0; i < count; i++)
            {
                string part = thisIds[i];

                if (missionParts.Contains(part))
                {
                    hasMissionPart = true;
                    break;
                }
            }

            missionFilter.SetActive(hasMissionPart);

            bool hasDesignPart = false;

            for (int i = 0; i < count; i++)
            {
                string part = thisIds[i];

                if (designParts.Contains(part))
                {
                    hasDesignPart = true;
                    break;
                }
            }

            vehicleDesignFilter.SetActive(hasDesignPart);

            filterContainer.SetActive(hasMissionPart || hasDesignPart);
        }

        /// <summary>
        /// Starts from the locked blocks and overrides them. Unlocked replaces locked, and
        /// completed replaces unlocked, though completed text keeps the unlocked colours. The
        /// shadow colour for locked nodes is applied after the blocks, which covers the case where
        /// neither branch ran.
        /// </summary>
        void SetNodeVisuals()
        {
            ScriptableSpriteBlock backgroundBlock = backgroundSpritesLocked;
            ScriptableSpriteBlock nametagBlock = nametagSpritesLocked;
            ScriptableColorBlock textBlock = textColorsLocked;

            if (unlockable)
            {
                backgroundBlock = backgroundSpritesUnlocked;
                nametagBlock = nametagSpritesUnlocked;
                textBlock = textColorsUnlocked;

                shadow.effectColor = shadowUnlocked;
            }

            if (completed)
            {
                backgroundBlock = backgroundSpritesCompleted;
                nametagBlock = nametagSpritesCompleted;
                textBlock = textColorsUnlocked;

                shadow.effectColor = shadowComplete;
            }

            backgroundBlock.ApplyToSelectable(button);

            // Additional transition 0 takes the nametag sprites and transitions 1 to 3 take the
            // text colours; what each index refers to is set up on the button.
            nametagBlock.ApplyToAdditionalTransition(button, 0);

            textBlock.ApplyToAdditionalTransition(button, 1);
            textBlock.ApplyToAdditionalTransition(button, 2);
            textBlock.ApplyToAdditionalTransition(button, 3);

            if (!unlockable && !completed)
            {
                shadow.effectColor = shadowLocked;
            }

            // The locked icon may be left unassigned, so it is checked before use; the completed
            // icon is used without a check.
            if (lockedIcon)
            {
                lockedIcon.SetActive(!completed && !unlockable);
            }

            completedIcon.SetActive(completed);
        }

        /// <summary>
        /// Lets other code show or hide the active-research icon directly; the next Refresh sets it
        /// again from the state.
        /// </summary>
        public void SetActiveResearchIconState(bool active)
        {
            researchIcon.gameObject.SetActive(active);
        }

        //All functions that call select should check for locked status first
        void Select()
        {
            if (completed || !unlockable)
            {
                return;
            }

            onSelect?.Invoke();

            //Force control to button
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                button.OnSelect(null);
                button.Select();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Right and middle clicks are ignored.
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            Select();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Select();
        }

        /// <summary>
        /// A missing component is skipped. A null or empty key hides the text object, and any other
        /// key is stored on the component and shows the object.
        /// </summary>
        void SetOrHideText(AutoLocalise auto, string str)
        {
            if (!auto)
            {
                return;
            }

            if (string.IsNullOrEmpty(str))
            {
                auto.gameObject.SetActive(false);
                return;
            }

            auto.tag = str;
            auto.gameObject.SetActive(true);
        }

        /// <summary>
        /// The category text fills the upper half of the node. The name fills the lower half when
        /// the category is visible and the full height when it is not.
        /// </summary>
        void PositionText()
        {
            bool catActive = categoryText.gameObject.activeSelf;

            categoryTextRect.anchorMin = new Vector2(0f, 0.5f);
            categoryTextRect.anchorMax = new Vector2(1f, 1f);

            nameTextRect.anchorMin = new Vector2(0f, 0f);
            nameTextRect.anchorMax = catActive ? new Vector2(1f, 0.5f) : new Vector2(1f, 1f);
        }

        Agency IDataBinding<Agency>.GetBinding()
        {
            return state.Agency;
        }

        Data.Research IDataBinding<Data.Research>.GetBinding()
        {
            return node.GetResearch(state.Agency.type, state.Simulation);
        }

        ResearchTreeState IDataBinding<ResearchTreeState>.GetBinding()
        {
            return state;
        }

        /// <summary>
        /// Binds the Expertise category of the agency's current Mars readiness.
        /// </summary>
        Data.MarsReadiness.Catergory IDataBinding<Data.MarsReadiness.Catergory>.GetBinding()
        {
            return state.Agency.marsReadinessCurrent.GetCategory<Data.MarsReadiness.Expertise>();
        }

        /// <summary>
        /// Implements IDataBinding&lt;EraCompletionReward&gt; publicly; it returns null for nodes
        /// that are not era nodes.
        /// </summary>
        public EraCompletionReward GetBinding()
        {
            if (node is EraNodeData eraData)
            {
                return eraData.completionReward;
            }

            return null;
        }

        /// <summary>
        /// Killing any running tween with completion first runs its end callback, so an old pulse
        /// never leaves the image in a stale state. The sequence shows the image in the start
        /// colour and fades it to the target over 0.25s. It then holds for time seconds, fades back
        /// over 0.25s and hides the image, so the default takes 6s in total.
        /// </summary>
        public void TweenPulse(float time = 5.5f)
        {
            activeTween?.Kill(true);

            activeTween = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    pulseImage.gameObject.SetActive(true);
                    pulseImage.color = pulseColorFrom;
                })
                .Insert(0f, pulseImage.DOColor(pulseColorTo, 0.25f))
                .AppendInterval(time)
                .Append(pulseImage.DOColor(pulseColorFrom, 0.25f))
                .AppendCallback(() =>
                {
                    pulseImage.gameObject.SetActive(false);
                });
        }

        /// <summary>
        /// Killing with completion jumps to the end of the sequence, so the final callback hides
        /// the pulse image.
        /// </summary>
        public void StopTweenPulse()
        {
            activeTween?.Kill(true);
        }
    }
}
