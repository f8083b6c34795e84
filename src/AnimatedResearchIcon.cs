/*
 * Exposes the color of a serialized background Image as a read-write property that reads and
 * writes it directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedResearchIcon : MonoBehaviour
{
    [SerializeField]
    private Image background;

    public Color Color
    {
        get { return background.color; }
        set { background.color = value; }
    }
}
