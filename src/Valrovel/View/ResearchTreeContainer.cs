/*
 * Builds and shows the research tree UI from a ResearchTreeState. ConstructTree runs as a
 * coroutine: it clears the previous build, places one pooled era group per era, then creates a
 * node for each tech or connector entry in its matching row and draws Vectrosity lines from each
 * parent to its child. SmoothLine routes each line vertically to a horizontal run at a height
 * taken from the row, and rounds both turns with quarter arcs from DrawArcIfRequired,
 * CalculateArcCentrePosition and CreateArc. Each line keeps an availability check, so Refresh can
 * swap its texture as research progresses. TweenCanvases and HideCanvases show or hide the built
 * tree, and Refresh needs ConstructTree to have run first because that is where the era pooler is
 * created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using Valrovel.View.Research;
using Valrovel.TechTrees.Runtime;
using TMPro;

namespace Valrovel.View
    {
    public class ResearchTreeContainer : MonoBehaviour
        {
        /// <summary>
        /// Enabled by TweenCanvases only when fading in, and disabled by HideCanvases, so a hidden
        /// tree takes no raycasts.
        /// </summary>
        public GraphicRaycaster raycaster;

        [Header("Eras")]
        [SerializeField] private ResearchTreeEraGroup eraTemplate;
        [SerializeField] private RectTransform eraParent;

        [Header("Nodes")]
        [SerializeField] private ResearchTreeNodes nodes;
        /// <summary>
        /// Fade targets for TweenCanvases and HideCanvases; each one may carry a
        /// ResearchContentScaler, which is refreshed before it fades.
        /// </summary>
        [SerializeField] private CanvasGroup[] canvasGroups;
        [SerializeField] private CanvasGroup eraGroup;

        [SerializeField] private float lineWidth = 20;
        [SerializeField] private float cornerRadius = 20;
        /// <summary>
        /// Number of points generated for each quarter arc at a line corner.
        /// </summary>
        [SerializeField, Range(3,16)] private int cornerSegments = 12;
        /// <summary>
        /// Fraction passed to the connector row's GetYPosition for the horizontal run of a line
        /// going into a connector; outPositionOffset does the same for lines leaving one, and the
        /// two ranges only meet at 0.5, so those runs stay apart.
        /// </summary>
        [SerializeField, Range(0f, 0.5f)] private float inPositionOffset = 0.4f;
        [SerializeField, Range(0.5f, 1f)] private float outPositionOffset = 0.6f;

        [Header("Details")]
        [SerializeField] private ResearchTreeBackgroundClick background;
        
        [Header("Lines")]
        [SerializeField] private Canvas linesCanvas;
        [SerializeField] private Texture2D availableTexture;
        [SerializeField] private Texture2D unavailableTexture;
        [SerializeField] private Material lineMaterial;

        /// <summary>
        /// Filled at the end of ConstructTree with every CanvasGroup under this object, including
        /// inactive ones, that was interactable at that moment.
        /// </summary>
        private readonly List<CanvasGroup> interactableGroups = new List<CanvasGroup>();
        public ResearchTreeState treeState;
        /// <summary>
        /// Latest fade started by TweenCanvases, kept so that HideCanvases can kill it before a
        /// late tween frame brings the alpha back.
        /// </summary>
        private Sequence canvasSequence;

        /// <summary>
        /// Pairs a drawn line with the predicate that decides its texture, so lines can be
        /// re-textured without being rebuilt.
        /// </summary>
        class VectorLineRef
            {
            public Func<bool> availableCheck;
            public VectorLine vectorLine;
            public bool available;
            public Texture2D texOn;
            public Texture2D texOff;

            /// <summary>
            /// Swaps the texture only when the predicate's result differs from the cached flag, so
            /// an unchanged line gets no assignment.
            /// </summary>
            public void Refresh()
                {
                var isAvailable = availableCheck();
                if (available != isAvailable)
                    {
                    available = isAvailable;
                    vectorLine.texture = isAvailable ? texOn : texOff;
                    }
                }

            /// <summary>
            /// Goes through Vectrosity's static Destroy with the field passed by reference, so the
            /// line's objects are removed and the field is cleared.
            /// </summary>
            public void Destroy()
                {
                VectorLine.Destroy(ref vectorLine);
                }
            }

        private readonly List<VectorLineRef> lines = new List<VectorLineRef>();
        private readonly Dictionary<CanvasGroup, ResearchContentScaler> scalerCache = new Dictionary<CanvasGroup, ResearchContentScaler>();
        private SimplePooler<ResearchTreeEraGroup> eraPooler;
        private TextMeshProUGUI[] textElements;

        /// <summary>
        /// Re-evaluates nodes, every line's availability and every era group against treeState; it
        /// calls eraPooler directly, so it throws if ConstructTree has never run.
        /// </summary>
        public void Refresh()
            {
            nodes.RefreshAll();

            foreach (var line in lines)
                {
                line.Refresh();
                }
                
            eraPooler.ForEach(item => item.Refresh(treeState));
            }

        /// <summary>
        /// Rebuilds the whole tree for the given state across several frames; callers must run it
        /// with StartCoroutine and wait for it before showing or refreshing the tree.
        /// </summary>
        public IEnumerator ConstructTree(ResearchTreeState state)
            {
            treeState = state;
            
            // On a rebuild, destroys the era group objects of the previous pooler; on the first
            // call there is no pooler yet and the null-conditional skips this.
            eraPooler?.ForEach(group => Destroy(group.gameObject));

            eraPooler = new SimplePooler<ResearchTreeEraGroup>(eraTemplate, eraParent,
                preAllocate: 5,
                initialise: i => i.Initialise());

            nodes.Initialise();

            background.SetContainer(this);
            
            nodes.Clear();

            foreach (var line in lines)
                {
                line.Destroy();
                }

            lines.Clear();

            eraPooler.FreeAll();

            this.interactableGroups.Clear();

            // Also removes any VectorObject2D still under the lines canvas, including inactive
            // ones.
            var oldLines = linesCanvas.GetComponentsInChildren<VectorObject2D>(true);

            foreach (var oldLine in oldLines)
                {
                Destroy(oldLine.gameObject);
                }


            // add the eras
            var eras = new Dictionary<ResearchTreeEraList, ResearchTreeEraGroup>();

            foreach (var era in treeState.GetEras())
                {
                var eraInstance = eraPooler.Get();

                eraInstance.Set(treeState, era);
                
                eras.Add(era, eraInstance);
                }

            // Yields one frame between placing the eras and reading their rows for node positions.
            yield return null;

            // now generate the nodes
            var nodeCount = 0;

            foreach (var treeList in eras)
                {
                foreach (var node in treeList.Key.Nodes)
                    {
                    // Picks the row inside this era's group by the node's row index.
                    var instance = treeList.Value[node.row];

                    // A node is created only when the row kind fits the node kind; a tech node in
                    // a connector row, or the reverse, is skipped but still counts toward
                    // nodeCount.
                    switch (instance)
                        {
                        case ResearchTreeResearchRow researchRow when node is TechNodeData techNode:
                            CreateResearchNode(node, researchRow);
                            break;

                        case ResearchTreeConnectorRow connectorRow when node is ConnectorNodeData connectorNode:
                            CreateConnectorNode(node, connectorRow);
                            break;
                        }

                    // Spreads node creation over frames: with 25 nodes, the loop yields after the
                    // 10th and the 20th.
                    if (++nodeCount % 10 == 0)
                        {
                        yield return null;
                        }
                    }
                }
            
            // get all the canvases
            foreach (var cg in GetComponentsInChildren<CanvasGroup>(true))
                {
                if (cg.interactable)
                    {
                    interactableGroups.Add(cg);
                    }
                }
            
            // Collected including inactive objects, so later show and hide calls toggle every text
            // component in the built tree.
            textElements = GetComponentsInChildren<TextMeshProUGUI>(true);
            
            // The tree is left fully hidden, and TweenCanvases has to be called to show it.
            HideCanvases();
            }

        /// <summary>
        /// Places a tech node in its row and, for each parent that is a connector already mapped in
        /// treeState, draws a line from the connector's output to this node's input that is lit
        /// once the connector's requirements are met.
        /// </summary>
        private void CreateResearchNode(BaseNodeData node, ResearchTreeRow instance)
            {
            var techNode = node as TechNodeData;

            var newNode = nodes.Add(treeState, techNode);

            // nodes.Add can return null, and in that case no name, position or lines are set.
            if (newNode != null)
                {
                newNode.name = techNode.GetNodeNameLocalisation(treeState.Agency.type, treeState.Simulation);

                var nodePosition = instance.GetPosition(node.column);

                newNode.transform.AsRectTransform().anchoredPosition = nodePosition;

                foreach (var parent in techNode.GetParentNodes())
                    {
                    if (parent is ConnectorNodeData connectorNode)
                        {
                        var mappedConnectionNode = treeState.GetMappedConnector(connectorNode);

                        if (mappedConnectionNode != null)
                            {
                            var outPosition = (Vector2)mappedConnectionNode.OutPosition;
                            var inPosition = (Vector2)newNode.InPosition;

                            // Both branches raise the connector's output point by cornerRadius and
                            // run the horizontal segment at outPositionOffset in the connector's
                            // row.
                            if (mappedConnectionNode.InputLines.Count == 1)
                                {
                                var otherNode = mappedConnectionNode.InputLines[0];

                                outPosition.y += cornerRadius;

                                DrawLine(
                                    () => connectorNode.RequirementsMet(treeState.Agency, treeState.Simulation),
                                    SmoothLine(outPosition, inPosition, outPositionOffset, mappedConnectionNode.Row));
                                }
                            else
                                {
                                outPosition.y += cornerRadius;

                                DrawLine(
                                    () => connectorNode.RequirementsMet(treeState.Agency, treeState.Simulation), 
                                    SmoothLine(outPosition, inPosition, outPositionOffset, mappedConnectionNode.Row));
                                }
                            }
                        }
                    }
                }
            }

        private void RepositionPointX(VectorLine line, int index, float offset)
            {
            var position = line.points2[index];

            position.x += offset;

            line.points2[index] = position;
            }

        private void RepositionPointY(VectorLine line, int index, float offset)
            {
            var position = line.points2[index];

            position.y += offset;

            line.points2[index] = position;
            }

        /// <summary>
        /// Places a connector node and draws a line from each mapped parent tech node to it, lit
        /// once that tech's research is completed; each line is also registered with the connector
        /// as an input.
        /// </summary>
        private void CreateConnectorNode(BaseNodeData node, ResearchTreeRow instance)
            {
            var connectorNode = node as ConnectorNodeData;

            var newNode = nodes.Add(treeState, connectorNode, instance);

            if (newNode != null)
                {
                var nodePosition = instance.GetPosition(node.column);

                newNode.transform.AsRectTransform().anchoredPosition = nodePosition;

                foreach (var parent in connectorNode.GetParentNodes())
                    {
                    if (parent is TechNodeData techNode)
                        {
                        var mappedTechNode = treeState.GetMappedNode(techNode);

                        if (mappedTechNode != null)
                            {
                            var outPosition = mappedTechNode.OutPosition;
                            var inPosition = newNode.InPosition;

                            // add a subtle curve below the input
                            inPosition.y += cornerRadius;

                            var line = DrawLine(() => treeState.IsResearchCompleted(techNode),
                                SmoothLine(outPosition, inPosition, inPositionOffset, instance));

                            newNode.RegisterLineInput(line);
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Routes a to b as: a, a corner at (a.x, y), a corner at (b.x, y), then b, where y is the
        /// row height at fraction t. When the x values differ by less than tolerance and the y
        /// values are not equal, it returns just the two end points.
        /// </summary>
        private Vector2[] SmoothLine(Vector2 a, Vector2 b, float t, ResearchTreeRow row, float tolerance = 0.01f)
            {
            if (Mathf.Abs(a.x - b.x) < tolerance && (Math.Abs(a.y - b.y) > Mathf.Epsilon))
                {
                // straight, do nothing
                return new[] { a, b };
                }

            var y = row.GetYPosition(t);
            var aLine = new Vector2(a.x, y);
            var bLine = new Vector2(b.x, y);

            // The first corner turns from the vertical leg at a into the horizontal run; the
            // second turns from the run into the vertical leg at b. At the second corner b's x
            // equals the corner's x, so it only gets an arc when the line continues downward.
            var aArc = DrawArcIfRequired(a, aLine, bLine);
            var bArc = DrawArcIfRequired(aLine, bLine, b);

            var points = new List<Vector2> { a };

            points.AddRange(aArc);
            points.AddRange(bArc);

            points.Add(b);

            return points.ToArray();
            }

        private Vector2[] DrawForcedArcLine(Vector2 a, Vector2 b, Vector2 x, float yOffset)
            {
            var centrePoint = CalculateArcCentrePosition(x, a, b);

            centrePoint.y -= cornerRadius * 2;
            centrePoint.y += yOffset;

            // arc above the inPositionOffset line so there is no doubling.
            var startingAngle = x.x > (a.x) ? 90 : 0;
            var arc = CreateArc(centrePoint, cornerSegments, cornerRadius, startingAngle, 90).ToList();

            if (x.x < a.x)
                {
                // reverse
                arc.Reverse();
                }

            arc.Add(b);

            return arc.ToArray();
            }

        /// <summary>
        /// Returns the points that replace corner b on the path from a through b to c: a quarter
        /// arc when the turn matches one of the handled directions, otherwise b alone.
        /// </summary>
        private Vector2[] DrawArcIfRequired(Vector2 a, Vector2 b, Vector2 c)
            {
            var centrePoint = CalculateArcCentrePosition(a, b, c);

            // The centre only equals b when cornerRadius is zero or all three points share both
            // coordinates, so a radius of zero yields sharp corners.
            if (centrePoint == b)
                {
                // skip drawing this, as an arc won't be required
                return new[] { b };
                }

            // Example: a=(300,100), b=(200,100), c=(200,0), r=20 gives centre (220,80); angles 90
            // to 180 run from (220,100) to (200,80).
            if (b.x < a.x && b.y > c.y)
                {
                // left -> down
                return CreateArc(centrePoint, cornerSegments, cornerRadius, 90, 90);
                }

            // Reversed so the points run from the horizontal side at 90 degrees toward the
            // vertical side at 0, in the line's direction of travel.
            if (b.x > a.x && b.y > c.y)
                {
                // right -> down
                return CreateArc(centrePoint, cornerSegments, cornerRadius, 0, 90).Reverse().ToArray();
                }

            if (Math.Abs(b.x - c.x) < Mathf.Epsilon)
                {
                // no adjustment
                return new[] { b };
                }

            if (Math.Abs(a.y - b.y) < Mathf.Epsilon)
                {
                centrePoint.y += cornerRadius;
                }

            // Example for a first corner with start (0,200), run at y=100, end x=300 and r=20:
            // centre is (20,120), and angles 180 to 262.5 go from (0,120) toward (20,100), turning
            // down into right.
            if (a.x < c.x)
                {
                // left -> up
                return CreateArc(centrePoint, cornerSegments, cornerRadius, 180, 90);
                }

            if (a.x > c.x)
                {
                // right -> up
                return CreateArc(centrePoint, cornerSegments, cornerRadius, 270, 90).Reverse().ToList().ToArray();
                }

            return new[] { b };
            }

        /// <summary>
        /// Moves corner b by cornerRadius on each axis toward the inside of the bend, judged from
        /// where a and c lie. An axis stays put only when all three points are level on it.
        /// </summary>
        private Vector2 CalculateArcCentrePosition(Vector2 a, Vector2 b, Vector2 c)
            {
            var x = b.x;
            var y = b.y;

            if (b.x < a.x || c.x > b.x)
                {
                x += cornerRadius;
                }
            else if (b.x > a.x || c.x < b.x)
                {
                x -= cornerRadius;
                }

            if (b.y < c.y || a.y > b.y)
                {
                y += cornerRadius;
                }
            else if (b.y > c.y || a.y < b.y)
                {
                y -= cornerRadius;
                }

            return new Vector2(x, y);
            }

        /// <summary>
        /// Samples count points from startingAngle in steps of arc/count, so the end angle itself
        /// is never reached: count 12 and arc 90 from 180 give 180, 187.5 … 262.5.
        /// </summary>
        private Vector2[] CreateArc(Vector2 centre, int count, float radius, float startingAngle, float arc = 90f)
            {
            var oX = centre.x;
            var oY = centre.y;

            var gridCircle = arc / count;
            var angle = startingAngle;

            var points = new Vector2[count];

            for (var i = 0; i < count; i++)
                {
                var x = oX + radius * Mathf.Cos(Mathf.Deg2Rad * angle);
                var y = oY + radius * Mathf.Sin(Mathf.Deg2Rad * angle);

                points[i] = new Vector2(x, y);

                angle += gridCircle;
                }

            return points;
            }


        /// <summary>
        /// Builds, draws and tracks a line through the given points; the line starts with the
        /// unavailable texture, and the ref's flag starts false to match, so the first Refresh only
        /// changes it if the check returns true.
        /// </summary>
        private VectorLine DrawLine(Func<bool> available, params Vector2[] points)
            {
            var texture = unavailableTexture;

            var line = new VectorLine("Research_Line", points.ToList(), texture, lineWidth, LineType.Continuous, Joins.Fill);

            var lineRef = new VectorLineRef
                {
                availableCheck = available,
                vectorLine = line,
                available = false,
                texOn = availableTexture,
                texOff = unavailableTexture
                };

            line.material = lineMaterial;
            // Anchor and pivot at the top-left with a zero offset put the line's rect corner on
            // the canvas's top-left corner, and the points are measured from there.
            line.rectTransform.anchorMin = Vector2.up;
            line.rectTransform.anchorMax = Vector2.up;
            line.rectTransform.pivot = Vector2.up;
            line.rectTransform.anchoredPosition = Vector2.zero;

            line.SetCanvas(linesCanvas, false);

            // draw using Vectrosity
            line.Draw();

            lines.Add(lineRef);

            return line;
            }

        /// <summary>
        /// Hands the mission and design id sets to every node so each one can update its filter
        /// icons.
        /// </summary>
        public void FilterNodes(HashSet<string> missionIds, HashSet<string> designIds)
            {
            nodes.ForEachNode(node => node.RefreshFilterIcons(missionIds, designIds));
            }

        /// <summary>
        /// Only scalers that were found go into the cache, so a group without one is looked up
        /// again on each call.
        /// </summary>
        private ResearchContentScaler GetScaler(CanvasGroup cg)
            {
            if (scalerCache.ContainsKey(cg))
                {
                return scalerCache[cg];
                }

            var scaler = cg.GetComponent<ResearchContentScaler>();

            if (scaler != null)
                {
                scalerCache.Add(cg, scaler);
                }

            return scaler;
            }


        /// <summary>
        /// Fades every group in canvasGroups to alpha together and returns the sequence; eraGroup
        /// jumps to alpha at once. Fading in also turns interaction, the raycaster and text back
        /// on, but a zero alpha only fades, and HideCanvases is what turns those off.
        /// </summary>
        public Tween TweenCanvases(float alpha, float duration)
            {
            canvasSequence = DOTween.Sequence();

            eraGroup.alpha = alpha;

            if (alpha > 0f)
                {
                eraGroup.blocksRaycasts = true;
                eraGroup.interactable = true;
                raycaster.enabled = true;
                }

            foreach (var cg in canvasGroups)
                {
                var scaler = GetScaler(cg);

                if (scaler != null)
                    {
                    scaler.Refresh();
                    }

                canvasSequence.Join(cg.DOFade(alpha, duration));

                if (alpha > 0)
                    {
                    cg.blocksRaycasts = true;
                    cg.interactable = true;
                    }
                }

            if (alpha > 0f && textElements != null)
                {
                for (var i = 0; i < textElements.Length; i++)
                    {
                    textElements[i].enabled = true;
                    }
                }
            
            return canvasSequence;
            }

        /// <summary>
        /// Hides the tree at once: it stops any running fade, zeroes every alpha and disables
        /// raycasts, interaction and text; textElements is null until ConstructTree has finished.
        /// </summary>
        public void HideCanvases()
            {
            canvasSequence?.Kill();

            raycaster.enabled = false;

            eraGroup.alpha = 0f;

            foreach (var cg in canvasGroups)
                {
                cg.alpha = 0f;

                cg.blocksRaycasts = false;
                cg.interactable = false;
                }

            eraGroup.blocksRaycasts = false;
            eraGroup.interactable = false;

            if (textElements != null)
                {
                for (var i = 0; i < textElements.Length; i++)
                    {
                    textElements[i].enabled = false;
                    }
                }
            }
        }
    }
