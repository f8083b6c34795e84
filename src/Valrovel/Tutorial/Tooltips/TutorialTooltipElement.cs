/*
 * Fills a tooltip panel from a TutorialTooltipData asset and places it on screen next to the
 * element it describes. Set sizes the panel, resets the header colours and marks every section
 * dirty. It then routes each valid context to the matching section and cleans all sections.
 * SetPosition snaps the panel to a screen point. UpdatePosition eases it there each frame. Both
 * can move the panel beside the context rect rather than over it, apply an offset that depends on
 * the pivot, and clamp the result inside the parent.
 */
using Coffee.UIExtensions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipElement : MonoBehaviour
    {
        [Header("Content")]
        [SerializeField]
        private TutorialTooltipCommon common;
        [SerializeField]
        private TutorialTooltipIcon icon;
        [SerializeField]
        private TutorialTooltipWarning warning;
        [SerializeField]
        private TutorialTooltipContent verticalContent;
        [SerializeField]
        private TutorialTooltipStats stats;
        [SerializeField]
        private TutorialTooltipRewards rewards;
        [SerializeField]
        private TutorialTooltipValue value;
        [SerializeField]
        private TutorialTooltipActionPrompt action;

        /// <summary>
        /// Distance from the anchor point. Its signs are flipped to match the chosen pivot in
        /// SetActualPositionOffset.
        /// </summary>
        [SerializeField]
        private Vector2 positionOffset;

        [Header("Movement & Positioning")]
        [SerializeField]
        private float lerpSpeed = 15.0f;
        [SerializeField]
        private float pivotLerpSpeed = 10.0f;
        /// <summary>
        /// Fractions of the screen width and height. They decide which side of the context rect the
        /// tooltip opens on.
        /// </summary>
        [SerializeField]
        private float horizontalBias = 0.6f;
        [SerializeField]
        private float verticalBias = 0.4f;
        [SerializeField]
        private float defaultWidth = 512.0f;

        [Header("Header Colours")]
        [SerializeField]
        private UIGradient headerGradient;
        [SerializeField]
        private Color defaultGradientTop;
        [SerializeField]
        private Color defaultGradientBottom;

        [SerializeField]
        private Color alternateGradientTop;
        [SerializeField]
        private Color alternateGradientBottom;

        [Header("Background Color")]
        [SerializeField]
        private UnityEngine.UI.Image backgroundImage;
        [SerializeField]
        private Color defaultBackgroundColor;

        private RectTransform container;
        private RectTransform contextRt;
        private RectTransform rt;

        private Vector2 targetPosition;
        private Vector2 targetPivot;
        private Vector2 actualPositionOffset;

        /// <summary>
        /// Reused buffer for the context rect's four corners, filled in GetWorldCorners order:
        /// bottom-left, top-left, top-right, bottom-right.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];

        private ITutorialBackground backgroundSetter;

        /// <summary>
        /// The panel's parent must be a RectTransform; it becomes the container that all positions
        /// are converted into and clamped against.
        /// </summary>
        public void Awake()
        {
            Transform _transform = base.transform;
            this.rt = (RectTransform)_transform;
            this.container = (RectTransform)_transform.parent;
            this.targetPosition = _transform.position;
            // Only these three sections are initialised here. The rest are used without a separate
            // setup call.
            this.verticalContent.Initialise();
            this.stats.Initialise();
            this.rewards.Initialise();
        }

        public void CacheBackgroundSetter(ITutorialBackground setter)
        {
            this.backgroundSetter = setter;
        }

        /// <summary>
        /// A background setter cached earlier takes precedence; without one, the serialized default
        /// colour is used.
        /// </summary>
        private void SetBackgroundColour()
        {
            if (this.backgroundSetter == null)
            {
                this.backgroundImage.color = this.defaultBackgroundColor;
                return;
            }

            this.backgroundImage.color = this.backgroundSetter.GetBackgroundColor();
        }

        /// <summary>
        /// The context rect is stored for AdjustForContext, so call Set before positioning the
        /// panel for a new target.
        /// </summary>
        public void Set(RectTransform contextRt, TutorialTooltipData data, float overrideWidth = -1.0f)
        {
            if (data == null)
            {
                return;
            }

            this.contextRt = contextRt;

            Vector2 size = this.rt.sizeDelta;

            // Any width of zero or less, such as the -1 passed by callers, falls back to
            // defaultWidth.
            if (overrideWidth > 0.0f)
            {
                size = new Vector2(overrideWidth, size.y);
            }
            else
            {
                size = new Vector2(this.defaultWidth, size.y);
            }

            this.rt.sizeDelta = size;

            // Header colours are reset to the defaults first, so a header context later in the
            // list can override them. A tooltip without one keeps the defaults.
            this.SetHeaderColours(true);
            // Every section is marked dirty before any content is applied; Clean runs after all
            // contexts have been processed.
            this.SetDirty();
            this.PopulateContent(data.tooltipContext);
        }

        private void PopulateContent(IReadOnlyCollection<BaseTutorialTooltipContext> dataContext)
        {
            if (dataContext == null)
            {
                this.Clean();
                return;
            }

            // Contexts are applied in list order. Sections that are moved to the last sibling
            // therefore appear in the order their contexts are listed.
            foreach (BaseTutorialTooltipContext context in dataContext)
            {
                // The `!context` test uses Unity's object check, so destroyed or missing context
                // assets are skipped along with invalid ones.
                if (!context || context.IsValid() == false)
                {
                    continue;
                }

                // Specific context types need to have their call order 
                // added to their elements or maintained here.
                switch (context)
                {
                    // Each `when` guard skips a context whose section is not assigned. No other
                    // case matches that type, so control reaches default.
                    case TutorialTooltipHeaderContext headerContext when this.headerGradient:
                        this.SetHeaderColours(headerContext);
                        break;
                    case TutorialTooltipCommonContext commonContext when this.common:
                        this.common.SetContent(commonContext);
                        this.common.SetDescriptionAsLastSibling();
                        break;
                    case TutorialTooltipIconContext iconContext when this.icon:
                        this.icon.SetContent(iconContext);
                        break;
                    case TutorialTooltipWarningContext warningContext when this.warning:
                        this.warning.SetContent(warningContext);
                        this.warning.transform.SetAsLastSibling();
                        break;
                    case TutorialTooltipContentContext verticalContext when this.verticalContent:
                        this.verticalContent.SetContent(verticalContext);
                        this.verticalContent.transform.SetAsLastSibling();
                        break;
                    case TutorialTooltipStatContext statContext when this.stats:
                        this.stats.SetContent(statContext);
                        this.stats.transform.SetAsLastSibling();
                        break;
                    case TutorialTooltipRewardsContext rewardsContext when this.rewards:
                        this.rewards.SetContent(rewardsContext);
                        this.rewards.transform.SetAsLastSibling();
                        break;
                    case TutorialTooltipActionContext actionContext when this.action:
                        this.action.SetContent(actionContext);
                        this.action.transform.SetAsLastSibling();
                        break;
                    // The value section is checked inside the case rather than in a guard, and it
                    // is not reordered among its siblings.
                    case TutorialTooltipValueContext valueContext:
                        if (this.value)
                        {
                            this.value.SetContent(valueContext);
                        }
                        break;

                    default:
                        break;
                }
            }

            // Clean and the background colour run both after population and, through the null
            // branch above, when there is no context list.
            this.Clean();
            this.SetBackgroundColour();
        }

        private void Clean()
        {
            this.common.Clean();
            this.icon.Clean();
            this.warning.Clean();
            this.verticalContent.Clean();
            this.stats.Clean();
            this.rewards.Clean();
            this.value.Clean();
            this.action.Clean();
        }

        private void SetDirty()
        {
            this.common.SetDirty();
            this.icon.SetDirty();
            this.warning.SetDirty();
            this.verticalContent.SetDirty();
            this.stats.SetDirty();
            this.rewards.SetDirty();
            this.value.SetDirty();
            this.action.SetDirty();
        }

        /// <summary>
        /// A Custom header uses its own colours only if the context also implements IHeaderColour;
        /// otherwise it falls back to the defaults. Default picks the default pair and any other
        /// value picks the alternate pair.
        /// </summary>
        private void SetHeaderColours(TutorialTooltipHeaderContext headerContext)
        {
            if (headerContext.GetColour() == TutorialTooltipHeaderContext.EColour.Custom)
            {
                if (headerContext is IHeaderColour colourProvider)
                {
                    SetHeaderColours(colourProvider.GetTopColour(), colourProvider.GetBottomColour());
                }
                else
                {
                    // Default fallback.
                    SetHeaderColours(true);
                }
            }
            else
            {
                SetHeaderColours(headerContext.GetColour() == TutorialTooltipHeaderContext.EColour.Default);
            }
        }

        private void SetHeaderColours(bool useDefaultColours)
        {
            if (this.headerGradient == null)
            {
                return;
            }

            if (useDefaultColours)
            {
                this.headerGradient.color1 = this.defaultGradientTop;
                this.headerGradient.color2 = this.defaultGradientBottom;
            }
            else
            {
                this.headerGradient.color1 = this.alternateGradientTop;
                this.headerGradient.color2 = this.alternateGradientBottom;
            }
        }

        private void SetHeaderColours(Color top, Color bottom)
        {
            if (this.headerGradient == null)
            {
                return;
            }

            this.headerGradient.color1 = top;
            this.headerGradient.color2 = bottom;
        }

        /// <summary>
        /// Only the action prompt and common sections have content that is refreshed after Set.
        /// </summary>
        public void Refresh()
        {
            if (action != null)
            {
                this.action.Refresh();
            }

            if (common != null)
            {
                this.common.Refresh();
            }
        }

        /// <summary>
        /// The default pivot (0,1) puts the panel's top-left corner at the pointer.
        /// AdjustForContext may change this pivot.
        /// </summary>
        public void SetPosition(Camera cam, Vector2 screenPoint, bool preventObscuringContext = true)
        {
            this.targetPosition = ConvertScreenPointToAnchored(cam, screenPoint);
            this.targetPivot = new Vector2(0.0f, 1.0f);

            if (preventObscuringContext)
            {
                AdjustForContext(cam, screenPoint);
            }

            SetActualPositionOffset();

            this.targetPosition += actualPositionOffset;
            // The pivot is applied before clamping because EnsureOnScreen reads rect.pivot to
            // compute its bounds; it is set again after positioning.
            this.rt.pivot = this.targetPivot;
            this.targetPosition = EnsureOnScreen(this.container, this.rt, this.targetPosition);

            this.rt.anchoredPosition = this.targetPosition;
            this.rt.pivot = this.targetPivot;
        }

        public void UpdatePosition(Camera cam, Vector2 screenPoint, bool preventObscuringContext = true)
        {
            this.targetPosition = ConvertScreenPointToAnchored(cam, screenPoint);
            this.targetPivot = new Vector2(0.0f, 1.0f);

            if (preventObscuringContext)
            {
                AdjustForContext(cam, screenPoint);
            }

            SetActualPositionOffset();

            this.targetPosition += actualPositionOffset;
            // Here the clamp uses the pivot the panel currently has, which may still be partway
            // through its lerp toward targetPivot.
            this.targetPosition = EnsureOnScreen(this.container, this.rt, this.targetPosition);

            // Lerp clamps its factor to 1, so at frame times of 1/15 s or longer with lerpSpeed 15
            // the panel snaps to the target.
            this.rt.anchoredPosition = Vector3.Lerp(this.rt.anchoredPosition, this.targetPosition, this.lerpSpeed * Time.deltaTime);
            this.rt.pivot = Vector2.Lerp(this.rt.pivot, this.targetPivot, this.pivotLerpSpeed * Time.deltaTime);
        }

        private void AdjustForContext(Camera cam, Vector2 screenPoint)
        {
            if (this.contextRt == null)
            {
                return;
            }

            // Corners are projected to screen space and averaged to get the context's on-screen
            // centre.
            this.contextRt.GetWorldCorners(this.corners);
            int count = this.corners.Length;
            Vector2 centre = Vector2.zero;

            for (int i = 0; i < count; i++)
            {
                this.corners[i] = cam.WorldToScreenPoint(this.corners[i]);
                centre += new Vector2(this.corners[i].x, this.corners[i].y);
            }

            centre /= count;

            // Example on a 1920x1080 screen: the thresholds are 1152 and 432. A context centred at
            // (400, 800) is left and high, so corner 2 (top-right) and pivot (0,1) open the
            // tooltip to the right, hanging down.
            var horizontalBias = Screen.width * this.horizontalBias;
            var verticalBias = Screen.height * this.verticalBias;

            Vector3 obscuringPoint;

            // A context on the left gets a tooltip on its right edge (corners 2/3, pivot x 0). A
            // context on the right gets one on its left edge (corners 0/1, pivot x 1). A high
            // context hangs the tooltip downward (pivot y 1); a low one grows it upward (pivot y
            // 0).
            if (centre.x < horizontalBias)
            {
                if (centre.y > verticalBias)
                {
                    obscuringPoint = this.corners[2];
                    this.targetPivot = new Vector2(0.0f, 1.0f);
                }
                else
                {
                    obscuringPoint = this.corners[3];
                    this.targetPivot = new Vector2(0.0f, 0.0f);
                }
            }
            else
            {
                if (centre.y > verticalBias)
                {
                    obscuringPoint = this.corners[1];
                    this.targetPivot = new Vector2(1.0f, 1.0f);
                }
                else
                {
                    obscuringPoint = this.corners[0];
                    this.targetPivot = new Vector2(1.0f, 0.0f);
                }
            }

            // Only the corner's x is kept. The y comes from the pointer, so the tooltip sits
            // beside the context at pointer height.
            obscuringPoint.y = screenPoint.y;
            this.targetPosition = ConvertScreenPointToAnchored(cam, obscuringPoint);
        }

        /// <summary>
        /// Pivot x 0 gives +offset.x and pivot x 1 gives -offset.x. Pivot y 1 gives +offset.y and
        /// pivot y 0 gives -offset.y. With offset (10,20) and pivot (1,0), the result is (-10,-20).
        /// </summary>
        private void SetActualPositionOffset()
        {
            this.actualPositionOffset.x = Mathf.Lerp(this.positionOffset.x, -this.positionOffset.x, this.targetPivot.x);
            this.actualPositionOffset.y = Mathf.Lerp(-this.positionOffset.y, this.positionOffset.y, this.targetPivot.y);
        }

        /// <summary>
        /// Computes the range of anchoredPosition that keeps the whole panel inside the parent with
        /// an 8-unit border, from the parent size, the anchors and the pivot. Example: parent
        /// 1920x1080, anchors at top-left (0,1), panel 512x300, pivot (0,1). This gives x in [8,
        /// 1400] and y in [-772, -8].
        /// </summary>
        private Vector2 EnsureOnScreen(RectTransform parent, RectTransform rect, Vector3 position)
        {
            const float border = 8.0f;

            var parentWidth = parent.rect.width;
            var parentHeight = parent.rect.height;
            var width = rt.rect.width;
            var height = rt.rect.height;

            float pMinX = -(parentWidth * rect.anchorMin.x) + width * rect.pivot.x + border;
            float pMinY = -(parentHeight * rect.anchorMin.y) + height * rect.pivot.y + border;

            float pMaxX = parentWidth * (1.0f - rect.anchorMax.x) - width * (1.0f - rect.pivot.x) - border;
            float pMaxY = parentHeight * (1.0f - rect.anchorMax.y) - height * (1.0f - rect.pivot.y) - border;

            // The minimum bound is tested first, and the maximum only when the position is not
            // below the minimum.
            Vector2 screenPos = position;

            if (screenPos.x < pMinX)
            {
                screenPos.x = pMinX;
            } 
            else if (screenPos.x > pMaxX)
            {
                screenPos.x = pMaxX;
            }

            if (screenPos.y < pMinY)
            {
                screenPos.y = pMinY;
            }
            else if (screenPos.y > pMaxY)
            {
                screenPos.y = pMaxY;
            }

            return screenPos;
        }

        private Vector2 ConvertScreenPointToAnchored(Camera cam, Vector2 screenPoint)
        {
            Vector2 localPoint;
            // The screen point is turned into a point local to the container, measured from the
            // container's pivot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(container, screenPoint, cam, out localPoint);

            return ConvertLocalToAnchored(localPoint);
        }

        /// <summary>
        /// Example: a container 1920x1080 with pivot (0.5,0.5) maps local (0,0) to (960,-540). This
        /// is the anchoredPosition of a child anchored at the container's top-left.
        /// </summary>
        private Vector2 ConvertLocalToAnchored(Vector2 local)
        {
            Vector2 anchored = local;
            anchored.x += this.container.rect.width * this.container.pivot.x;
            anchored.y -= this.container.rect.height * this.container.pivot.y;

            return anchored;
        }
    }
}
