using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Pointer hit test that also accepts UI graphics within a radius of the pointer, ranking them like
/// GraphicRaycaster results plus the radial distance.
/// </summary>
public static class CirclecastExtensionMethods
{
    public static bool debug = false;

    public struct CircleCastResult
    {
        public GameObject gameObject
        {
            get => m_GameObject;
            set => m_GameObject = value;
        }

        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;

        public Vector3 worldNormal;

        public Vector2 screenPosition;

        public bool isValid
        {
            get => m_IsValid;
            set => m_IsValid = value;
        }

        public int displayIndex;
        private GameObject m_GameObject;

        private bool m_IsValid;

        /// <summary>
        /// Squared distance in local units from the pointer to the graphic's rectangle; 0 when the
        /// pointer is inside it.
        /// </summary>
        public float radialDistance;
    }

    private struct CircleCastGraphic
    {
        public Graphic graphic;

        public float distance;

        public CircleCastGraphic(Graphic g, float f)
        {
            graphic = g;
            distance = f;
        }
    }

    /// <summary>
    /// Shared scratch list, cleared on each cast, so casts must not run concurrently or re-enter.
    /// </summary>
    private static List<CircleCastGraphic> m_CircleCastResults = new List<CircleCastGraphic>();



    /// <summary>
    /// radialDistance and displayIndex are dropped because RaycastResult has no such fields.
    /// </summary>
    public static RaycastResult ConvertToRaycastResult(CircleCastResult result)
    {
        RaycastResult mcr = new RaycastResult
        {
            gameObject = result.gameObject,
            module = result.module,
            distance = result.distance,
            screenPosition = result.screenPosition,
            index = result.index,
            depth = result.depth,
            sortingLayer = result.sortingLayer,
            sortingOrder = result.sortingOrder,
            worldPosition = result.worldPosition,
            worldNormal = result.worldNormal
        };

        return mcr;
    }




    /// <summary>
    /// Appends to resultAppendList without clearing it, so index continues from the entries already
    /// there.
    /// </summary>
    public static void Circlecast(this GraphicRaycaster raycaster, PointerEventData eventData, float radius, List<CircleCastResult> resultAppendList)
    {
        var canvas = raycaster.GetComponent<Canvas>(); //get the canvas
        if (canvas == null)
            return;

        var foundGraphics = GraphicRegistry.GetGraphicsForCanvas(canvas);
        //Get the list of target Graphics
        if (foundGraphics == null || foundGraphics.Count == 0)
            return;

        int displayIndex;

        var currentEventCamera = default(Camera);
        var type = canvas.renderMode;
        // A screen-space camera canvas without a camera behaves like an overlay for hit tests.
        if (type == RenderMode.ScreenSpaceOverlay || (type == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null))
            currentEventCamera = null;
        else
            currentEventCamera = canvas.worldCamera != null ? canvas.worldCamera : Camera.main;

        if (type == RenderMode.ScreenSpaceOverlay || currentEventCamera == null)
            displayIndex = canvas.targetDisplay;
        else
            displayIndex = currentEventCamera.targetDisplay;

        var eventPosition = Display.RelativeMouseAt(eventData.position);
        if (eventPosition != Vector3.zero)
        {
            // We support multiple display and display identification based on event position.

            int eventDisplayIndex = (int)eventPosition.z;

            // Discard events that are not part of this display so the user does not interact with multiple displays at once.
            if (eventDisplayIndex != displayIndex)
                return;
        }
        else
        {
            // The multiple display system is not supported on all platforms, when it is not supported the returned position
            // will be all zeros so when the returned index is 0 we will default to the event data to be safe.
            eventPosition = eventData.position;

            // We dont really know in which display the event occured. We will process the event assuming it occured in our display.
        }

        // Convert to view space
        Vector2 pos;
        if (currentEventCamera == null)
        {
            // Multiple display support only when not the main display. For display 0 the reported
            // resolution is always the desktops resolution since its part of the display API,
            // so we use the standard none multiple display method. (case 741751)
            float w = Screen.width;
            float h = Screen.height;
            // Display 0 keeps the Screen size; other displays use their own system resolution so
            // the viewport fraction stays 0 to 1.
            if (displayIndex > 0 && displayIndex < Display.displays.Length)
            {
                w = Display.displays[displayIndex].systemWidth;
                h = Display.displays[displayIndex].systemHeight;
            }
            // For example a pointer at (960, 540) on a 1920x1080 screen gives (0.5, 0.5).
            pos = new Vector2(eventPosition.x / w, eventPosition.y / h);
        }
        else
            pos = currentEventCamera.ScreenToViewportPoint(eventPosition);

        // If it's outside the camera's viewport, do nothing
        if (pos.x < 0f || pos.x > 1f || pos.y < 0f || pos.y > 1f)
            return;

        // Cast a ray into the screen
        float hitDistance = float.MaxValue;

        Ray ray = new Ray();
        if (currentEventCamera != null)
            ray = currentEventCamera.ScreenPointToRay(eventPosition);

        // Blocking objects are reported but not applied, so 3D or 2D geometry never occludes these
        // hits.
        if (canvas.renderMode != RenderMode.ScreenSpaceOverlay && raycaster.blockingObjects != GraphicRaycaster.BlockingObjects.None)
        {
            Debug.LogError("Circlecast does not support blockingobjects.");
        }

        m_CircleCastResults.Clear();
        Circlecast(canvas, currentEventCamera, eventPosition, radius, foundGraphics, m_CircleCastResults);

        int totalCount = m_CircleCastResults.Count;
        for (var index = 0; index < totalCount; index++)
        {
            var go = m_CircleCastResults[index].graphic.gameObject;
            bool appendGraphic = true;

            if (raycaster.ignoreReversedGraphics)
            {
                if (currentEventCamera == null)
                {
                    // If we don't have a camera we know that we should always be facing forward
                    var dir = go.transform.rotation * Vector3.forward;
                    appendGraphic = Vector3.Dot(Vector3.forward, dir) > 0;
                }
                else
                {
                    // If we have a camera compare the direction against the cameras forward.
                    var cameraFoward = currentEventCamera.transform.rotation * Vector3.forward;
                    var dir = go.transform.rotation * Vector3.forward;
                    appendGraphic = Vector3.Dot(cameraFoward, dir) > 0;
                }
            }

            // Ignore points behind the canvas even if the text is in front of the canvas.
            if (appendGraphic)
            {
                float distance = 0;
                Transform trans = go.transform;
                Vector3 transForward = trans.forward;

                // Overlay or camera-less canvases get distance 0, since no ray exists to
                // intersect.
                if (currentEventCamera == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                    distance = 0;
                else
                {
                    // http://geomalgorithms.com/a06-_intersect-2.html
                    distance = (Vector3.Dot(transForward, trans.position - ray.origin) / Vector3.Dot(transForward, ray.direction));

                    // Check to see if the go is behind the camera.
                    if (distance < 0)
                        continue;
                }

                // hitDistance is never lowered here, so this only drops infinite distances from a
                // ray parallel to the graphic.
                if (distance >= hitDistance)
                    continue;

                var castResult = new CircleCastResult
                {
                    gameObject = go,
                    module = raycaster,
                    distance = distance,
                    screenPosition = eventPosition,
                    index = resultAppendList.Count,
                    depth = m_CircleCastResults[index].graphic.depth,
                    sortingLayer = canvas.sortingLayerID,
                    sortingOrder = canvas.sortingOrder,
                    worldPosition = ray.origin + ray.direction * distance,
                    worldNormal = -transForward,
                    radialDistance = m_CircleCastResults[index].distance
                };

                resultAppendList.Add(castResult);
            }
        }
    }

    /// <summary>
    /// Comparison for List.Sort; the higher camera depth, sort priority, sorting layer and order
    /// come first, then the closer radius.
    /// </summary>
    public static int CirclecastComparer(CircleCastResult lhs, CircleCastResult rhs)
    {
        if (lhs.module != rhs.module)
        {
            var lhsEventCamera = lhs.module.eventCamera;
            var rhsEventCamera = rhs.module.eventCamera;
            // Camera depth is compared only when both modules have a camera; otherwise it falls
            // through to the priorities.
            if (lhsEventCamera != null && rhsEventCamera != null && lhsEventCamera.depth != rhsEventCamera.depth)
            {
                // need to reverse the standard compareTo
                if (lhsEventCamera.depth < rhsEventCamera.depth)
                    return 1;
                if (lhsEventCamera.depth == rhsEventCamera.depth)
                    return 0;
                return -1;
            }

            if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);

            if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
                return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
        }

        if (lhs.sortingLayer != rhs.sortingLayer)
        {
            // Uses the layer value to properly compare the relative order of the layers.
            var rid = SortingLayer.GetLayerValueFromID(rhs.sortingLayer);
            var lid = SortingLayer.GetLayerValueFromID(lhs.sortingLayer);
            return rid.CompareTo(lid);
        }

        if (lhs.sortingOrder != rhs.sortingOrder)
            return rhs.sortingOrder.CompareTo(lhs.sortingOrder);

        // Radial distance ranks ahead of hierarchy depth, so a graphic under the pointer beats a
        // nearer-drawn one only touched by the radius.
        if (lhs.radialDistance != rhs.radialDistance)
        {
            return lhs.radialDistance.CompareTo(rhs.radialDistance);
        }

        // Hierarchy depth is meaningful only within the same root canvas.
        if (lhs.depth != rhs.depth && lhs.module.rootRaycaster == rhs.module.rootRaycaster)
            return rhs.depth.CompareTo(lhs.depth);

        if (lhs.distance != rhs.distance)
            return lhs.distance.CompareTo(rhs.distance);

        return lhs.index.CompareTo(rhs.index);
    }

    private static Vector3[] worldCorners = new Vector3[4];

    private static Rect GetScreenCoordinates(RectTransform uiElement)
    {
        uiElement.GetWorldCorners(worldCorners); //Get the corner position in world space

        Rect result = new Rect(
            worldCorners[0].x,
            worldCorners[0].y,
            worldCorners[2].x - worldCorners[0].x,
            worldCorners[2].y - worldCorners[0].y);

        return result;
    }

    private static void Circlecast(Canvas canvas, Camera eventCamera, Vector2 pointerPosition, float radius, IList<Graphic> foundGraphics, List<CircleCastGraphic> results)
    {
        // Comparing squared lengths avoids a square root per graphic.
        var squareRadius = radius * radius;

        int totalCount = foundGraphics.Count;
        for (int i = 0; i < totalCount; ++i)
        {
            Graphic graphic = foundGraphics[i];

            Vector2 localPos;

            // Requires the pointer to project onto the graphic's plane; graphics with depth -1 are
            // not drawn this frame and are skipped.
            if (graphic.raycastTarget
                && graphic.depth != -1
                && !graphic.canvasRenderer.cull
                && RectTransformUtility.ScreenPointToLocalPointInRectangle(graphic.rectTransform, pointerPosition, eventCamera, out localPos))
            {
                var rect = graphic.rectTransform.rect;

                //Transform position to local space, and then because the pivot is not necessarily in the middle
                //we add offset the rect so that it is
                var tempPos = localPos;
                // Shifts the local point so the rectangle spans 0 to width and 0 to height
                // whatever the pivot.
                tempPos.x += graphic.rectTransform.pivot.x * rect.width;
                tempPos.y += graphic.rectTransform.pivot.y * rect.height;

                //Here we just calculate how far away we are from the rectangle
                Vector2 delta = Vector2.zero;

                // Each axis adds only the distance outside the rectangle, so delta is zero along
                // an axis the point lies within.
                if (tempPos.x < 0)
                    delta.x = -tempPos.x;

                else if (tempPos.x > rect.width)
                    delta.x = tempPos.x - rect.width;

                if (tempPos.y < 0)
                    delta.y = -tempPos.y;
                else if (tempPos.y > rect.height)
                    delta.y = tempPos.y - rect.height;

                //If we find one that's within the radius we're good
                if (delta.sqrMagnitude <= squareRadius)
                {
                    //Center the local position so that we are dealing only with radius
                    var center = new Vector2(-(graphic.rectTransform.pivot.x - .5f) * rect.width, -(graphic.rectTransform.pivot.y - .5f) * rect.height);

                    // Distance from the rectangle centre minus the radius gives how far the test
                    // point may be pulled towards the centre.
                    var localPoint = localPos - center;
                    //My position relative to the closest side of the rectangle
                    var relativePos = localPoint.magnitude - radius;

                    //if you haven't gone past it, there's not point to move you back
                    if (relativePos < 0)
                        relativePos = 0;


                    //Name up a offset point
                    var offsetPoint = graphic.rectTransform.rect.center;

                    var VtoCenter = localPos - offsetPoint;
                    //Apply that offset from the *real* position so we can get a final point
                    var sillyCorrectionPoint = localPos - VtoCenter.normalized * relativePos;

                    var screenPos = Vector3.zero;
                    var cansee = false;

                    if (eventCamera != null)
                    {
                        screenPos = eventCamera.WorldToScreenPoint(graphic.rectTransform.TransformPoint(sillyCorrectionPoint));
                        //I'm not sure if this is the best test to do to make sure the point is visible
                        if (screenPos.z > eventCamera.farClipPlane)
                            cansee = true;
                    }
                    else
                        screenPos = RectTransformUtility.WorldToScreenPoint(null, graphic.rectTransform.TransformPoint(sillyCorrectionPoint));


                    if (!cansee && //Make sure the point it's at isn't behind the camera
                        graphic.Raycast(screenPos, eventCamera))
                    {
                        // Stores the squared gap, not the linear one, as the ranking distance.
                        results.Add(new CircleCastGraphic(graphic, delta.sqrMagnitude));
                    }
                    else
                    {

                        if (debug)
                            Debug.Log(graphic + " behind clip plane? " + cansee.ToString() + " OR FAILED RAYCAST\n" +
                                      "Original screen point: " + pointerPosition + " adjusted: " + screenPos + " (local: " + localPos + " => " + sillyCorrectionPoint + " MOVE: " + relativePos +
                                      ") Center relative: " + localPoint + " center: " + center, graphic.gameObject);
                    }
                }
            }
        }
    }
}

/// <summary>
/// Unordered list with a linear scan on Dequeue, O(n) per removal; ties return the earliest
/// enqueued, and an empty queue throws.
/// </summary>
public class PriorityQueue<T>
{
    private List<KeyValuePair<T, double>> elements = new List<KeyValuePair<T, double>>();

    public int Count
    {
        get { return elements.Count; }
    }

    public void Clear()
    {
        elements.Clear();
    }

    public void Enqueue(T item, double priority)
    {
        elements.Add(new KeyValuePair<T, double>(item, priority));
    }

    public T Dequeue()
    {
        int bestIndex = 0;

        for (int i = 0; i < elements.Count; i++)
        {
            if (elements[i].Value < elements[bestIndex].Value)
            {
                bestIndex = i;
            }
        }

        T bestItem = elements[bestIndex].Key;
        elements.RemoveAt(bestIndex);
        return bestItem;
    }
}
