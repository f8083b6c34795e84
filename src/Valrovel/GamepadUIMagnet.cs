/*
 * Holds per-axis horizontal and vertical flags, both on by default, and has no behaviour.
 */
using UnityEngine;

namespace Valrovel
{
    public class GamepadUIMagnet : MonoBehaviour
    {
        public bool attractHorizontal = true;
        public bool attractVertical = true;
    }
}
