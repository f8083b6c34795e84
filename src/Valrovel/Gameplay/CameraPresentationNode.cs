/*
 * Marks a point for the presentation camera to frame and stores the radius that
 * CameraPresentationHelper scales and reads.
 */
using UnityEngine;
using System;

namespace Valrovel.Gameplay
{
    [Serializable]
    public class CameraPresentationNode : MonoBehaviour
    {
        public float radius = 1f;

        private void OnDrawGizmosSelected()
        {
            DrawGizmo();
        }

        public void DrawGizmo()
        {
            if (transform == null)
            {
                return;
            }
        }
    }
}
