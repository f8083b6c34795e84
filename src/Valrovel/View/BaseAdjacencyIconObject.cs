/*
 * An adjacency icon that stores an adjacency link as its data and shows child objects picked by a
 * state and a positive or negative flag. SetState hides every mapped object, then shows those
 * whose state and sign both match. It skips all of this work when the pair is the same as on the
 * last call.
 */
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.View
{
    public class BaseAdjacencyIconObject : BaseObject
    {
        public enum State
        {
            PR, Research, Engineering
        }

        [SerializeField] private StateMapper[] stateMappers;
        public Data.Building.AdjacencyLink adjacencyLink = new Data.Building.AdjacencyLink();

        public override IBaseData GetData()
        {
            return adjacencyLink;
        }

        public override void SetData(IBaseData data)
        {
            // A null or wrongly typed argument becomes a fresh empty link, so this method never
            // stores null.
            adjacencyLink = (data as Data.Building.AdjacencyLink) ?? new Data.Building.AdjacencyLink();
        }

        /// <summary>
        /// Nullable so that the first SetState call never matches and always applies, even for PR
        /// with positive set to false.
        /// </summary>
        private State? lastState;
        private bool lastPositive;
        public void SetState(State state, bool positive = true)
        {
            State? newState = state;
            if(lastState == newState && lastPositive == positive)
            {
                return;
            }

            // Everything is hidden first so that a state change leaves no earlier icon visible;
            // mappers without an object are skipped.
            foreach(var mapper in stateMappers)
            {
                if (mapper.gameObject)
                {
                    mapper.gameObject.SetActive(false);
                }
            }

            foreach (var mapper in stateMappers)
            {
                if (!mapper.gameObject)
                {
                    continue;
                }

                // More than one mapper may match, and every match is shown.
                if (mapper.state == state && mapper.isPositive == positive)
                {
                    mapper.gameObject.SetActive(true);
                }
            }

            lastState = newState;
            lastPositive = positive;
        }

        [System.Serializable]
        private struct StateMapper
        {
            public State state;
            public bool isPositive;
            public GameObject gameObject;
        }
    }
}
