/*
 * Drives a horizontal bar split into four outcome bands (critical, warning, neutral, positive)
 * whose widths come from percentage chances. Setup applies new chances at once, while TweenSetup
 * animates the shader range floats, the band anchors and the shown percentages from their current
 * values, then refreshes the tooltips when it finishes. ConvertChancesToRange turns the chances
 * into cumulative 0–1 boundaries that are shared by the materials, the anchors and the roll curve
 * choice. So it must run after SetOutcomeChances and before any of those readers.
 * TweenReliabilityRoll then slides a marker to roll/100, with an ease and duration picked by the
 * band the roll lands in.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Valrovel.View;

public class ReliabilityBar : MonoBehaviour
{
    // ROLL OBJECT
    [Header("Roll Object")]
    [SerializeField] private RectTransform rollObjectRt;
    [SerializeField] private CanvasGroup rollObjectCg;
    [SerializeField] private AutoVariables textRoll;


    // ROLL ANIMATIONS
    [Header("Roll Animations"), SerializeField] private AnimationCurve m_criticalCurve;
    [SerializeField] private float m_timeCritical;

    [Space, SerializeField] private AnimationCurve m_warningCurve;
    [SerializeField] private float m_timeWarning;

    [Space, SerializeField] private AnimationCurve m_neutralCurve;
    [SerializeField] private float m_timeNeutral;

    [Space, SerializeField] private AnimationCurve m_positiveCurve;
    [SerializeField] private float m_timePositive;


    // RANGE BOUNDARIES
    [Header("Range Boundaries"), SerializeField] private CanvasGroup boundaryCg;

    [Space, SerializeField] private CanvasGroup rangeParentCg;

    [Space, SerializeField] private RectTransform criticalRangeRt;
    [SerializeField] private AutoVariables textCriticalRange;
    [SerializeField] private TextMeshProUGUI tmpCriticalRange;

    [Space, SerializeField] private RectTransform warningRangeRt;
    [SerializeField] private CanvasGroup warningRangeCg;
    [SerializeField] private AutoVariables textWarningRange;
    [SerializeField] private TextMeshProUGUI tmpWarningRange;

    [Space, SerializeField] private RectTransform neutralRangeRt;
    [SerializeField] private CanvasGroup neutralRangeCg;
    [SerializeField] private AutoVariables textNeutralRange;
    [SerializeField] private TextMeshProUGUI tmpNeutralRange;

    [Space, SerializeField] private RectTransform positiveRangeRt;
    [SerializeField] private AutoVariables textPositiveRange;
    [SerializeField] private TextMeshProUGUI tmpPositiveRange;



    // DATA SETTERS
    [Header("Tooltip Data Setters")]

    [SerializeField] private LaunchEventChanceDataSetter criticalChanceData;

    [SerializeField]  private LaunchEventChanceDataSetter warningChanceData;

    [SerializeField] private LaunchEventChanceDataSetter neutralChanceData;

    [SerializeField] private LaunchEventChanceDataSetter positiveChanceData;

    // ANIMATED MATERIAL
    [Header("Animated Materials")]
    [SerializeField] private Image[] m_materials;
    [Space, SerializeField] private float m_animateRangeTime = 0.5f;

    /// <summary>
    /// Chances are percentages (0–100) as passed in; each *Animated twin holds the value currently
    /// shown while a tween runs.
    /// </summary>
    private int m_criticalChance;
    private int m_criticalChanceAnimated;

    private int m_warningChance;
    private int m_warningChanceAnimated;

    private int m_neutralChance;
    private int m_neutralChanceAnimated;

    private int m_positiveChance;
    private int m_positiveChanceAnimated;


    /// <summary>
    /// Cumulative boundaries on a 0–1 scale: each field is where its band starts. The critical band
    /// starts at the left edge, so m_rangeCritical is left at its default of 0.
    /// </summary>
    private float m_rangeCritical;
    private float m_rangeCriticalAnimated;

    private float m_rangeWarning;
    private float m_rangeWarningAnimated;

    private float m_rangeNeutral;
    private float m_rangeNeutralAnimated;

    private float m_rangePositive;
    private float m_rangePositiveAnimated;

    /// <summary>
    /// Mirrors the shader flag, and SetRangeBoundaryAnchors also uses it to show or hide the
    /// warning band object.
    /// </summary>
    private bool m_use4thValue = false;

    private int m_rollResult;
    private int m_rollResultAnimated;

    // Material keys
    private int spRangeCritical = Shader.PropertyToID("_Range1");
    private int spRangeWarning = Shader.PropertyToID("_Range2");
    private int spRangeNeutral = Shader.PropertyToID("_Range3");
    private int spRangePositive = Shader.PropertyToID("_Range4");
    private int spUse4thRange = Shader.PropertyToID("_Use4thRange");


    /// <summary>
    /// These setters only store the value; AnimateRefreshMaterials pushes the values to the
    /// materials from the tween's update callback.
    /// </summary>
    private float CriticalRangeAnimated
    {
        get => m_rangeCriticalAnimated;
        set
        {
            m_rangeCriticalAnimated = value;
        }
    }
    private float WarningRangeAnimated
    {
        get => m_rangeWarningAnimated;
        set
        {
            m_rangeWarningAnimated = value;
        }
    }
    private float NeutralRangeAnimated
    {
        get => m_rangeNeutralAnimated;
        set
        {
            m_rangeNeutralAnimated = value;
        }
    }
    private float PositiveRangeAnimated
    {
        get => m_rangePositiveAnimated;
        set
        {
            m_rangePositiveAnimated = value;
        }
    }

    /// <summary>
    /// Setting this writes 1 or 0 to every image's material as well as storing the flag.
    /// </summary>
    private bool Use4thRange
    {
        get => m_use4thValue;
        set
        {
            m_use4thValue = value;
            foreach (Image i in m_materials)
            {
                i.material.SetFloat(spUse4thRange, m_use4thValue ? 1 : 0);
            }
        }
    }

    /// <summary>
    /// Each setter writes the value into its label's "result" variable, so the text follows an int
    /// tween frame by frame.
    /// </summary>
    private int CriticalChanceAnimated
    {
        get => m_criticalChanceAnimated;
        set
        {
            m_criticalChanceAnimated = value;
            textCriticalRange.variables.Set("result", m_criticalChanceAnimated);
        }
    }
    private int WarningChanceAnimated
    {
        get => m_warningChanceAnimated;
        set
        {
            m_warningChanceAnimated = value;
            textWarningRange.variables.Set("result", m_warningChanceAnimated);
        }
    }
    private int NeutralChanceAnimated
    {
        get => m_neutralChanceAnimated;
        set
        {
            m_neutralChanceAnimated = value;
            textNeutralRange.variables.Set("result", NeutralChanceAnimated);
        }
    }
    private int PositiveChanceAnimated
    {
        get => m_positiveChanceAnimated;
        set
        {
            m_positiveChanceAnimated = value;
            textPositiveRange.variables.Set("result", m_positiveChanceAnimated);
        }
    }
    private int RollResultAnimated
    {
        get => m_rollResultAnimated;
        set
        {
            m_rollResultAnimated = value;
            textRoll.variables.Set("result", m_rollResultAnimated);
        }
    }

    /// <summary>
    /// ConvertChancesToRange must come before RefreshMaterials and SetRangeBoundaryAnchors because
    /// both read the boundaries. The roll marker is hidden and its counter reset until a roll is
    /// tweened.
    /// </summary>
    public void Setup(int _criticalChance, int _warningChance, int _neutralChance, int _positiveChance, bool _use4thRange = true,
        bool isSoundingRocket = false)
    {
        Use4thRange = _use4thRange;
        SetOutcomeChances(_criticalChance, _warningChance, _neutralChance, _positiveChance);

        RefreshLaunchEventTooltipData(_criticalChance, _warningChance, _neutralChance, _positiveChance, isSoundingRocket);
        ConvertChancesToRange();
        RefreshMaterials();
        SetRangeBoundaryAnchors();

        rollObjectCg.alpha = 0;
        RollResultAnimated = 0;
    }

    /// <summary>
    /// SetDefaultForAnimatedMaterialRefresh runs first so that the animated fields hold the old
    /// boundaries before ConvertChancesToRange overwrites them, which makes the material tween
    /// start from the previous layout. Tooltip data changes only when the whole sequence completes.
    /// </summary>
    public Tween TweenSetup(int _criticalChance, int _warningChance, int _neutralChance, int _positiveChance,
        float _time = 0.5f, bool _use4thRange = true, bool isSoundingRocket = false)
    {
        SetDefaultForAnimatedMaterialRefresh();
        Use4thRange = _use4thRange;
        SetOutcomeChances(_criticalChance, _warningChance, _neutralChance, _positiveChance, isSoundingRocket);
        ConvertChancesToRange();

        Sequence s = DOTween.Sequence();
        s.Join(TweenMaterials(_time));
        s.Join(TweenRangeBoundaryAnchors(_time));
        s.onComplete += () =>
        {
            RefreshLaunchEventTooltipData(_criticalChance, _warningChance, _neutralChance, _positiveChance, isSoundingRocket);
        };

        return s;
    }

    /// <summary>
    /// Animates the roll slider
    /// </summary>
    public Tween TweenReliabilityRoll(int roll)
    {
        Sequence s = DOTween.Sequence();

        // The roll is a percentage; a roll of 37 becomes 0.37, which is compared against the 0–1
        // boundaries to choose the curve and time.
        this.m_rollResult = roll;
        float outcome = this.m_rollResult / 100f;

        float time;
        AnimationCurve curve = GetRollTweenAnimationCurve(out time, outcome);

        s.Join(TweenReliabilityRoll(time, curve));

        return s;
    }

    public void ShowRanges(bool show)
    {
        // Only the warning and neutral labels are faded, and each shows only if its band is wide
        // enough for the text plus the margin.
        float warningAlpha = show && CheckLayoutFitsInParent(tmpWarningRange, warningRangeRt) ? 1 : 0;
        float neutralAlpha = show && CheckLayoutFitsInParent(tmpNeutralRange, neutralRangeRt) ? 1 : 0;

        tmpWarningRange.DOFade(warningAlpha, 0);
        tmpNeutralRange.DOFade(neutralAlpha, 0);
    }

    public Tween TweenShowRanges(bool show, float _time = 0.5f)
    {
        // Group alpha starts at the opposite of the requested state and fades to 1, while the
        // text itself fades to the target, so the texts decide what shows.
        float defAlpha = show ? 0 : 1;
        float warningAlpha = show && CheckLayoutFitsInParent(tmpWarningRange, warningRangeRt) ? 1 : 0;
        float neutralAlpha = show && CheckLayoutFitsInParent(tmpNeutralRange, neutralRangeRt) ? 1 : 0;

        warningRangeCg.alpha = defAlpha;
        neutralRangeCg.alpha = defAlpha;

        Sequence s = DOTween.Sequence();
        s.Join(tmpWarningRange.DOFade(warningAlpha, _time))
        .Join(warningRangeCg.DOFade(1, _time))
        .Join(neutralRangeCg.DOFade(1, _time))
        .Join(tmpNeutralRange.DOFade(neutralAlpha, _time)); 
        
        return s;
    }

    /// <summary>
    /// Each band's tooltip gets its own chance, and every setter receives the same isSoundingRocket
    /// flag.
    /// </summary>
    public void RefreshLaunchEventTooltipData(int critical, int warning, int neutral, int positive, bool isSoundingRocket)
    {
        criticalChanceData.Set(critical, isSoundingRocket);
        warningChanceData.Set(warning, isSoundingRocket);
        neutralChanceData.Set(neutral, isSoundingRocket);
        positiveChanceData.Set(positive, isSoundingRocket);
    }

    /// <summary>
    /// Critical and positive texts are switched directly, while the warning and neutral texts are
    /// covered by the range parent group.
    /// </summary>
    public void SetTooltipRaycastersActive(bool enable)
    {
        rangeParentCg.interactable = enable;
        rangeParentCg.blocksRaycasts = enable;

        tmpCriticalRange.raycastTarget = enable;
        tmpPositiveRange.raycastTarget = enable;
    }

    private void SetOutcomeChances(int _criticalChance, int _warningChance, int _neutralChance, int _positiveChance, bool _use4thRange = true)
    {
        m_criticalChance = _criticalChance;
        m_warningChance = _warningChance;
        m_neutralChance = _neutralChance;
        m_positiveChance = _positiveChance;
    }

    /// <summary>
    /// Example: critical 10, warning 20, neutral 30 gives m_rangeWarning 0.1, m_rangeNeutral 0.3
    /// and m_rangePositive 0.6. The positive band then runs to 1, so the positive chance is not
    /// read here, and the band widths match the chances only when all four sum to 100.
    /// </summary>
    private void ConvertChancesToRange()
    {
        float lastValue;

        m_rangeWarning = lastValue = (m_criticalChance / 100f);
        m_rangeNeutral = lastValue = (lastValue) + (m_warningChance / 100f);

        m_rangePositive = lastValue = (lastValue) + (m_neutralChance / 100f);
    }

    private void RefreshMaterials()
    {
        foreach (Image i in m_materials)
        {
            Material m = i.material;
            m.SetFloat(spRangeCritical, m_rangeCritical);
            m.SetFloat(spRangeWarning, m_rangeWarning);
            m.SetFloat(spRangeNeutral, m_rangeNeutral);
            m.SetFloat(spRangePositive, m_rangePositive);
        }

    }

    /// <summary>
    /// Copies the current boundaries into the animated fields, which are the starting points for
    /// TweenMaterials.
    /// </summary>
    private void SetDefaultForAnimatedMaterialRefresh()
    {
        CriticalRangeAnimated = m_rangeCritical;
        WarningRangeAnimated = m_rangeWarning;
        NeutralRangeAnimated = m_rangeNeutral;
        PositiveRangeAnimated = m_rangePositive;
    }
    /// <summary>
    /// Reads the animated fields rather than the targets, so it shows the in-between state of a
    /// running tween.
    /// </summary>
    private void AnimateRefreshMaterials()
    {
        foreach (Image i in m_materials)
        {
            Material m = i.material;
            m.SetFloat(spRangeCritical, CriticalRangeAnimated);
            m.SetFloat(spRangeWarning, WarningRangeAnimated);
            m.SetFloat(spRangeNeutral, NeutralRangeAnimated);
            m.SetFloat(spRangePositive, PositiveRangeAnimated);
        }
    }

    /// <summary>
    /// Snaps the bands edge to edge in the same order as the boundaries, from 0 to m_rangeWarning,
    /// then to m_rangeNeutral, then to m_rangePositive, then to 1. Labels are set straight to the
    /// target percentages.
    /// </summary>
    private void SetRangeBoundaryAnchors()
    {
        boundaryCg.alpha = 1;
        warningRangeRt.gameObject.SetActive(m_use4thValue);
        criticalRangeRt.anchorMin = new Vector2(0, 0);
        criticalRangeRt.anchorMax = new Vector2(m_rangeWarning, 1);

        warningRangeRt.anchorMin = new Vector2(m_rangeWarning, 0);
        warningRangeRt.anchorMax = new Vector2(m_rangeNeutral, 1);

        neutralRangeRt.anchorMin = new Vector2(m_rangeNeutral, 0);
        neutralRangeRt.anchorMax = new Vector2(m_rangePositive, 1);

        positiveRangeRt.anchorMin = new Vector2(m_rangePositive, 0);
        positiveRangeRt.anchorMax = new Vector2(1, 1);

        textCriticalRange.variables.Set("result", m_criticalChance);
        textWarningRange.variables.Set("result", m_warningChance);
        textNeutralRange.variables.Set("result", m_neutralChance);
        textPositiveRange.variables.Set("result", m_positiveChance);
    }

    /// <summary>
    /// Insert at time 0 followed by Joins makes all four tweens run in parallel. The onUpdate
    /// callback pushes the values to the materials each frame, because the tweens only write
    /// fields.
    /// </summary>
    private Tween TweenMaterials(float _time)
    {
        Sequence s = DOTween.Sequence();
        s.Insert(0, DOTween.To(() => CriticalRangeAnimated, x => CriticalRangeAnimated = x, m_rangeCritical, _time));
        s.Join(DOTween.To(() => WarningRangeAnimated, x => WarningRangeAnimated = x, m_rangeWarning, _time));
        s.Join(DOTween.To(() => NeutralRangeAnimated, x => NeutralRangeAnimated = x, m_rangeNeutral, _time));
        s.Join(DOTween.To(() => PositiveRangeAnimated, x => PositiveRangeAnimated = x, m_rangePositive, _time));
        s.onUpdate += () =>
        {
            AnimateRefreshMaterials();
        };

        return s;
    }

    /// <summary>
    /// Anchor the range boundaries to the presentation slider.
    /// The slider only goes from 0-1
    /// 
    /// Animating the properties (between  0% and 100%) anchors passed to the shader to show
    /// the boundary.
    /// </summary>
    private Tween TweenRangeBoundaryAnchors(float _time)
    {
        Sequence s = DOTween.Sequence();

        // RANGE CRITICAL
        s.Join(criticalRangeRt.DOAnchorMin(new Vector2(0, 0), _time));
        s.Join(criticalRangeRt.DOAnchorMax(new Vector2(m_rangeWarning, 1), _time));

        // RANGE WARNING
        s.Join(warningRangeRt.DOAnchorMin(new Vector2(m_rangeWarning, 0), _time));
        s.Join(warningRangeRt.DOAnchorMax(new Vector2(m_rangeNeutral, 1), _time));

        // RANGE NEUTRAL
        s.Join(neutralRangeRt.DOAnchorMin(new Vector2(m_rangeNeutral, 0), _time));
        s.Join(neutralRangeRt.DOAnchorMax(new Vector2(m_rangePositive, 1), _time));

        // RANGE POSITIVE
        s.Join(positiveRangeRt.DOAnchorMin(new Vector2(m_rangePositive, 0), _time));
        s.Join(positiveRangeRt.DOAnchorMax(new Vector2(1, 1), _time));


        // The counters move from the values currently shown to the new chances, over the same time
        // as the anchors.
        s.Join(DOTween.To(() => CriticalChanceAnimated, x => CriticalChanceAnimated = x, m_criticalChance, _time));
        s.Join(DOTween.To(() => WarningChanceAnimated, x => WarningChanceAnimated = x, m_warningChance, _time));
        s.Join(DOTween.To(() => NeutralChanceAnimated, x => NeutralChanceAnimated = x, m_neutralChance, _time));
        s.Join(DOTween.To(() => PositiveChanceAnimated, x => PositiveChanceAnimated = x, m_positiveChance, _time));


        // Text raycasting stays off for the whole tween and is restored in onComplete.
        s.onPlay += () =>
        {
            // we need to hide the text raycasters during the tween. as the texts grow larger than their
            // parents and raycasting will become strange
            SetTooltipRaycastersActive(false);
        };

        // Band widths change while the anchors move, so whether a label fits is rechecked every
        // frame; each group is shown fully or hidden, with no partial fade.
        s.onUpdate += () =>
        {
            // transparency
            bool neutralFits = CheckLayoutFitsInParent(tmpNeutralRange, neutralRangeRt);
            bool warningFits = CheckLayoutFitsInParent(tmpWarningRange, warningRangeRt);

            warningRangeCg.alpha = warningFits ? 1 : 0;
            neutralRangeCg.alpha = neutralFits ? 1 : 0;
        };

        s.onComplete += () =>
        {
            SetTooltipRaycastersActive(true);

        };
        return s;
    }


    /// <summary>
    /// Example: a band 120 wide with text whose preferred width is 110 gives 120 &gt;= 118, so the
    /// text fits; at a preferred width of 115 it would not.
    /// </summary>
    private bool CheckLayoutFitsInParent(ILayoutElement layoutElement, RectTransform parent, float margin = 8)
    {
        return parent.rect.width >= layoutElement.preferredWidth + margin;
    }


    /// <summary>
    /// The comparisons are strict, so a roll on a boundary belongs to the upper band. With
    /// boundaries 0.1, 0.3 and 0.6, a roll of 0.25 gets the warning curve, 0.3 gets neutral and 0.6
    /// gets positive.
    /// </summary>
    private AnimationCurve GetRollTweenAnimationCurve(out float _time, float _roll)
    {
        AnimationCurve curve = m_neutralCurve;
        _time = m_timeNeutral;

        if (_roll < m_rangeWarning)
        {
            curve = m_criticalCurve;
            _time = m_timeCritical;
        }
        else if (_roll < m_rangeNeutral)
        {
            curve = m_warningCurve;
            _time = m_timeWarning;
        }
        else if (_roll < m_rangePositive)
        {
            curve = m_neutralCurve;
            _time = m_timeNeutral;
        }
        else if (_roll >= m_rangePositive)
        {
            curve = m_positiveCurve;
            _time = m_timePositive;
        }

        return curve;
    }

    /// <summary>
    /// Timeline: the boundaries fade out during 0–0.25 s, the marker fades in during 0.25–0.5 s,
    /// and after a 0.25 s pause the marker slides from the left edge to f over _time. The roll
    /// curve serves as the ease for the slide and for the counter alike.
    /// </summary>
    private Tween TweenReliabilityRoll(float _time, AnimationCurve _animationCurve)
    {
        Sequence s = DOTween.Sequence();

        float f = this.m_rollResult / 100f;
        // This writes the field and not the property, so the roll label keeps its old text until
        // the counter tween starts writing it.
        m_rollResultAnimated = 0;
        boundaryCg.alpha = 1;
        rollObjectRt.anchorMin = new Vector2(0, 0);
        rollObjectRt.anchorMax = new Vector2(0, 1);
        rollObjectCg.alpha = 0;

        s.Join(boundaryCg.DOFade(0, 0.25f));
        // Append places the fade after everything already in the sequence, so the marker appears
        // only once the boundaries have faded.
        s.Append(rollObjectCg.DOFade(1, 0.25f));
        s.AppendInterval(0.25f);

        s.Append(rollObjectRt.DOAnchorMin(new Vector2(f, 0), _time).SetEase(_animationCurve));
        s.Join(rollObjectRt.DOAnchorMax(new Vector2(f, 1), _time).SetEase(_animationCurve));

        s.Join(DOTween.To(() => RollResultAnimated, x => RollResultAnimated = x, m_rollResult, _time).SetEase(_animationCurve));

        return s;
    }

}
