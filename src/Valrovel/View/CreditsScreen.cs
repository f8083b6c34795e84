/*
 * Builds a scrolling credits list once at initialisation from the ViewData credit entries, using
 * pools of spacer, plain-text and localised-text objects. Setup then picks a mode, shows back and
 * restart buttons for the main menu or a skip button for the game summary, anchors the panel to
 * the left or right third and schedules the scroll. The scroll is a DOTween sequence kept in
 * activeTween, which fades the credits in and moves them upward. When it finishes, or a button
 * ends it early, the tween is killed and the stored back or continue callback runs depending on
 * the mode.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Valrovel.Model.GameCreditData;
using Valrovel.Diplomacy;

namespace Valrovel.View
{
    public class CreditsScreen : AstroViewElement
    {
        [Header("Panel")]
        [SerializeField]
        private RectTransform panelRt;

        [Header("Viewport")]
        [SerializeField]
        private RectTransform viewPortRt;

        [Header("Credits")]
        [SerializeField]
        private Transform creditsParent;
        [SerializeField]
        private LayoutGroup creditsLayout;
        [SerializeField]
        private RectTransform creditsRt;
        [SerializeField]
        private CanvasGroup creditsCg;

        [Header("Buttons")]
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private Button restartButton;
        [SerializeField]
        private Button skipButton;

        [Header("Templates")]
        [SerializeField]
        private CreditsScreenObjectSpacer spacerObject;
        [SerializeField]
        private CreditsScreenObjectText textObject;
        [SerializeField]
        private CreditsScreenObjectTextLocalised localisedTextObject;

        [Header("Aligment Left")]
        [SerializeField]
        private Vector2 minAnchorsLeft = new Vector2(0f, 0f);
        /// <summary>
        /// Main-menu placement covers the left third of the parent horizontally (x 0 to 0.33) at
        /// full height.
        /// </summary>
        [SerializeField]
        private Vector2 maxAnchorsLeft = new Vector2(0.33f, 1f);

        [Header("Aligment Right")]
        [SerializeField]
        private Vector2 minAnchorsRight = new Vector2(0.66f, 0f);
        /// <summary>
        /// Game-summary placement covers the right third (x 0.66 to 1) at full height.
        /// </summary>
        [SerializeField]
        private Vector2 maxAnchorsRight = new Vector2(1f, 1f);

        [Header("Animation Properties")]
        [SerializeField]
        private float scrollTime = 90f;

        [Header("Text Styles")]
        public TextStyle defaultStyle;
        public TextStyle companyStyle;
        public TextStyle roleStyle;
        public TextStyle staffStyle;
        public TextStyle specialThanksStyle;

        [Serializable]
        public class TextStyle
        {
            public TMP_FontAsset font;
            public Material fontMaterial;

            public bool autoSize;
            public int textSizeMin = 22;
            public int textSizeMax = 24;
            public Vector4 textPadding = Vector4.zero;
            public FontStyles fontStyles;
        }

        public enum EMode
        {
            MainMenu,
            GameSummary
        }
        /// <summary>
        /// Set by Setup and read when the scroll completes to choose between BackAction and
        /// ContinueAction.
        /// </summary>
        EMode mode;

        private SimplePooler<CreditsScreenObjectSpacer> spacerPooler;
        private SimplePooler<CreditsScreenObjectText> textPooler;
        private SimplePooler<CreditsScreenObjectTextLocalised> localisedTextPooler;

        Action onBack;
        Action onContinue;
        /// <summary>
        /// Callbacks stored by Setup; cleanupAction only runs after onContinue, in ContinueAction.
        /// </summary>
        Action cleanupAction;

        /// <summary>
        /// The current scroll sequence, null until TweenScrollCredits first runs; RestartTween
        /// reuses it rather than building a new one.
        /// </summary>
        Sequence activeTween;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // Each pool is pre-filled with 10 objects parented under creditsParent, the same
            // parent the layout group arranges.
            spacerPooler = new SimplePooler<CreditsScreenObjectSpacer>(spacerObject, creditsParent, 10, null);
            textPooler = new SimplePooler<CreditsScreenObjectText>(textObject, creditsParent, 10, null);
            localisedTextPooler = new SimplePooler<CreditsScreenObjectTextLocalised>(localisedTextObject, creditsParent, 10, null);

            // Credits are built once here, so later Setup calls only reposition and replay them.
            CreateCredits();

            backButton.onClick.AddListener(delegate { BackAction(); });
            restartButton.onClick.AddListener(delegate { RestartTween(); });
            skipButton.onClick.AddListener(delegate { ContinueAction(); });

            // Controller and keyboard actions are routed through the same buttons as clicks, so
            // cancel maps to back, action 2 to restart and action 1 to skip.
            SetAction(UIAction.Navigate_Cancel, () =>
                                                InvokeIfEnabled(backButton, true));
            SetAction(UIAction.Navigate_Additional_Action_2, () =>
                                                             InvokeIfEnabled(restartButton, true));
            SetAction(UIAction.Navigate_Additional_Action_1, () =>
                                                             InvokeIfEnabled(skipButton, true));
        }

        public void Setup(Action onBack = null, Action onContinue = null, EMode mode = EMode.MainMenu, Action cleanupAction = null)
        {
            this.onBack = onBack;
            this.onContinue = onContinue;
            this.cleanupAction = cleanupAction;
            this.mode = mode;

            // The main menu shows back and restart; the game summary shows only skip.
            bool fromMainMenu = this.mode == EMode.MainMenu;
            backButton.gameObject.SetActive(fromMainMenu);
            restartButton.gameObject.SetActive(fromMainMenu);
            skipButton.gameObject.SetActive(!fromMainMenu);
            SetCreditsAlignment(this.mode);
            // The scroll is deferred through the coroutine singleton, so the sequence is built
            // after this call returns rather than inside it.
            MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, TweenScrollCredits);
        }

        private void CreateCredits()
        {
            // Entries are handled in data order; an ObjectType with no matching case is skipped
            // and creates nothing.
            foreach (GameCreditData creditData in ScriptableObjectSingleton<ViewData>.instance.gameCreditData)
            {
                switch (creditData.ObjectType)
                {
                    case GameCreditData.EObjectType.Text:
                        {
                            GetTextObject(creditData.Text, GetTextStyleData(creditData.Style));
                        }
                        break;
                    case GameCreditData.EObjectType.LocalisedText:
                        {
                            GetLocalisedTextObject(creditData.Text, GetTextStyleData(creditData.Style));
                        }
                        break;
                    case GameCreditData.EObjectType.Space:
                        {
                            GetSpacerObject();
                        }
                        break;
                }
            }
        }

        private CreditsScreenObjectSpacer GetSpacerObject()
        {
            CreditsScreenObjectSpacer screenObject = spacerPooler.Get();
            screenObject.Set(-1);
            screenObject.name = "Spacer";
            return screenObject;
        }

        private CreditsScreenObjectText GetTextObject(string text, TextStyle styleData)
        {
            CreditsScreenObjectText screenObject = textPooler.Get();
            screenObject.Set(text, styleData);
            // The object is renamed after its text so entries can be told apart in the hierarchy.
            screenObject.gameObject.name = text;
            return screenObject;
        }

        private CreditsScreenObjectTextLocalised GetLocalisedTextObject(string tag, TextStyle styleData)
        {
            CreditsScreenObjectTextLocalised screenObject = localisedTextPooler.Get();
            // Set receives the tag, while the object's name uses the localised string.
            screenObject.Set(tag, styleData);
            screenObject.gameObject.name = ScriptableObjectSingleton<Localisation>.instance.Localise(tag);
            return screenObject;
        }

        private TextStyle GetTextStyleData(GameCreditData.EStyle style)
        {
            switch (style)
            {
                case GameCreditData.EStyle.None:
                    return defaultStyle;
                case GameCreditData.EStyle.Company:
                    return companyStyle;
                case GameCreditData.EStyle.Role:
                    return roleStyle;
                case GameCreditData.EStyle.Staff:
                    return staffStyle;
                case GameCreditData.EStyle.SpecialThanks:
                    return specialThanksStyle;
            }
            // Reached for any EStyle without a case, so unknown styles fall back to the default
            // style, as None does.
            return defaultStyle;
        }

        private void SetCreditsAlignment(EMode mode)
        {
            bool mainMenuMode = mode == EMode.MainMenu;
            panelRt.anchorMin = mainMenuMode ? minAnchorsLeft : minAnchorsRight;
            panelRt.anchorMax = mainMenuMode ? maxAnchorsLeft : maxAnchorsRight;
        }

        private void BackAction()
        {
            // Killing first stops a running scroll so its completion handler cannot later call
            // back or continue a second time.
            activeTween?.Kill();

            onBack?.Invoke();
        }

        private void ContinueAction()
        {
            activeTween?.Kill();

            onContinue();

            // Cleanup runs only after the continue callback has returned.
            cleanupAction?.Invoke();
        }

        private void RestartTween()
        {
            if (activeTween != null)
            {
                // Restart replays the existing sequence from its start, including the first
                // callback that resets the credits' position.
                activeTween.Restart();
                return;
            }
            
            MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, TweenScrollCredits);
        }

        private void TweenScrollCredits()
        {
            activeTween?.Kill();

            Sequence tween = DOTween.Sequence();
            float viewportHeight = viewPortRt.rect.height;
            float creditsHeight = creditsLayout.preferredHeight;
            // With a viewport of 800 and credits of 3000, heightToMove is 3000; with credits of
            // 500 it is 800, so the end position is never below the viewport height.
            float heightToMove = Mathf.Max(viewportHeight, creditsHeight);

            // This callback runs at the start of every play, including restarts. It puts the
            // credits at y = -viewportHeight (e.g. -800), just below the visible area, before the
            // scroll begins.
            tween.AppendCallback(delegate
            {
                creditsRt.DOAnchorPosY(-heightToMove, 0f);
                creditsRt.anchoredPosition = new Vector2(creditsRt.anchoredPosition.x, -viewportHeight);
            });

            // Join runs the scroll alongside the half-second fade rather than after it. With the
            // 800/3000 example, y goes from -800 to 3000, a distance of 3800, over scrollTime.
            tween.Append(creditsCg.DOFade(1f, .5f))
                .Join(creditsRt.DOAnchorPosY(heightToMove, scrollTime)
                .SetEase(Ease.Linear));

            // Completion ends the screen the same way the buttons do: back for the main menu,
            // continue for the game summary.
            tween.onComplete += delegate
            {
                if (mode == EMode.MainMenu)
                {
                    BackAction();
                }
                else
                {
                    ContinueAction();
                }
            };

            activeTween = tween;
        }
    }
}
