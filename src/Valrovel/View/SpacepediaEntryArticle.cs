/*
 * A list button for one Spacepedia article, created by its category through a pool. Setup binds it
 * to an article and shows its title only if the article's ID is a key in the screen's unlocked
 * map. The new icon is lit unless that map's value for the article is true. Clicking the button
 * opens the article in the screen's viewer and marks it read, which also lets the parent category
 * refresh its own new icon.
 */
using Valrovel.Spacepedia;
using UnityEngine;
using UnityEngine.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;

namespace Valrovel.View
{
    public class SpacepediaEntryArticle : MonoBehaviour
    {
        [HideInInspector]
        public SpacepediaEntryCategory parentCategory;

        [Header("Button")]
        [SerializeField]
        private Button button = default;

        [Header("Visuals")]
        [SerializeField]
        private Image blur = default;

        [SerializeField]
        private Image background = default;

        [SerializeField]
        private Image highlight = default;

        [Space]
        [SerializeField]
        private Image newIcon = default;

        [SerializeField]
        private AutoLocalise titleTextLocalise = default;

        [Header("Background")]
        [SerializeField]
        private Color backgroundColorA = default;

        [SerializeField]
        private Color backgroundColorB = default;

        [Space]
        [SerializeField]
        private Sprite backgroundSpriteDefault = default;

        [SerializeField]
        private Sprite backgroundSpriteLast = default;

        private Article article;

        private SpacepediaScreen screen;
        private SpacepediaArticleViewer articleViewer;

        private string articleID;

        private bool initialised;

        public void Initialise()
        {
            // Guards against adding the click listener again when a pooled button is initialised
            // more than once.
            if (initialised) return;
            button.onClick.AddListener(OpenArticle);
            initialised = true;
        }

        string Title()
        {
            return article.TitleTag();
        }

        bool IsAvailable()
        {
            return screen.spacepediaState.unlockedArticles.ContainsKey(articleID);
        }

        public void Setup(Article topic)
        {
            this.article = topic;
            articleID = topic.ID;
            // The screen is looked up among the parents on each Setup. parentCategory must already
            // be set, because MarkRead uses it.
            screen = GetComponentInParent<SpacepediaScreen>();
            articleViewer = screen.articleViewer;
            
            if (IsAvailable())
            {
                SetArticleTitle(Title());
            }
            else
            {
                gameObject.SetActive(false);
            }
            
            /* If this article was already read, don't light the new icon */
            if (screen.spacepediaState.unlockedArticles[articleID].Equals(true))
            {
                MarkRead();
            }
            else
            {
                newIcon.enabled = true;
            }
        }

        private void SetArticleTitle(string tag)
        {
            titleTextLocalise.tag = tag;
        }

        public void OpenArticle()
        {
            articleViewer.DisplayArticle(article);
            MarkRead();
        }

        public void MarkRead()
        {
            // With no article bound there is nothing to mark.
            if (article?.ID == null)
            {
                return;
            }

            newIcon.enabled = false;
            screen.spacepediaState.MarkViewed(articleID);
            parentCategory.MarkCategoryRead();
        }

        public void SetBackgroundColor(bool isEven)
        {
            // Even positions take colour B and odd positions colour A, which gives alternating
            // stripes.
            background.color = isEven ? backgroundColorB : backgroundColorA;
        }

        public void SetBackgroundSprite(bool isLast)
        {
            // The same sprite goes to the highlight, background and blur layers so that all three
            // match, and the last entry uses its own sprite.
            highlight.sprite = background.sprite = blur.sprite = isLast ? backgroundSpriteLast : backgroundSpriteDefault;
        }
    }
}
