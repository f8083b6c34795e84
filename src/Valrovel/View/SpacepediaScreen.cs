/*
 * Drives the Spacepedia screen: it groups articles by category, fills pooled category widgets, and
 * moves between three modes, which are browsing the list, reading one article, and a bare viewing
 * mode with the panels hidden. AstroInitialise must run first, because it builds the pooler, binds
 * the input actions for each mode and caches the header and footer that every mode tween fades.
 * SetupSpacepedia then rebuilds the article map and category widgets and enters a starting mode.
 * Back and ToggleUI step between modes, and Back from browsing leaves through ExitSpacepedia. A
 * random article that has a model is offered on a button and shown in the 3D scene, and space
 * articles switch the scene to the planet preview.
 */
using Valrovel.Spacepedia;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Valrovel.Spacepedia.Article;

namespace Valrovel.View
{
    public class SpacepediaScreen : AstroViewElement, IHeaderData, IFooterData
    {
        /// <summary>
        /// Each mode decides which input actions are live, where the scene cameras sit on screen,
        /// and which canvas groups are faded in and accept input.
        /// </summary>
        public enum Mode
        {
            BrowseArticles,
            ReadArticle,
            Viewing
        }
        private Mode previousMode;

        [HideInInspector]
        public SpacepediaManager spacepediaManager;

        [Header("Content")]
        [SerializeField]
        private CanvasGroup contentCg;

        [Header("Hide Elements")]
        [SerializeField]
        private CanvasGroup articleList;
        [SerializeField]
        private CanvasGroup articlePanel;

        [Header("Buttons")]
        [SerializeField]
        private Button toggleUIButton;
        [SerializeField]
        private CanvasGroup toggleUIButtonCg;
        [SerializeField]
        private AutoLocalise toggleUIText;

        [HideInInspector]
        public bool UIVisible = true;

        [Space]
        public Button DeployPayloadButton;
        [SerializeField]
        private CanvasGroup deployButtonCg;
        [SerializeField]
        private AutoLocalise deployButtonText;

        [Header("Lists")]
        [SerializeField]
        private SpacepediaEntryCategory categoryTemplate;
        [SerializeField]
        private Transform categoryParent;

        [Header("Article Viewer")]
        [SerializeField]
        public SpacepediaArticleViewer articleViewer;

        [Header("Footer")]
        [SerializeField]
        private Button markAllReadButton;

        [Header("Random Article")]
        [SerializeField]
        private Button buttonRandomArticle;
        [SerializeField]
        private AutoLocalise textRandomArticle;

        [Header("Controls")]
        [SerializeField]
        private float zoomAmountMouse;
        [SerializeField]
        private float zoomAmountButtons;

        [HideInInspector]
        public bool isViewingModel;
        [HideInInspector]
        public bool isViewingPlanet;
        private bool InPlanetView;

        private Tween activeTween;

        /// <summary>
        /// Rebuilt on every SetupSpacepedia call from the manager's article list. Each category key
        /// holds its articles once, in the order the manager lists them.
        /// </summary>
        private Dictionary<Article.Category, List<Article>> articles = new Dictionary<Article.Category, List<Article>>();

        public SpacepediaState spacepediaState => astroController.spacepedia;

        public SpacepediaScene spacepediaScene => astroController.scenes.GetController<SpacepediaScene>();

        public PlanetPreviewScene planetPreviewScene => astroController.scenes.GetController<PlanetPreviewScene>();

        /// <summary>
        /// Every category widget that has been set up. It is only ever added to, and unreadArticles
        /// and SuggestRandomArticle both scan it.
        /// </summary>
        private List<SpacepediaEntryCategory> entryCategories = new List<SpacepediaEntryCategory>();

        private MonoBehaviourPooler<Article.Category, SpacepediaEntryCategory> categoryPooler;

        private PersistentHeader header;
        private PersistentFooter footer;
        /// <summary>
        /// Callback passed to SetupSpacepedia and invoked by ExitSpacepedia once the blackout has
        /// faded back out.
        /// </summary>
        private Action onBack;

        /// <summary>
        /// Returns true at the first tracked category that reports unread content. With no
        /// categories it returns false, which leaves the mark-all-read button disabled.
        /// </summary>
        public bool unreadArticles()
        {
            foreach (SpacepediaEntryCategory category in entryCategories)
            {
                if (!category.CategoryRead())
                {
                    return true;
                }
            }
            return false;
        }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // Runs once here, before any category list is built by SetupSpacepedia.
            ViewData.TryUnlockSpacepediaArticles();

            // Each widget the pooler creates is initialised once when it is made. The template
            // itself is then hidden so that only pooled copies appear in the list.
            categoryPooler = new MonoBehaviourPooler<Article.Category, SpacepediaEntryCategory>(categoryTemplate, categoryParent,
                delegate (Article.Category _, SpacepediaEntryCategory instance)
                {
                    instance.Initialise();

                }, null);
            categoryTemplate.gameObject.SetActive(false);

            // Cancel button navigation
            SetAction(UIAction.Navigate_Cancel, CloseCategories,
                Mode.BrowseArticles);

            // Mark entries read
            SetAction(UIAction.Mark_Entries_Read, delegate { InvokeIfEnabled(markAllReadButton, true); }, Mode.BrowseArticles);

            // Toggling UI
            SetAction(UIAction.Navigate_Additional_Action_1, delegate { InvokeIfEnabled(toggleUIButton); }, Mode.ReadArticle, Mode.Viewing);

            // Deploying payload
            SetAction(UIAction.Navigate_Additional_Action_2, delegate { InvokeIfEnabled(DeployPayloadButton); }, Mode.ReadArticle, Mode.Viewing);

            // Play\Restart article model audio
            SetAction(UIAction.Navigate_Additional_Action_1, delegate { InvokeIfEnabled(articleViewer.audioPlayButton); }, Mode.ReadArticle);
            SetAction(UIAction.Navigate_Additional_Action_2, delegate { InvokeIfEnabled(articleViewer.audioRestartButton); }, Mode.ReadArticle);

            // Rotating / zooming
            SetAction(UIAction.Camera_Rotate_Left, () => Rotate(-1), Mode.ReadArticle, Mode.Viewing);
            SetAction(UIAction.Camera_Rotate_Right, () => Rotate(1), Mode.ReadArticle, Mode.Viewing);

            // Scroll and held-direction inputs both go through ZoomIfNotOverRaycastableUI, so a
            // mouse wheel over a panel does not zoom the scene.
            SetAction(UIAction.Zoom_In, () => ZoomIfNotOverRaycastableUI(1), UIActionSet.EInput.Scroll_Delta, Mode.ReadArticle, Mode.Viewing);
            SetAction(UIAction.Zoom_Out, () => ZoomIfNotOverRaycastableUI(-1), UIActionSet.EInput.Scroll_Delta, Mode.ReadArticle, Mode.Viewing);
            SetAction(UIAction.Spacepedia_Smooth_Zoom_In, () => ZoomIfNotOverRaycastableUI(1), UIActionSet.EInput.Held_Direction_Positive, Mode.ReadArticle, Mode.Viewing);
            SetAction(UIAction.Spacepedia_Smooth_Zoom_Out, () => ZoomIfNotOverRaycastableUI(-1), UIActionSet.EInput.Held_Direction_Positive, Mode.ReadArticle, Mode.Viewing);

            // In Viewing, cancel brings the panels back through the toggle button instead of
            // leaving the screen.
            SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(toggleUIButton), Mode.Viewing);

            articleViewer.Initialise();

            markAllReadButton.onClick.AddListener(MarkAllRead);

            toggleUIButton.onClick.AddListener(ToggleUI);
            // The deploy button is optional; without it no payload listener is added.
            if (DeployPayloadButton)
            {
                DeployPayloadButton.onClick.AddListener(ToggleDeployPayload);
            }

            // Every mode tween fades the header and footer through these cached references, so no
            // mode may be set up before this initialisation has run.
            CacheHeaderFooterReferences();
        }

        private void CacheHeaderFooterReferences()
        {
            header = ClientViewer.GetViewElement<PersistentHeader>();
            footer = ClientViewer.GetViewElement<PersistentFooter>();
        }

        public void SetupSpacepedia(Action onBack = null, Mode mode = Mode.BrowseArticles)
        {
            this.onBack = onBack;

            // Falls back to the shared manager asset when none was assigned.
            if (!spacepediaManager)
            {
                spacepediaManager = ScriptableObjectSingleton<SpacepediaManager>.instance;
            }

            // Build spacepedia entries from game data
            articles.Clear();
            foreach (Article article in spacepediaManager.Articles)
            {
                AddArticle(article);
            }

            // Create in UI
            categoryPooler.Clear();
            // Categories are ordered by their localised display name and not by enum order. For
            // example, a category whose translated name starts with M comes before one starting
            // with P, so the order can change with the language.
            categoryPooler.SetActive(
                from c in articles.Keys
                orderby ScriptableObjectSingleton<Localisation>.instance.Localise(string.Format("Spacepedia_Category_{0}", c)) ascending
                select c, false);
            // SetupCategory must run on every active widget before SetMarkAllReadButton and
            // SuggestRandomArticle, because both of them read entryCategories.
            categoryPooler.MapActive(SetupCategory);

            // Set scene
            spacepediaScene.SetBlueprintBackgroundIfNotOn();
            SetMarkAllReadButton();

            SuggestRandomArticle();

            // Set mode
            previousMode = mode;
            switch (mode)
            {
                case Mode.BrowseArticles:
                    SetupBrowseArticles();
                    break;
                case Mode.ReadArticle:
                    SetupReadArticle();
                    break;
                case Mode.Viewing:
                    SetupViewing();
                    break;
            }
        }

        private void SetupCategory(Category category, SpacepediaEntryCategory entryCategory)
        {
            // The articles[category] lookup cannot miss, because the active keys were taken from
            // articles itself.
            entryCategory.SetupCategory(category, articles[category]);

            // The list is never cleared, so this check keeps each widget in it once across
            // repeated SetupSpacepedia calls.
            if (!entryCategories.Contains(entryCategory))
            {
                entryCategories.Add(entryCategory);
            }
        }

        private void AddArticle(Article article)
        {
            // Null entries are skipped, and the Contains check below drops an article that is
            // listed twice.
            if (article == null)
            {
                return;
            }

            Category articleCategory = article.category;
            if (!articles.ContainsKey(articleCategory))
            {
                articles.Add(articleCategory, new List<Article>());
            }

            if (!articles[articleCategory].Contains(article))
            {
                articles[articleCategory].Add(article);
            }
        }

        /// <summary>
        /// suggestedArticle runs after the mode and cameras are set but before the fade starts.
        /// Back uses it to refresh the suggestion.
        /// </summary>
        public void SetupBrowseArticles(Action suggestedArticle = null)
        {
            SetMode(Mode.BrowseArticles);
            SetSceneVirtualCameraXPositions(Mode.BrowseArticles);

            if (suggestedArticle != null)
            {
                suggestedArticle();
            }

            TweenBrowseArticles();

            // Lets both buttons follow their parent canvas groups again, undoing SetupViewing.
            toggleUIButtonCg.ignoreParentGroups = false;
            deployButtonCg.ignoreParentGroups = false;
        }

        public void SetupReadArticle()
        {
            SetMode(Mode.ReadArticle);
            SetSceneVirtualCameraXPositions(Mode.ReadArticle);

            TweenReadArticle();

            toggleUIButtonCg.ignoreParentGroups = false;
            deployButtonCg.ignoreParentGroups = false;
        }

        public void SetupViewing()
        {
            SetMode(Mode.Viewing);
            SetSceneVirtualCameraXPositions(Mode.Viewing);

            TweenView();

            // The toggle and deploy buttons ignore parent canvas groups here, so they stay visible
            // and usable while the content group fades to zero and stops taking input.
            toggleUIButtonCg.ignoreParentGroups = true;
            deployButtonCg.ignoreParentGroups = true;
        }

        /// <summary>
        /// Steps one level out on each call: Viewing goes to ReadArticle, ReadArticle goes to
        /// BrowseArticles, and browsing leaves the screen.
        /// </summary>
        public void Back()
        {
            // The base class stores mode as an int, so each comparison casts the enum.
            if (mode == (int)Mode.Viewing)
            {
                SetupReadArticle();
            }
            else if (mode == (int)Mode.ReadArticle)
            {
                SetupBrowseArticles(delegate
                {
                    // If the article being closed has no model, a new random suggestion is picked
                    // so the preview scene is filled again. Otherwise no new suggestion is made.
                    if (!ArticleHasAnyModel(articleViewer.activeArticle))
                    {
                        SuggestRandomArticle();
                    }
                });
            }
            else
            {
                ExitSpacepedia();
            }
        }

        public void ExitSpacepedia()
        {
            // Brings the panels back first if they were hidden.
            if (!UIVisible)
            {
                ToggleUI();
            }

            // Spacepedia state is saved before the widgets and the article viewer are torn down.
            spacepediaState.Save();

            categoryPooler.MapActive(delegate (Category _, SpacepediaEntryCategory instance)
            {
                instance.CloseCategory();
            });

            articleViewer.ClearArticle();

            // Fades to black over 0.35 seconds and cleans up cinematics behind the blackout. Only
            // then does it fade back and hand control to onBack.
            Blackout.instance.Fade(0.35f, true, delegate
            {
                clientViewer.CleanupCinematics(delegate
                {
                    Blackout.instance.Fade(false, null);
                    onBack?.Invoke();
                }, false);
            });
        }

        // Move to appropriate scene.
        public void SwitchScene(bool viewPlanet)
        {
            Scenes scenes = astroController.scenes;
            SceneController currentScene = astroController.scenes.current;

            // Switches only when the current scene is not already the wanted type, so a repeated
            // call does not switch again.
            if (viewPlanet && (currentScene as PlanetPreviewScene) == null)
            {
                scenes.Switch<PlanetPreviewScene>();
            }
            else if (!viewPlanet && (currentScene as SpacepediaScene) == null)
            {
                scenes.Switch<SpacepediaScene>();
            }
        }

        public void MarkAllRead()
        {
            categoryPooler.MapActive(_MarkAllRead);
        }

        private void _MarkAllRead(Category category, SpacepediaEntryCategory entryCategory)
        {
            entryCategory.MarkAllRead();
        }

        /// <summary>
        /// Only Viewing counts as hidden. From browsing this also jumps to Viewing, which hides the
        /// list, the header and the footer.
        /// </summary>
        private void ToggleUI()
        {
            if (mode == (int)Mode.Viewing)
            {
                SetupReadArticle();
            }
            else
            {
                SetupViewing();
            }
        }

        private void ToggleDeployPayload()
        {
            // These two callbacks swap the deploy button label between a reset prompt and a deploy
            // prompt as the payload opens and closes.
            Action onOpenPayload = delegate
            {
                this.deployButtonText.tag = "Spacepedia_UI_ResetPayload";
            };

            Action onClosePayload = delegate
            {
                this.deployButtonText.tag = "Spacepedia_UI_PlayDeploy";
            };

            spacepediaScene.ToggleDeployPayload(onOpenPayload, onClosePayload);

            // The close callback is also stored on the scene, which can then run it outside this
            // toggle.
            spacepediaScene.onClosePayload = onClosePayload;
        }

        public void CloseCategories()
        {
            // Clear article
            articleViewer.ClearArticle();
            // Drops the reference as well, so nothing still points at the cleared article.
            articleViewer.activeArticle = null;

            categoryPooler.MapActive(_CloseCategories);
        }

        /// <summary>
        /// Collects the unlocked articles of available categories that have at least one model,
        /// then offers one at random.
        /// </summary>
        public void SuggestRandomArticle()
        {
            List<Article> visibleArticles = new List<Article>();

            foreach (SpacepediaEntryCategory entryCategory in entryCategories)
            {
                if (entryCategory.IsAvailable())
                {
                    foreach (Article article in entryCategory.unlockedArticles)
                    {
                        // Has at least one model to display
                        if (ArticleHasAnyModel(article))
                        { 
                            visibleArticles.Add(article); 
                        }
                    }
                }
            }

            // The maximum is exclusive, so with 3 candidates i is 0, 1 or 2. With none it is 0,
            // and the Count check below keeps it from being used as an index.
            int i = UnityEngine.Random.Range(0, visibleArticles.Count);
            Article article2 = visibleArticles.Count > 0 ? visibleArticles[i] : null;

            if (article2 != null)
            {
                SetSuggestedArticleContent(article2);
                SetSuggestedArticleButton(article2);
            }
            else
            {
                // With nothing to suggest, the screen returns to the Spacepedia scene and hides
                // the suggestion button.
                SwitchScene(false);
                this.buttonRandomArticle.gameObject.SetActive(false);
            }
        }

        public void SetSuggestedArticleContent(Article article)
        {
            articleViewer.SetArticleModelContent(article);
            // Space articles are shown in the planet preview scene; every other category uses the
            // Spacepedia scene.
            SwitchScene(article.category == Category.Space);
        }

        public void SetSuggestedArticleButton(Article article)
        {
            this.buttonRandomArticle.gameObject.SetActive(true);
            // Old listeners are removed so that repeated suggestions do not stack several article
            // openings on one click.
            this.buttonRandomArticle.onClick.RemoveAllListeners();

            this.buttonRandomArticle.onClick.AddListener(delegate ()
            {
                this.articleViewer.DisplayArticle(article);
                this.SetupReadArticle();
            });

            // Labels the button with the suggested article's title.
            textRandomArticle.tag = article.TitleTag();
        }

        public void SetMarkAllReadButton()
        {
            this.markAllReadButton.interactable = unreadArticles();
        }

        private void _CloseCategories(Category category, SpacepediaEntryCategory entryCategory)
        {
            entryCategory.CloseCategory();
        }

        public Action BackAction() => new Action(Back);

        public Action ToggleUIAction() => new Action(ToggleUI);

        /// <summary>
        /// No continue action is offered, so this returns null.
        /// </summary>
        public IFooterActionData ContinueAction() => default;

        string IHeaderData.GetTitle(out bool localise)
        {
            localise = true;
            return "Spacepedia_UI_Spacepedia";
        }

        bool IHeaderData.ShowResources() => false;

        public void SetSceneVirtualCameraXPositions(Mode targetMode)
        {
            // The camera step is skipped when there is no Spacepedia scene controller.
            if (spacepediaScene != null)
            {
                spacepediaScene.SetAllCamerasScreenX(targetMode);
            }
        }

        public void Rotate(float horizontalDirection)
        {
            spacepediaScene.PreviewRotator.Rotate(horizontalDirection);
        }

        /// <summary>
        /// The step size depends on the last input device. For example, with zoomAmountMouse 2 a
        /// scroll up zooms all cameras by 2, and with zoomAmountButtons 0.5 a held zoom-out gives
        /// -0.5.
        /// </summary>
        public void ZoomIfNotOverRaycastableUI(float zoomDirection)
        {
            if (!IsCursorOverInteractableUI())
            {
                float zoomAmount =
                    (ActiveInputDeviceTracker.LastSourceWasMouse ?
                    zoomAmountMouse : zoomAmountButtons);

                spacepediaScene.ZoomAllCameras(zoomAmount * zoomDirection);
            }
        }

        public bool IsCursorOverInteractableUI()
        {
            // Only mouse input can be blocked by UI. With any other device this returns false, so
            // zoom always applies.
            return (ActiveInputDeviceTracker.LastSourceWasMouse
                && EventSystem.current.IsPointerOverGameObject());
        }

        #region Spacepedia Tweens

        /// <summary>
        /// Any running mode tween is killed first, so two fades never act on the same canvas groups
        /// at once.
        /// </summary>
        private void TweenBrowseArticles(Action onTransitionComplete = null)
        {
            if (activeTween != null)
            {
                activeTween.Kill();
            }

            Sequence sequence = DOTween.Sequence();
            // All fades are joined, so they run in parallel over the same 0.5 seconds.
            sequence
                .Join(contentCg.DOFade(1f, 0.5f))
                .Join(articleList.DOFade(1f, 0.5f))
                .Join(articlePanel.DOFade(0f, 0.5f))
                .Join(TweenFadeHeaderAndFooter(true));

            // Input flags are set when the sequence starts playing, not when it ends, so clicks
            // already match the target mode during the fade.
            sequence.onPlay = delegate
            {
                contentCg.interactable = contentCg.blocksRaycasts = true;
                articleList.interactable = articleList.blocksRaycasts = true;
                articlePanel.interactable = articlePanel.blocksRaycasts = false;

                toggleUIText.tag = "Spacepedia_UI_HideUI";
            };

            activeTween = sequence;
        }

        private void TweenReadArticle()
        {
            if (activeTween != null)
            {
                activeTween.Kill();
            }

            Sequence sequence = DOTween.Sequence();
            sequence
                .Join(contentCg.DOFade(1f, 0.5f))
                .Join(articleList.DOFade(0f, 0.5f))
                .Join(articlePanel.DOFade(1f, 0.5f))
                .Join(TweenFadeHeaderAndFooter(true));

            sequence.onPlay = delegate
            {
                contentCg.interactable = contentCg.blocksRaycasts = true;
                articleList.interactable = articleList.blocksRaycasts = false;
                articlePanel.interactable = articlePanel.blocksRaycasts = true;

                toggleUIText.tag = "Spacepedia_UI_HideUI";
            };

            activeTween = sequence;
        }

        private void TweenView()
        {
            if (activeTween != null)
            {
                activeTween.Kill();
            }

            Sequence sequence = DOTween.Sequence();
            // Viewing fades only the content group and the header and footer. The list and article
            // panel keep their alpha for when content is shown again.
            sequence
                .Join(contentCg.DOFade(0f, 0.5f))
                .Join(TweenFadeHeaderAndFooter(false));

            sequence.onPlay = delegate
            {
                contentCg.interactable = contentCg.blocksRaycasts = false;

                toggleUIText.tag = "Spacepedia_UI_ShowUI";
            };

            activeTween = sequence;
        }

        /// <summary>
        /// Header and footer fade together inside one sequence, which is joined into each mode
        /// tween so it can be killed with it.
        /// </summary>
        private Tween TweenFadeHeaderAndFooter(bool fadeIn = false, float time = 0.5f)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Join(header.Fade(fadeIn, time));
            sequence.Join(footer.Fade(fadeIn, time));

            return sequence;
        }

        #endregion
    }
}
