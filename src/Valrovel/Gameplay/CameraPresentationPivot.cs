/*
 * Pivot marker that, when selected in the editor, draws a magenta debug point at its world
 * position.
 */
using UnityEngine;
using System;

namespace Valrovel.Gameplay
{
    [Serializable]
    public class CameraPresentationPivot : MonoBehaviour
    {
        private void OnDrawGizmosSelected()
        {
            DebugExtension.DebugPoint(transform.position, Color.magenta, 5, 0, true);
        }
    }
}
