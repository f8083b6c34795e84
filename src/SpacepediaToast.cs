/*
 * Shows a toast announcing newly unlocked Spacepedia articles. Callers queue article IDs with
 * AddArticles and then call Play, which picks the single or multi header by count, fills in the
 * localised title and starts OpenNextRoutine. That coroutine waits until the solar system scene is
 * current and nothing else is on screen. It then builds one DOTween sequence: TweenIn, a hold of
 * timeOnScreen, then TweenOut. Starting a new toast kills the running sequence and pending
 * coroutine and resets visuals through SetAnimationDefaults.
 */
using Valrovel.Spacepedia;
using Valrovel.Tutorial.Popups;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpacepediaToast : Valrovel.View.AstroPopupElement
{
    [HideInInspector] public SpacepediaManager spacepediaManager;

    [Header("Text")]
    [SerializeField] AutoLocalise headerText;
    [SerializeField] AutoLocalise headerMultiText;
    [SerializeField] LocalisationVariables multiVariables;
    /// <summary>
    /// Keys are lowercased article IDs, so lookups in the Play paths ignore case.
    /// </summary>
    readonly Dictionary<string, string> IDLookup = new Dictionary<string, string>();
    const string ArticleLocalisationTag = ("Article_{0}_{1}");


    [Header("Sizing")]
    [SerializeField] LayoutGroup layoutGroup;
    [SerializeField] UIContentFitterConstrained contentFitter;

    [Header("Time On Screen")]
    [SerializeField] float timeOnScreen = 5f;

    [Header("Animation Defaults")]
    [SerializeField] Vector2 startPosition = new Vector2(0f, -128f);

    [Header("Animate In")]
    [SerializeField] RectTransform rectIcon;
    [SerializeField] CanvasGroup cgIcon;
    [SerializeField] GameObject pulseParent;

    [Space]
    [SerializeField] Vector3 scaleIconStart;
    [SerializeField] Vector3 scaleIconEnd;
    [SerializeField] float scaleIconTime;

    [Space]
    [SerializeField] float fadeIconStart;
    [SerializeField] float fadeIconEnd;
    [SerializeField] float fadeIconTime;

    [Space]
    [SerializeField] float delayTime;

    [Space]
    [SerializeField] RectTransform rectContent;
    [SerializeField] CanvasGroup cgContent;

    [Space]
    [SerializeField] float contentWidthStart;
    [SerializeField] float contentInTime;

    [Space]
    [SerializeField] TextMeshProUGUI textHeader;
    [SerializeField] Color textFadeStart;
    [SerializeField] Color textFadeEnd;
    [SerializeField] float textFadeTime;

    [Header("Animation Out")]
    [SerializeField] float moveOutOffset;
    [SerializeField] float moveOutTime;
    [SerializeField] float moveOutFadeTime;

    [Header("Pulse")]
    [SerializeField] ImageInstancedMaterial pulseRing1;
    [SerializeField] ImageInstancedMaterial pulseRing2;
    [SerializeField] float pulseTime;
    [SerializeField] float pulseRing2TimeOffset;
    [SerializeField] float pulseLoopDelay;

    int m_pulseAnimationID = Shader.PropertyToID("_AnimationProgress");
    int m_pulseOffset = Shader.PropertyToID("_AnimationOffset");

    /// <summary>
    /// The setter pushes progress to both pulse materials, which CacheMaterialReferences must have
    /// filled first.
    /// </summary>
    float PulseAnimationProgress
    {
        get { return m_pulseProgress; }
        set {
                m_pulseProgress = value;
                m_matPulse1.SetFloat(m_pulseAnimationID, m_pulseProgress);
                m_matPulse2.SetFloat(m_pulseAnimationID, m_pulseProgress);
        }
    }
    float m_pulseProgress;

    Material m_matPulse1;
    Material m_matPulse2;

    /// <summary>
    /// Ordered and free of duplicates. Only the first ID is named in the header; the count selects
    /// the multi text.
    /// </summary>
    readonly List<string> articlesToDisplay = new List<string>();

    /// <summary>
    /// The whole in, hold and out sequence, killed when another toast starts.
    /// </summary>
    Tween tweenCurrent;
    Tween tweenPulse;

    /// <summary>
    /// Pending wait coroutine, set to null once the sequence is built.
    /// </summary>
    IEnumerator routine;

    public override void AstroInitialise(Valrovel.View.Controller astroController)
    {
        base.AstroInitialise(astroController);

        SetAnimationDefaults();

        if (!spacepediaManager)
        {
            spacepediaManager = SpacepediaManager.instance;
        }

        // If two articles share an ID ignoring case, the first one wins.
        foreach (Article article in spacepediaManager.Articles)
        {
            if (!IDLookup.ContainsKey(article.ID.ToLowerInvariant()))
            {
                IDLookup.Add(article.ID.ToLowerInvariant(), article.TitleTag());
            }
        }
    }

    IEnumerator OpenNextRoutine()
    {
        // Re-checked every frame; the toast waits for as long as any condition holds.
        while (
       controller.popupsActive
       || controller.popupsWaiting
       || HasPendingNotifications()
       || Valrovel.Tutorial.Popups.TutorialPopupManager.IsBlocking()
       || Valrovel.View.Blackout.instance.TweenIsActive
       || !(astroController.scenes.current is Valrovel.View.SolarSystemScene)
   )
        {
            yield return null;
        }

        Sequence seq = DOTween.Sequence();
        // Runs on unscaled time, so the toast plays even when Time.timeScale is 0.
        seq.SetUpdate(true);

        seq.Append(TweenIn());
        seq.AppendInterval(timeOnScreen);
        seq.Append(TweenOut());

        tweenCurrent = seq;
        // Marks that no wait is pending; from here only tweenCurrent needs killing.
        routine = null;
    }

    static bool HasPendingNotifications()
    {
        // A missing controller, client, agency, simulation or viewer counts as no pending
        // notifications, so it never blocks the toast.
        if (Valrovel.View.Controller.Instance == null || Valrovel.View.Controller.Instance.activeClient == null)
        {
            return false;
        }

        Valrovel.Agency agency = Valrovel.View.Controller.Instance.activeClient.agency;
        Valrovel.View.Simulation simulation = Valrovel.View.Controller.Instance.simulation;
        Valrovel.View.ClientViewer clientViewer = Valrovel.View.Controller.Instance.clientViewer;
        if (agency == null || simulation == null || clientViewer == null)
        {
            return false;
        }

        // A report notification counts only if it belongs to the current turn and is unresolved.
        bool hasPendingReportNotifications = agency.notifications.Any(n => n.turn == simulation.universe.turn && !n.resolved);
        bool hasPendingMissionNotifications = clientViewer.HasMissionNotifications();

        return hasPendingReportNotifications || hasPendingMissionNotifications;
    }

    public void AddArticles(IEnumerable<string> articles)
    {
        foreach (string articleID in articles)
        {
            if (!articlesToDisplay.Contains(articleID))
            {
                articlesToDisplay.Add(articleID);
            }
        }
    }

    public void Play()
    {
        // For example, three queued IDs use the multi header, naming the first article with x = 2.
        switch (articlesToDisplay.Count)
        {
            case 0:
                return;
            case 1:
                PlayToast(articlesToDisplay[0]);
                break;
            default:
                PlayToastMulti(articlesToDisplay[0], articlesToDisplay.Count);
                break;
        }

        // The queue is cleared even when the ID is unknown and nothing plays.
        articlesToDisplay.Clear();
    }

    void PlayToast(string articleID)
    {
        // Stops any running toast or pending wait, so this component shows one toast at a time.
        tweenCurrent?.Kill();
        if (routine != null)
        {
            StopCoroutine(routine);
        }

        SetAnimationDefaults();

        string titleTag;
        // An empty or unknown ID logs an error, leaving visuals at their reset state with nothing
        // scheduled.
        if (!string.IsNullOrEmpty(articleID) && IDLookup.TryGetValue(articleID.ToLowerInvariant(), out titleTag))
        {
            headerText.gameObject.SetActive(true);
            headerMultiText.gameObject.SetActive(false);
            headerText.variables.Set("articleName", Localisation.instance.Localise(titleTag));
            routine = OpenNextRoutine();
            StartCoroutine(routine);
        }
        else
        {
            Debug.LogErrorFormat("Can't play Spacepedia Toast {0}", articleID);
        }
    }

    void PlayToastMulti(string articleID, int unlockedCount)
    {
        tweenCurrent?.Kill();
        if (routine != null)
        {
            StopCoroutine(routine);
        }

        SetAnimationDefaults();

        string titleTag;

        if (!string.IsNullOrEmpty(articleID) && IDLookup.TryGetValue(articleID.ToLowerInvariant(), out titleTag))
        {
            headerMultiText.gameObject.SetActive(true);
            headerText.gameObject.SetActive(false);
            // x is the number of other articles, for example 3 when four were unlocked.
            headerMultiText.variables.Set("articleName", Localisation.instance.Localise(titleTag), "x", unlockedCount - 1);
            routine = OpenNextRoutine();
            StartCoroutine(routine);
        }
        else
        {
            Debug.LogErrorFormat("Can't play Spacepedia Toast Multi {0}", articleID);
        }
    }

    void SetAnimationDefaults()
    {
        rectContent.anchoredPosition = startPosition;
        // Resets the icon scale both through a zero-length tween and directly.
        rectIcon.DOScale(scaleIconStart, 0f);
        rectIcon.localScale = scaleIconStart;
        cgIcon.alpha = fadeIconStart;
        // The content alpha also starts at fadeIconStart.
        cgContent.alpha = fadeIconStart;
        textHeader.color = textFadeStart;
        // Caps the fitter width at the layout group's current preferred width.
        contentFitter.MaxWidth = layoutGroup.preferredWidth;
        // The icon ignores parent canvas-group alpha during the intro. TweenOut switches this off
        // so parent fades apply to it again.
        cgIcon.ignoreParentGroups = true;
        pulseParent.SetActive(false);
    }

    [ContextMenu("Tween In")]
    public Sequence TweenIn()
    {
        tweenPulse?.Kill();

        Sequence seq = DOTween.Sequence();
        // Scale and fade start together at 0. At scaleIconTime the rings appear and pulse, and
        // they hide pulseTime after the longer of the two tweens ends; the header colour fade
        // follows. For example, with scale 0.3, fade 0.5 and pulse 1, the rings show from 0.3 to
        // 1.5 s, then the text fades.
        seq
            .Join(rectIcon.DOScale(scaleIconEnd, scaleIconTime).SetEase(Ease.OutQuad))
            .Join(cgIcon.DOFade(fadeIconEnd, fadeIconTime).SetEase(Ease.OutQuad))
            .InsertCallback(scaleIconTime, () => { pulseParent.SetActive(true); TweenPulse(); })
            .AppendInterval(pulseTime)
            .AppendCallback(() => pulseParent.SetActive(false))
            .Append(textHeader.DOColor(textFadeEnd, textFadeTime))
            ;

        return seq;
    }

    [ContextMenu("Tween Out")]
    public Sequence TweenOut()
    {
        // These assignments run when the sequence is built. In OpenNextRoutine that is before
        // TweenIn plays, and the move target uses the content's y at that moment.
        cgContent.alpha = 1f;
        cgIcon.ignoreParentGroups = false;
        Sequence seq = DOTween.Sequence();
        seq.Join(rectContent.DOLocalMoveY(rectContent.localPosition.y + moveOutOffset, moveOutTime).SetEase(Ease.InQuad));
        // The fade starts a third of the way into the move, for example at 0.198 s when
        // moveOutTime is 0.6.
        seq.Insert(moveOutTime * 0.33f, cgContent.DOFade(0f, moveOutFadeTime));
        return seq;
    }

    void TweenPulse()
    {
        // Materials are cached on the first pulse.
        if (!m_matPulse1 || !m_matPulse2)
        {
            CacheMaterialReferences();
        }

        tweenPulse?.Kill();

        // Each pulse resets progress to 0, then tweens it to 1 over pulseTime.
        Sequence seq = DOTween.Sequence().PrependCallback(() => PulseAnimationProgress = 0f);
        seq.Join(DOTween.To(() => PulseAnimationProgress, x => PulseAnimationProgress = x, 1f, pulseTime));

        tweenPulse = seq;
    }

    void CacheMaterialReferences()
    {
        m_matPulse1 = pulseRing1.CustomMaterial;
        m_matPulse2 = pulseRing2.CustomMaterial;
        m_matPulse1.SetFloat(m_pulseOffset, 0f);
        // Both rings share one progress value, but the second ring's shader offset staggers it.
        m_matPulse2.SetFloat(m_pulseOffset, pulseRing2TimeOffset);
    }

    [ContextMenu("Test Pivot")]
    public void TestPivot()
    {
        SetPivot(rectContent, new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Changes the pivot without moving the rect on screen by shifting position by the pivot change
    /// times the rect size, in world space. For example, a 200×100 rect going from pivot (0,0) to
    /// (0.5,0.5) moves by (100,50) in local units.
    /// </summary>
    static void SetPivot(RectTransform target, Vector2 pivot)
    {
        Vector2 deltaPivot = pivot - target.pivot;
        deltaPivot.Scale(target.rect.size);
        Vector3 deltaPosition = target.position + target.TransformVector(deltaPivot);
        target.pivot = pivot;
        target.position = deltaPosition;
    }
}
