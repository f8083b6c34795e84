/*
 * Draws the diplomacy graph: one bar per other agency, stacked in alternating background colours
 * over column sections whose widths and positions follow the diplomacy point boundaries. Setup
 * fills the bars, sizes the sections, sets the container height from the bar count and selects the
 * Neutral column. SetColumnStatus records the current status and turns on only the matching
 * column's toggle, which then updates the overview's description. AstroInitialise must run first,
 * since it creates the bar pooler and collects the child columns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Valrovel.View;

namespace Valrovel.View
{
    public class DiplomacyOverviewGraph : ScreenElement<DiplomacyScreen>
    {
        // Fields -------------------------------------------------------------------------------- //
        [SerializeField] private RectTransform graphContainer;
        [SerializeField] private RectTransform[] columns;
        [SerializeField] private RectTransform[] lines;

        [Space]
        [SerializeField] private DiplomacyBar diplomacyBarTemplate;
        [SerializeField] private Color diplomacyBarBackgroundColorA;
        [SerializeField] private Color diplomacyBarBackgroundColorB;

        private MonoBehaviourPooler<Agency, DiplomacyBar> diplomacyBarPooler;

        private DiplomacyOverviewGraphColumn[] graphColumns;

        private List<Agency> otherAgencies;

        /// <summary>
        /// Taken from the preferred height of the bar template's LayoutElement. It stays 0 when the
        /// template has none, which leaves the graph zero units high.
        /// </summary>
        private float diplomacyBarHeight;

        // Properties ---------------------------------------------------------------------------- //
        public float GraphHeight => graphContainer.sizeDelta.y;

        public Data.Diplomacy.Status DiplomacyStatus { get; private set; }

        // Overriden : ScreenElement ------------------------------------------------------------- //
        #region ScreenElement
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            diplomacyBarPooler = new MonoBehaviourPooler<Agency, DiplomacyBar>(diplomacyBarTemplate, diplomacyBarTemplate.transform.parent);

            diplomacyBarTemplate.gameObject.SetActive(false);

            var diplomacyBarLayoutElement = diplomacyBarTemplate.GetComponent<LayoutElement>();
            if (diplomacyBarLayoutElement) {
                diplomacyBarHeight = diplomacyBarLayoutElement.preferredHeight;
            }

            // Only active child columns are found, since GetComponentsInChildren is called without
            // includeInactive.
            graphColumns = GetComponentsInChildren<DiplomacyOverviewGraphColumn>();

            foreach (var graphColumn in graphColumns) {
                graphColumn.AstroInitialise(astroController, Screen);
            }
        }
        #endregion
        // Methods ------------------------------------------------------------------------------- //
        #region DiplomacyOverviewGraph
        public void Setup(List<Agency> otherAgencies)
        {
            this.otherAgencies = otherAgencies;

            diplomacyBarPooler.Clear();
            diplomacyBarPooler.SetActive(otherAgencies, false);
            diplomacyBarPooler.MapActive(MapDiplomaticBar);

            var diplomacyBoundaries = Controller.Instance.simulation.gamedata.rules.diplomacyBoundaries;

            if (diplomacyBoundaries == null) {
                // When the rules give no boundaries, these six values are used, which gives five
                // sections.
                diplomacyBoundaries = new int[] { -250, -200, -100, 100, 200, 250 };
            }

            RefreshSectionWidths(diplomacyBoundaries);
            // Example: a 40-unit preferred bar height and 5 other agencies give a graph 200 units
            // high.
            SetGraphHeight(diplomacyBarHeight * otherAgencies.Count);
            SetColumnStatus(Data.Diplomacy.Status.Neutral);
        }

        public void SetColumnStatus(Data.Diplomacy.Status diplomacyStatus)
        {
            DiplomacyStatus = diplomacyStatus;

            // If no column carries this status, graphColumn is null, nothing gets focus, and the
            // loop below turns every toggle off.
            var graphColumn = graphColumns.FirstOrDefault(x => x.DiplomacyStatus == diplomacyStatus);

            if (graphColumn) {
                graphColumn.Select();
            }

            foreach (var graphColumnCheck in graphColumns) {
                // Turning a toggle on raises its value-changed event, which the column passes on
                // to the overview's SetGraphStatus.
                graphColumnCheck.Toggle.isOn = (graphColumnCheck == graphColumn);
            }
        }
        #endregion
        #region Process
        private void MapDiplomaticBar(Agency otherAgency, DiplomacyBar diplomacyBar)
        {
            // The bar's position among the pooled instances decides its stripe: even indices take
            // colour A and odd ones take colour B.
            var index = diplomacyBarPooler.Instances.FindIndex(x => x == diplomacyBar);

            diplomacyBar.AstroInitialise(astroController, Screen);
            diplomacyBar.SetAgency(Screen.agency, otherAgency);
            diplomacyBar.SetBackgroundColor((index % 2 == 0) ? diplomacyBarBackgroundColorA : diplomacyBarBackgroundColorB);

            diplomacyBar.gameObject.SetActive(true);
        }
        #endregion
        #region Utility
        private void RefreshSectionWidths(int[] diplomacyBoundaries)
        {
            var graphWidth = diplomacyBarTemplate.Width;

            // This is a float so the divisions below are not integer divisions, which would round
            // every section fraction down to 0.
            float diplomacyRange = Data.Diplomacy.MaxPoints - Data.Diplomacy.MinPoints;

            // Column i spans boundaries i and i+1, so the boundary array needs one more entry than
            // there are columns, and lines needs one entry per column plus the final edge.
            for (int i = 0; i < columns.Length; i++) {
                var lowerBoundary = diplomacyBoundaries[i];
                var upperBoundary = diplomacyBoundaries[i + 1];

                // Example: with a 500-point range and a 1000-unit bar, boundaries -200 and -100
                // give a section 200 units wide. The offset is the lower boundary's distance above
                // MinPoints, scaled the same way.
                var width = ((upperBoundary - lowerBoundary) / diplomacyRange) * graphWidth;
                var offset = ((lowerBoundary - Data.Diplomacy.MinPoints) / diplomacyRange) * graphWidth;

                SetRectTransformWidth(columns[i], width);
                SetRectTransformOffset(columns[i], offset);
                // Each line marks the left edge of a section.
                SetRectTransformOffset(lines[i], offset);
            }

            // The last line marks the graph's right edge, at the full bar width.
            SetRectTransformOffset(lines[lines.Length - 1], graphWidth);
        }

        private void SetRectTransformWidth(RectTransform rectTransform, float width)
        {
            Vector2 sizeDelta = rectTransform.sizeDelta;
            sizeDelta.x = width;
            rectTransform.sizeDelta = sizeDelta;
        }

        private void SetRectTransformOffset(RectTransform rectTransform, float offset)
        {
            Vector2 anchoredPosition = rectTransform.anchoredPosition;

            anchoredPosition.x = offset;
            rectTransform.anchoredPosition = anchoredPosition;
        }

        private void SetGraphHeight(float height)
        {
            Vector2 newSizeDelta = graphContainer.sizeDelta;
            newSizeDelta.y = height;
            graphContainer.sizeDelta = newSizeDelta;
        }
        #endregion

    }
}
