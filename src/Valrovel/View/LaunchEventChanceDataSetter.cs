/*
 * Stores a launch event's chance and rating for data binding and picks which tooltip data to show.
 * Each value is exposed through its own IDataBinding interface. The sounding-rocket flag chooses
 * between the two tooltip assets.
 */
using static Valrovel.Data;
using Valrovel.Tutorial.Tooltips;
using UnityEngine;

namespace Valrovel.View
{
    public class LaunchEventChanceDataSetter : MonoBehaviour, IDataBinding<int>, IDataBinding<Mission.LaunchResult.LaunchEvent.Rating>
    {
        [Header("Tooltip Data")]
        [SerializeField] private TutorialTooltipEvent tooltipEvent;
        [Space]
        [SerializeField] private TutorialTooltipData defaultTooltip;
        [SerializeField] private TutorialTooltipData soundingRocketTooltip;

        /// <summary>
        /// Serialized, so the inspector value applies until the three-argument Set overwrites it.
        /// The two-argument Set leaves it unchanged.
        /// </summary>
        [SerializeField] private Mission.LaunchResult.LaunchEvent.Rating rating;
        int chance;

        /// <summary>
        /// Changes only the chance; the rating keeps its previous value.
        /// </summary>
        public void Set(int chance, bool isSoundingRocket = false)
        {
            this.chance = chance;
            SetTooltip(isSoundingRocket);
        }

        public void Set(int chance, Mission.LaunchResult.LaunchEvent.Rating rating, bool isSoundingRocket = false)
        {
            this.chance = chance;
            this.rating = rating;
            SetTooltip(isSoundingRocket);
        }

        private void SetTooltip(bool isSoundingRocket)
        {
            var toolTip = isSoundingRocket ? soundingRocketTooltip : defaultTooltip;
            tooltipEvent.SetTooltipData(toolTip);
        }

        public int GetBinding()
        {
            return chance;
        }

        /// <summary>
        /// Implemented explicitly because it differs from the int GetBinding only in return type.
        /// Callers must reach it through an IDataBinding&lt;Rating&gt; reference.
        /// </summary>
        Mission.LaunchResult.LaunchEvent.Rating IDataBinding<Mission.LaunchResult.LaunchEvent.Rating>.GetBinding()
        {
            return rating;
        }
    }
}
