/*
 * Lists the newest saved designs, up to five, as pooled items, and shows the more-designs button
 * only when more designs exist.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
    [RequireComponent(typeof(Button))]
    public class VehicleDesignerReuseCategory : VehicleDesignerButtonBase
    {
        const int MaxDesigns = 5;

        [Header("Items")]
        [SerializeField] ReuseDesignCategoryItem itemTemplate;
        [SerializeField] RectTransform itemParent;

        [Header("More Designs")]
        [SerializeField] Button moreDesignsButton;

        SimplePooler<ReuseDesignCategoryItem> itemPooler;

        /// <summary>
        /// Must run before Refresh, which uses the pool.
        /// </summary>
        public void Initialise()
        {
            itemPooler = new SimplePooler<ReuseDesignCategoryItem>(itemTemplate, itemParent, MaxDesigns, item =>
            {
                item.Initialise();
            });
        }

        public void Refresh(VehicleDesignerState state)
        {
            itemPooler.FreeAll();

            // Show first 5 designs
            int len = state.Designs.Count;
            // Walks backwards so the newest designs come first. With 8 designs, i runs from 7 to
            // 3, giving five items; with 3 designs, it runs from 2 to 0.
            for (int i = len - 1, min = Mathf.Max(0, len - MaxDesigns); i >= min; i--)
            {
                // This cast assumes every design entry is a Vehicle.
                var design = (Vehicle)state.Designs[i];

                itemPooler.Get().Set(design);
            }

            // More designs button
            if (len > MaxDesigns)
            {
                // Moving the button to the end keeps it after the pooled items.
                moreDesignsButton.transform.SetAsLastSibling();
                moreDesignsButton.gameObject.SetActive(true);
            }
            else
            {
                moreDesignsButton.gameObject.SetActive(false);
            }
        }
    }
}
