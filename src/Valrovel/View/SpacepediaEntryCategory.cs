/*
 * One collapsible category in the Spacepedia list, whose toggle shows or hides a panel of article
 * buttons. Initialise must run before SetupCategory, because it creates the button pool and hooks
 * up the toggle. SetupCategory copies the articles and sorts them by localised title. It then
 * keeps the unlocked ones, binds a pooled button to each, stripes the buttons, hides the category
 * when none are unlocked, refreshes the new icon and collapses the panel. Entries call back into
 * MarkCategoryRead when they are read.
 */
using Valrovel.Spacepedia;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;

namespace Valrovel.View
{
    public class SpacepediaEntryCategory : MonoBehaviour
    {
        public Article.Category category;

        [SerializeField]
        private SpacepediaScreen screen;

        [SerializeField]
        private SpacepediaEntryArticle topicTemplate;

        [SerializeField]
        private Transform topicTransform;

        [SerializeField]
        private GameObject topicParent;

        [SerializeField]
        public Toggle toggle;

        [Header("Category visuals")]
        [SerializeField]
        private AutoLocalise categoryTitleLocalise;

        [SerializeField]
        private Image newIcon;

        public List<Article> categoryArticles;
        public List<Article> unlockedArticles;

        private MonoBehaviourPooler<Article, SpacepediaEntryArticle> topicPooler;

        private bool initialised;

        public void Initialise()
        {
            if (initialised) return;
            // The pool's callback calls Initialise on each entry. The entry guards that call, so
            // repeated calls are harmless.
            topicPooler = new MonoBehaviourPooler<Article, SpacepediaEntryArticle>(topicTemplate, topicTransform,
                delegate (Article article, SpacepediaEntryArticle instance)
                {
                    instance.Initialise();
                });
            // Hides the template so that it never appears as an entry itself.
            topicTemplate.gameObject.SetActive(false);

            toggle.onValueChanged.AddListener(ToggleCategory);

            initialised = true;
        }

        public bool IsAvailable()
        {
            // Only unlocked articles count, so a category that holds only locked articles is
            // unavailable.
            return unlockedArticles.Count > 0;
        }

        public bool CategoryRead()
        {
            // The category counts as read when every unlocked article's flag in the unlocked map
            // is true. With no unlocked articles, this returns true.
            foreach (var f in unlockedArticles)
            {
                if (screen.spacepediaState.unlockedArticles[f.ID] != true)
                {
                    return false;
                }
            }
            return true;
        }

        public void SetupCategory(Article.Category ACategory, List<Article> content)
        {
            category = ACategory;
            GetCategoryArticles(content);

            // Sorting by localised title keeps the list alphabetical in the current language
            // rather than ordered by ID.
            categoryArticles = categoryArticles.OrderBy(a => ScriptableObjectSingleton<Localisation>.instance.Localise(a.TitleTag()))
                .ToList();

            SetTitleText(category.ToString());

            unlockedArticles = new List<Article>();
            GetUnlockedArticles();

            /* Get structured entries for articles */
            topicPooler.Clear();
            // Only unlocked articles get a button. SetupTopic is then applied to each active
            // article and entry pair.
            topicPooler.SetActive(unlockedArticles, false);
            topicPooler.MapActive(SetupTopic);

            /* Customise background of article buttons */
            SetArticleBackgrounds(topicPooler.Instances);


            /* Hide category if unavailable */
            if (!IsAvailable())
            {
                gameObject.SetActive(false);
            }
            
            // Runs after the entries' Setup calls, which have already marked the articles that
            // were read.
            MarkCategoryRead();

            // The category opens collapsed. A Toggle raises onValueChanged only on a real change,
            // so ToggleCategory hides the panel only if it was open.
            toggle.isOn = false;
        }

        private void SetArticleBackgrounds(List<SpacepediaEntryArticle> articleButtons)
        {
            SpacepediaEntryArticle lastInstance = null;

            int counter = 0;
            // counter matches i, so three entries get colours B, A and B, and only the third gets
            // the last sprite.
            for (int i = 0, l = articleButtons.Count; i < l; i++)
            {
                SpacepediaEntryArticle instance = articleButtons[i];
                instance.SetBackgroundSprite(false);
                instance.SetBackgroundColor(counter % 2 == 0);
                counter++;
                lastInstance = instance;
            }

            if (lastInstance != null)
            {
                lastInstance.SetBackgroundSprite(true);
            }
        }

        void GetCategoryArticles(List<Article> content)
        {
            categoryArticles = new List<Article>();
            categoryArticles.AddRange(content);
        }

        void GetUnlockedArticles()
        {
            foreach (Article art in categoryArticles)
            {
                // A null entry ends the scan, so the articles after it are not checked.
                if (art == null) return;
                // Removing before adding keeps each article listed once, in categoryArticles
                // order.
                if (unlockedArticles.Contains(art))
                {
                    unlockedArticles.Remove(art);
                }
                if (screen.spacepediaState.unlockedArticles.ContainsKey(art.ID))
                {
                    unlockedArticles.Add(art);
                }
            }
        }

        private void SetupTopic(Article topic, SpacepediaEntryArticle entryArticle)
        {
            // Skips any pair whose article is not in this category's list.
            if (!categoryArticles.Contains(topic)) return;

            entryArticle.parentCategory = this;
            entryArticle.Setup(topic);
        }


        private void SetTitleText(string tag)
        {
            // For example, category Space gives the tag Spacepedia_Category_Space.
            categoryTitleLocalise.tag = "Spacepedia_Category_" + tag;
        }

        private void ToggleCategory(bool isOn)
        {
            topicParent.SetActive(isOn);
        }

        public void CloseCategory()
        {
            if (toggle.isOn)
            {
                toggle.isOn = false;
                // Focus moves to the heading so that it does not stay on a button inside the
                // hidden panel.
                EventSystem.current.SetSelectedGameObject(toggle.gameObject);
            }
        }

        public void MarkCategoryRead()
        {
            if (CategoryRead())
            {
                newIcon.enabled = false;
                // Lets the screen refresh its mark-all-read button once this category is fully
                // read.
                screen.SetMarkAllReadButton();
            }
            else
            {
                newIcon.enabled = true;
            }
        }

        public void MarkAllRead()
        {
            // Each entry's MarkRead calls back into MarkCategoryRead, so the icon updates as the
            // entries are marked.
            topicPooler.MapActive(_MarkAllRead);
        }

        private void _MarkAllRead(Article article, SpacepediaEntryArticle spacepediaEntry)
        {
            spacepediaEntry.MarkRead();
        }
    }
}
