/*
 * Shows a single Spacepedia article on the SpacepediaScreen. An article can have localised body
 * text, images fetched asynchronously from bundles, an optional narration clip driven by play,
 * stop and restart buttons, and a vehicle, payload or planet preview in the screen's scenes.
 * Initialise wires the buttons, Setup shows the default article, and entry buttons call
 * DisplayArticle. currentArticleModelContents records whose models are loaded, so showing that
 * article again skips clearing and reloading, and ClearArticle resets it. isAudioPaused and the
 * play button label together track whether the clip is stopped, playing or paused.
 */
using Valrovel.Spacepedia;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Reaktion;

namespace Valrovel.View
{
    public class SpacepediaArticleViewer : MonoBehaviour
    {
        [SerializeField]
        private SpacepediaScreen screen;

        [Header("Text Fields")]
        [SerializeField]
        private AutoLocalise bodytextAutoLocalise;

        [Header("Article Image")]
        [SerializeField]
        private GameObject[] imageParent;

        [SerializeField]
        private Image[] articleImage;

        [Header("Model Viewer")]
        [SerializeField]
        private GameObject modelViewerParent;

        [SerializeField]
        private GameObject UIToggleParent;

        [Header("Controls")]
        [SerializeField]
        private ScrollRect scrollRect;

        [Header("Audio")]
        [SerializeField]
        private GameObject audioParent;

        [SerializeField]
        public Button audioPlayButton;

        [SerializeField]
        private AutoLocalise playButtonText;

        [SerializeField]
        private Button audioStopButton;

        [SerializeField]
        public Button audioRestartButton;

        [SerializeField]
        private Reaktor reaktor;

        [Header("Default content")]
        [SerializeField]
        private string defaultTag = "Article_default";

        [HideInInspector]
        public Article activeArticle;

        /// <summary>
        /// The article whose models are currently in the preview scene, compared by reference.
        /// </summary>
        private Article currentArticleModelContents;

        private bool isAudioPaused;

        private AudioClipId audioClip;

        /// <summary>
        /// Audio sources that were given an AudioInjector, kept so that OnDisable can remove those
        /// injectors.
        /// </summary>
        private readonly List<AudioSource> sources = new List<AudioSource>();

        public void Initialise()
        {
            if (audioPlayButton != null) audioPlayButton.onClick.AddListener(PlayAudio);
            if (audioStopButton != null) audioStopButton.onClick.AddListener(StopAudio);
            if (audioRestartButton != null) audioRestartButton.onClick.AddListener(RestartAudio);
        }

        public void Setup()
        {
            DisplayDefaultArticle();
        }

        public void DisplayArticle(Article article)
        {
            if (article == null)
            {
                return;
            }

            activeArticle = article;
            screen.SetSuggestedArticleButton(activeArticle);

            // Clearing is skipped when this article's models are already loaded, so its preview is
            // kept as it is.
            if (!CheckIfModelsAreLoadedForArticle(activeArticle)) ClearArticle();
            scrollRect.ScrollToTop();
            SetArticleText(activeArticle.SummaryTag());
            SetImage(activeArticle.imageIDs);
            SetAudio(activeArticle.articleAudio);
            // Set here for every article. SetModelView may overwrite it when the models are loaded
            // anew.
            screen.DeployPayloadButton.gameObject.SetActive(activeArticle.payloadDeployable);
            SetArticleModelContent(activeArticle);
            // The Space category switches the screen to its space scene, and every other category
            // passes false.
            screen.SwitchScene(activeArticle.category == Article.Category.Space);

            screen.SetupReadArticle();
        }

        public void SetArticleModelContent(Article article)
        {
            if (CheckIfModelsAreLoadedForArticle(article)) return;

            currentArticleModelContents = article;

            SetModelView(article.payloadID, article.payloadDeployable, article.boosterID, article.upperID, article.fairingID, article.suppID, article.suppCount);

            // The planet is applied after the models because SetPlanetView hides the toggles only
            // when isViewingModel, which SetModelView sets, is false.
            if (article.planet != Article.Planet.None)
            {
                SetPlanetView(article.planet);
            }
        }

        public bool CheckIfModelsAreLoadedForArticle(Article article)
        {
            return currentArticleModelContents == article;
        }

        public void DisplayDefaultArticle()
        {
            ClearArticle();

            SetArticleText(defaultTag);
            // A null argument binds to the params array itself, so this call takes the hide-all
            // path.
            SetImage(null);
            SetAudio(AudioClipId.None);
            SetModelView(null, false, null, null, null, null);
            SetPlanetView(Article.Planet.None);
        }

        private void SetArticleText(string localisationTag)
        {
            if (string.IsNullOrEmpty(localisationTag))
            {
                bodytextAutoLocalise.gameObject.SetActive(false);
            }
            else
            {
                bodytextAutoLocalise.tag = localisationTag;
                bodytextAutoLocalise.gameObject.SetActive(true);
            }
        }

        private void SetImage(params string[] imageIDs)
        {
            if (imageIDs == null || imageIDs.Length == 0)
            {
                foreach (var item in imageParent)
                {
                    item.SetActive(false);
                }
                return;
            }

            // imageIDs must be no longer than imageParent and articleImage, because all three are
            // indexed in step.
            for (int i = 0, l = imageIDs.Length; i < l; i++)
            {
                string imageID = imageIDs[i];
                // Copied for each iteration so that each callback writes to its own slot.
                int index = i;

                // The image stays hidden until its sprite arrives. A null sprite leaves the image
                // disabled while its parent is still shown.
                articleImage[index].enabled = false;

                MonoBehaviourSingleton<Bundles>.instance.GetSpacepediaImage(imageID, sprite =>
                {
                    imageParent[index].SetActive(true);
                    articleImage[index].sprite = sprite;
                    articleImage[index].enabled = sprite != null;
                });
            }
        }

        private void SetAudio(AudioClipId clipID)
        {
            if (audioParent == null)
            {
                return;
            }

            // Every newly shown article starts with the play label, whatever state the previous
            // clip was in.
            playButtonText.tag = "Spacepedia_UI_PlayAudio";

            if (clipID != AudioClipId.None)
            {
                audioClip = clipID;
                audioParent.SetActive(true);
            }
            else
            {
                audioParent.SetActive(false);
            }
        }

        private void SetModelView(string payload, bool deployable, string booster, string upper, string fairing = null, string supplementary = null, int suppCount = 0)
        {
            // The viewer is shown when any of payload, booster or upper is set. With none set,
            // both panels hide and the screen and scene are told that no model is being viewed.
            if (string.IsNullOrEmpty(booster) && string.IsNullOrEmpty(upper) && string.IsNullOrEmpty(payload))
            {
                modelViewerParent.SetActive(false);
                UIToggleParent.SetActive(false);
                screen.isViewingModel = false;
                screen.spacepediaScene.viewingModel = false;
                return;
            }
            
            UIToggleParent.SetActive(true);
            modelViewerParent.SetActive(true);
            screen.isViewingModel = true;
            screen.spacepediaScene.viewingModel = true;

            // A payload takes precedence over a booster. Only vehicles built from a booster also
            // get the upper stage, fairing and supplementary parts.
            if (!string.IsNullOrEmpty(payload))
            {
                screen.DeployPayloadButton.gameObject.SetActive(deployable);
                screen.spacepediaScene.SetPayloadModel(payload);
            }
            else if (!string.IsNullOrEmpty(booster))
            {
                screen.DeployPayloadButton.gameObject.SetActive(false);
                screen.spacepediaScene.SetVehicleModel(booster, upper, null, null, fairing, supplementary, suppCount);
            }
            
        }

        private void SetPlanetView(Article.Planet planet)
        {

            // Planet None is still passed on so that the preview scene drops its planet. The
            // toggles stay visible while a model is shown.
            if (planet == Article.Planet.None)
            {
                screen.planetPreviewScene.SetActivePlanet(planet);
                if (!screen.isViewingModel)
                {
                    UIToggleParent.SetActive(false);
                }
              
                return;
            }

            UIToggleParent.SetActive(true);
            screen.planetPreviewScene.SetActivePlanet(planet);
        }

        private void PlayAudio()
        {
            // Records that this click paused the clip, so the resume branch below does not undo
            // the pause at once. One click thus cycles the states: a playing clip pauses, a paused
            // clip resumes, and a clip that is not playing starts.
            bool stopped = false;

            if (audioClip == AudioClipId.None)
            {
                return;
            }

            if (AudioManager.Instance.IsClipPlaying(audioClip) && !isAudioPaused)
            {
                stopped = true;
                PauseClip();
            }

            if (isAudioPaused && !stopped)
            {
                AudioManager.Instance.Resume(audioClip);
                isAudioPaused = false;
                playButtonText.tag = "Spacepedia_UI_PauseAudio";
            }
            else if (!AudioManager.Instance.IsClipPlaying(audioClip) && !stopped)
            {
                // The callback given to Play puts the label back to play and clears the paused
                // flag.
                AudioSource source = AudioManager.Instance.Play(audioClip, 0f, true, () =>
                {
                    playButtonText.tag = "Spacepedia_UI_PlayAudio";
                    isAudioPaused = false;
                });

                SetReaktorSource(source);
                playButtonText.tag = "Spacepedia_UI_PauseAudio";
            }
        }

        private void SetReaktorSource(AudioSource source)
        {
            // Reuses an injector already on the source or adds one, then points the reaktor at it.
            AudioInjector injector = source.GetComponent<AudioInjector>();
            if (injector == null)
            {
                injector = source.gameObject.AddComponent<AudioInjector>();
            }
            injector.mute = false;
            reaktor.injector.reference = injector;
            sources.Add(source);
        }

        private void ClearReactorSources()
        {
            foreach (var item in sources)
            {
                AudioInjector injector = item.GetComponent<AudioInjector>();
                if (injector != null)
                {
                    Destroy(injector);
                }
            }
            sources.Clear();
        }

        private void PauseClip()
        {
            if (isAudioPaused) return;
            if (audioClip != AudioClipId.None && AudioManager.Instance.IsClipPlaying(audioClip) && !isAudioPaused)
            {
                playButtonText.tag = "Spacepedia_UI_ResumeAudio";
                AudioManager.Instance.Pause(audioClip);
                isAudioPaused = true;
            }
        }

        private void StopAudio()
        {
            playButtonText.tag = "Spacepedia_UI_PlayAudio";
            if (audioClip != AudioClipId.None)
            {
                // Clearing the paused flag means the next play starts the clip rather than
                // resuming it.
                isAudioPaused = false;
                AudioManager.Instance.Stop(audioClip, 0f);
            }

        }

        private void RestartAudio()
        {
            // StopAudio clears the paused flag first, so PlayAudio does not take the resume
            // branch.
            StopAudio();
            PlayAudio();
        }

        public void ClearArticle()
        {
            StopAudio();
            screen.spacepediaScene.CancelLoadRoutine();
            screen.spacepediaScene.ClearVehicle();
            // The models are gone, so the next article (even the same one) loads them again.
            currentArticleModelContents = null;
            isAudioPaused = false;
            audioParent.SetActive(false);
            foreach (var item in imageParent)
            {
                item.SetActive(false);
            }

            SetArticleText(defaultTag);
        }

        private void OnDisable()
        {
            // Removes the added injectors and stops the narration when the viewer is disabled.
            ClearReactorSources();
            StopAudio();
        }
    }
}
