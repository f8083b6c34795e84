/*
 * Adds an editor context-menu action that re-aligns the referenced CameraPresentationHelper to its
 * presentation pivot.
 */
using Valrovel.Gameplay;
using UnityEngine;

namespace Code.Gameplay.Attach
{
    public class TestPivot : MonoBehaviour
    {
        public Transform pivot;
        public CameraPresentationHelper presentation;
        [ContextMenu("Correct Pivot")]
        public void AdjustPivotPosition()
        {
            presentation.SetLocalPositionToPresentationPivot();
        }
    }
}
