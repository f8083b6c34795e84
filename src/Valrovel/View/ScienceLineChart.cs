/*
 * Draws a science line chart over a fixed row of date columns. Callers label the columns with
 * SetStartDate, scale the axis with SetChartMaxValue, and add lines of per-column values, which
 * take point objects from a shared pooler. Vector lines, marker positions and label positions are
 * laid out by a coroutine one frame after the chart is enabled, with the labels placed a frame
 * later. Lines added while the chart is already enabled are not drawn until it is enabled again.
 * ClearLines destroys the drawn lines and returns the points to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Vectrosity;
using static Valrovel.Data;
using Valrovel.Common.Utilities;
namespace Valrovel.View
{
    public class ScienceLineChart : MonoBehaviour
    {
        /// <summary>
        /// One data line: its point for each column, null where values ran out, and the colour used
        /// for its vector line.
        /// </summary>
        private struct LineContainer
        {
            public LineChartPoint[] points;
            public Color color;

            public int Length
            {
                get {return points.Length;}
            }
            public LineChartPoint this[int i]
            {
                get {return points[i];}
            }
            public LineContainer(LineChartPoint[] points, Color color)
            {
                this.points = points;
                this.color = color;
            }
        }

        [Header("Columns")]
        [SerializeField] private ScienceListChartColumn[] chartColumns;

        [Header("Markers")]
        [SerializeField] private RectTransform earliestMarker;
        [SerializeField] private GameObject earliestOffScreenIndicator;
        [SerializeField] private RectTransform latestMarker;
        [SerializeField] private GameObject latestOffScreenIndicator;

        [Header("Lines")]
        [SerializeField] private Canvas linesCanvas;
        [SerializeField] private RectTransform lineParent;
        [SerializeField] private LineChartPoint pointTemplate;
        [SerializeField] private float lineWidth;
        /// <summary>
        /// Headroom factor applied to the peak before the axis maximum is chosen.
        /// </summary>
        [SerializeField] private float spacingModifier = 1.5f;

        [Header("Max Value")]
        [SerializeField] private TextSetter[] segments;

        [Header("Labels")]
        [SerializeField] private TextSetter primaryLabel;
        [SerializeField] private TextSetter secondaryLabel;

        private readonly List<LineChartPoint> chartPoints = new List<LineChartPoint>();
        private readonly List<LineContainer> lines = new List<LineContainer>();
        private LineChartPoint primaryLabelPoint;
        private LineChartPoint secondaryLabelPoint;

        /// <summary>
        /// Column indices where the markers sit; DrawMarkerPositions applies them.
        /// </summary>
        private int earliestMarkerIndex;
        private int latestMarkerIndex;
        /// <summary>
        /// Axis value that maps to the full height of the line area.
        /// </summary>
        private int maxValue;

        private Coroutine redrawRoutine;

        public void Initialise()
        {
            // Each column learns its index so that its toggle listeners can report it.
            for (int i = 0; i < chartColumns.Length; i++)
            {
                chartColumns[i].SetIndex(i);
            }

            // The template stays in the scene but is hidden.
            pointTemplate.gameObject.SetActive(false);
        }

        public void SetChartMaxValue(int peak)
        {
            // Example with modifier 1.5 and five segments: a peak of 30 becomes 45, rises to 48
            // (the next multiple of 4), and the labels read 0, 12, 24, 36 and 48.
            peak = MathUtility.RoundToInt((float)peak * spacingModifier);
            int div = Mathf.Max(1, segments.Length - 1);
            // The peak is raised to the next multiple of the gaps between segments, so every label
            // is a whole number.
            while (peak % div != 0)
            {
                peak += 1;
            }
            maxValue = peak;

            int currentValue = maxValue / (segments.Length - 1);
            // Labels run from 0 on the first segment up to maxValue on the last.
            for (int i = 0, current = 0; i < segments.Length; i++)
            {
                segments[i].text = current.ToString();
                current += currentValue;
            }
        }

        public void DrawLine(int[] values, Color color)
        {
            // Sized to the column count. When values is shorter, the trailing entries stay null
            // and Redraw skips them; extra values are ignored.
            LineChartPoint[] linePoints = new LineChartPoint[chartColumns.Length];
            for (int i = 0; i < chartColumns.Length && i < values.Length; i++)
            {
                // Points are tracked in chartPoints so that ClearLines can return them to the
                // pooler.
                LineChartPoint newPoint = Singleton<Pooler>.instance.Get(pointTemplate, lineParent);
                newPoint.Set(color, values[i]);

                chartPoints.Add(newPoint);
                linePoints[i] = newPoint;
            }

            lines.Add(new LineContainer(linePoints, color));
        }

        /// <summary>
        /// Places every point with x from its column and y as value / maxValue of the line area
        /// height; for example value 24 with maxValue 48 in an area 200 high sits at y 100. It then
        /// draws one vector line through each line's placed points.
        /// </summary>
        private void Redraw()
        {
            float height = lineParent.rect.height;
            foreach (var line in lines)
            {
                List<Vector2> points = new List<Vector2>();
                for (int j = 0; j < line.Length; j++)
                {
                    LineChartPoint point = line[j];
                    if(point == null)
                    {
                        continue;
                    }
                    ScienceListChartColumn column = chartColumns[j];

                    Vector2 newValue = new Vector2(column.X, height * ((float)point.Value) / maxValue);
                    point.GetComponent<RectTransform>().anchoredPosition = newValue;

                    points.Add(newValue);
                }
                DrawLine(points, line.color);
            }
        }

        /// <summary>
        /// Builds a continuous, welded vector line on the lines canvas; ClearLines later finds such
        /// lines through their VectorObject2D components.
        /// </summary>
        private VectorLine DrawLine(List<Vector2> points, Color color)
        {
            VectorLine line = new VectorLine("Science_Chart_Line", points, lineWidth, LineType.Continuous, Joins.Weld);
            line.SetCanvas(linesCanvas, false);
            line.color = color;
            line.Draw();
            return line;
        }

        public void ClearLines()
        {
            // Inactive children are included, so hidden lines are destroyed too.
            var existingLines = linesCanvas.GetComponentsInChildren<VectorObject2D>(true);
            foreach (var line in existingLines)
            {
                Destroy(line.gameObject);
            }
            // After clearing, the next DrawLine call becomes lines[0] again, which is the line
            // SetChartLabels reads first.
            lines.Clear();

            foreach (var point in chartPoints)
            {
                Singleton<Pooler>.instance.Free(point);
            }
            chartPoints.Clear();
        }

        /// <summary>
        /// Turns the chosen column's toggle on and every other toggle off. If the chosen toggle is
        /// already on, its listeners are fired directly so that they still react.
        /// </summary>
        public void SetActiveColumn(int index)
        {
            for (int i = 0; i < chartColumns.Length; i++)
            {
                ScienceListChartColumn c = chartColumns[i];
                if (i == index)
                {
                    if(c.Toggle.isOn)
                    {
                        c.ForceInvoke();
                    }
                    else
                    {
                        c.Toggle.SelectAndSetOn();
                    }

                    // Moves the labels to the points last stored by SetChartLabels.
                    DrawLabelPositions();
                }
                else
                {
                    c.Toggle.isOn = false;
                }
            }
        }

        /// <summary>
        /// When the two values differ, the base label sits on lines[1] and the potential label on
        /// lines[0]; when they are equal, only lines[0] is used and a single label is shown.
        /// </summary>
        public void SetChartLabels(int baseScience, int potentialScience, int columnIndex)
        {
            primaryLabel.text = baseScience.ToString();

            if(potentialScience == baseScience)
            {
                primaryLabelPoint = lines[0].points[columnIndex];
                primaryLabelPoint.SelectAnchor(true);
                secondaryLabel.gameObject.SetActive(false);
            }
            else
            {
                primaryLabelPoint = lines[1].points[columnIndex];
                secondaryLabelPoint = lines[0].points[columnIndex];

                primaryLabelPoint.SelectAnchor(false);
                secondaryLabelPoint.SelectAnchor(true);

                secondaryLabel.text = potentialScience.ToString();

                secondaryLabel.gameObject.SetActive(true);
            }
        }

        private void DrawLabelPositions()
        {
            // Either point may be null before SetChartLabels has run.
            if(primaryLabelPoint != null)
            {
                primaryLabel.GetComponent<RectTransform>().anchoredPosition = primaryLabelPoint.SelectedAnchor;
            }
            if(secondaryLabelPoint != null)
            {
                secondaryLabel.GetComponent<RectTransform>().anchoredPosition = secondaryLabelPoint.SelectedAnchor;
            }
        }

        /// <summary>
        /// Finds the column whose date has the same turn, usually within the array returned by
        /// SetStartDate, and places the marker one column after it. For example, a match at index 3
        /// puts the marker at column 4. A match on the last column, or no match at all, clamps the
        /// marker to the last column and shows the off-screen indicator.
        /// </summary>
        public void SetEarliestMarker(Date[] dates, Date date)
        {
            // With nothing to place, the marker is hidden and its index is left as it was.
            if(dates == null || dates.Length == 0 || date == null)
            {
                earliestMarker.gameObject.SetActive(false);
                return;
            }

            bool offScreen = false;
            int index = Array.FindIndex(dates, d => d.turn == date.turn);

            if(index < 0)
            {
                index = chartColumns.Length - 1;
                offScreen = true;
            }
            else
            {
                index++;
                if(index >= chartColumns.Length)
                {
                    index = chartColumns.Length - 1;
                    offScreen = true;
                }
            }

            earliestOffScreenIndicator.SetActive(offScreen);
            earliestMarkerIndex = index;
            earliestMarker.gameObject.SetActive(true);
        }

        /// <summary>
        /// Uses the same placement rule as SetEarliestMarker, applied to the latest marker.
        /// </summary>
        public void SetLatestMarker(Date[] dates, Date date)
        {
            if(dates == null || dates.Length == 0 || date == null)
            {
                latestMarker.gameObject.SetActive(false);
                return;
            }

            bool offScreen = false;
            int index = Array.FindIndex(dates, d => d.turn == date.turn);

            if(index < 0)
            {
                index = chartColumns.Length - 1;
                offScreen = true;
            }
            else
            {
                index++;
                if(index >= chartColumns.Length)
                {
                    index = chartColumns.Length - 1;
                    offScreen = true;
                }
            }

            latestOffScreenIndicator.SetActive(offScreen);
            latestMarkerIndex = index;
            latestMarker.gameObject.SetActive(true);
        }

        private void DrawMarkerPositions()
        {
            // Only x changes, and each marker keeps its own y.
            earliestMarker.anchoredPosition = new Vector2(chartColumns[earliestMarkerIndex].X, earliestMarker.anchoredPosition.y);
            latestMarker.anchoredPosition = new Vector2(chartColumns[latestMarkerIndex].X, latestMarker.anchoredPosition.y);
        }

        /// <summary>
        /// Each column gets the caller's action with its toggle state and index, followed by a
        /// listener that moves the labels, so the labels are placed after the caller's update.
        /// </summary>
        public void AddActions(Action<bool, int> action)
        {
            foreach (var column in chartColumns)
            {
                column.AddAction(action);
                column.AddAction((_, __) => DrawLabelPositions());
            }
        }

        /// <summary>
        /// Labels each column with consecutive turns starting from date. The year shows on the
        /// first column and on each January, and only the first column is marked as current.
        /// Returns the dates for the marker methods.
        /// </summary>
        public Date[] SetStartDate(Date date)
        {
            Date[] dates = new Date[chartColumns.Length];
            Date nextDate = date.Copy();

            for (int i = 0; i < chartColumns.Length; i++)
            {
                dates[i] = nextDate;
                chartColumns[i].SetLabel(nextDate, i == 0 || nextDate.month == Month.January, i == 0);
                // Each later date comes from the data's turn lookup, one turn per column.
                nextDate = Data.instance.GetDate(nextDate.turn + 1);
            }

            return dates;
        }

        private void OnEnable()
        {
            // The layout is rerun each time the chart is enabled.
            redrawRoutine = StartCoroutine(RunRedraw());
        }

        private void OnDisable()
        {
            if(redrawRoutine != null)
            {
                StopCoroutine(redrawRoutine);
            }
        }

        private IEnumerator RunRedraw()
        {
            // Waits one frame before placing points and markers, then one more before moving the
            // labels, which read the points' anchors.
            yield return null;
            Redraw();
            DrawMarkerPositions();
            yield return null;
            DrawLabelPositions();
        }
    }
}
