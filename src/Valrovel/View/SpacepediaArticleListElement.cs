/*
 * Finds the Spacepedia category and article entry components in the loaded scenes and stores their
 * counts in public fields. countEntries fills both lists and sets allEntries to their sum.
 */
using Valrovel.Spacepedia;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class SpacepediaArticleListElement : ScreenElement
    {
        private SpacepediaScreen screen;

        [SerializeField]
        public List<SpacepediaEntryCategory> categoryObjects = default;

        [SerializeField]
        public List<SpacepediaEntryArticle> articleObjects = default;

        public int allEntries;
        public int categoryEntries;
        public int articleEntries;

        HashSet<string> cachedArticles = new HashSet<string>();

        public void Setup()
        {

        }

        public void countEntries()
        {
            allEntries = countCategories() + countArticles();
        }

        int countCategories()
        {
            // FindObjectsOfType returns only active objects. categoryObjects is never cleared, so
            // categories found on earlier calls stay in the count.
            var arts = GameObject.FindObjectsOfType<SpacepediaEntryCategory>();
            foreach (var item in arts)
            {
                if(!categoryObjects.Contains(item))
                {
                    categoryObjects.Add(item);
                }
            }
            categoryEntries = categoryObjects.Count;
            return categoryObjects.Count;
        }

        int countArticles()
        {
            // Unlike the category list, the article list is rebuilt from scratch on every call.
            articleObjects.Clear();
            var arts = GameObject.FindObjectsOfType<SpacepediaEntryArticle>();
            foreach (var item in arts)
            {
                if (!articleObjects.Contains(item))
                {
                    articleObjects.Add(item);
                }
            }
            articleEntries = articleObjects.Count;
            return articleObjects.Count;
        }
    }
}
