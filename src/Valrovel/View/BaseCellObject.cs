/*
 * Shows a single grid cell's visual state by switching on the child objects mapped to the
 * requested state and switching off every other mapped object. The cell occupies only its own
 * coordinates. Its saved data holds just those coordinates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View
{
    public class BaseCellObject : BaseGridObject
    {
        [SerializeField]
        private StateMapper[] stateMappers = null;

        private EState? lastState = null;

        public override IEnumerable<IntVector2> Cells { get { yield return Coordinates; } }

        public void SetState(EState state)
        {
            // The first call always runs because lastState starts as null. Later repeats of the
            // same state return early without touching any objects.
            if (lastState == state)
                return;

            // All objects are deactivated in a separate pass first. This way, an object listed
            // under several states stays on if any of its entries matches. If no entry matches,
            // every mapped object ends up inactive.
            for (int i = 0; i < stateMappers.Length; i++)
            {
                var stateMapper = stateMappers[i];

                if (stateMapper.gameObject)
                    stateMapper.gameObject.SetActive(false);
            }

            for (int i = 0; i < stateMappers.Length; i++)
            {
                var stateMapper = stateMappers[i];

                if (stateMapper.gameObject && stateMapper.state == state)
                    stateMapper.gameObject.SetActive(true);
            }

            lastState = state;
        }

        public override IBaseData GetData()
        {
            return new Data.BaseGridData { coordinates = Coordinates };
        }

        public override void SetData(IBaseData data)
        {
            // Data of any other type is ignored, and the coordinates are left unchanged.
            if (data is Data.BaseGridData baseGridData)
            {
                Coordinates = baseGridData.coordinates;
            }
        }

        public enum EState
        {
            Default,
            Building,
            Blocker,
            Placement_Valid,
            Placement_Invalid_Blocker,
            Placement_Invalid_Building,
            Modifier_Positive,
            Modifier_Negative,
            Modifier_Neutral,
            Hidden
        }

        [System.Serializable]
        private struct StateMapper
        {
            public EState state;
            public GameObject gameObject;
        }

        private void OnDrawGizmos()
        {
            if (gameObject.activeSelf)
            {
                // This also draws before SetState has ever been called, because a null lastState
                // is not equal to Hidden.
                if (lastState != EState.Hidden)
                {
                    Gizmos.color = new Color(1f, 1f, 1f, 0.25f);
                    Gizmos.DrawWireCube(transform.localPosition, new Vector3(1f, 0.1f, 1f));
                    Gizmos.DrawCube(transform.localPosition, new Vector3(1f, 0.1f, 1f));
                }
            }
        }
    }
}
