/// <summary>
/// How the control points either side of a bezier path point move together: freely, or kept on
/// one line through the point.
/// </summary>
public enum BezierControlPointMode
{
    Free,
    Aligned,
}
