using UnityEngine;

/// <summary>
/// Marker component for the path's end icon. MissionPath sets its sprite, colour, scale and
/// position.
/// </summary>
public class MissionPathIcon : MonoBehaviour
{
    //It should HAVE a sprite renderer
    public SpriteRenderer spriteRenderer;
}
