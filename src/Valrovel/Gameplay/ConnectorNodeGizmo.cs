/*
 * Holds a node radius, 1 by default, and routes the editor's selected-gizmo callback to DrawGizmo.
 */
using UnityEngine;

namespace Valrovel.Gameplay
{
    public class ConnectorNodeGizmo : MonoBehaviour
    {
        public float nodeRadius = 1f;
        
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
