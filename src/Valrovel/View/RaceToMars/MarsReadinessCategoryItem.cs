/*
 * Small label for one readiness category: Set writes the percentage text, toggles the lock icon
 * and shows the item, and Hide deactivates the whole object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Valrovel;
using Valrovel.TechTrees;

namespace Valrovel.View.RaceToMars
{
    public class MarsReadinessCategoryItem : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private TextSetter percentageText = null;

        [SerializeField]
        private Image lockedIcon = null;

        #endregion
        #region Methods

        /// <summary>
        /// This also reactivates the object, so it undoes an earlier Hide.
        /// </summary>
        public void Set(bool locked, int percentage)
        {
            percentageText.text = $"{percentage}%";

            lockedIcon.gameObject.SetActive(locked);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        #endregion
    }
}
