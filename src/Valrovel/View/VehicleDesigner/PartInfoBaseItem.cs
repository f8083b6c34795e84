/*
 * Base for a row in a part info panel, letting callers tint its background and subclasses pass
 * tooltip data to its tutorial tooltip event.
 */
using UnityEngine;
using UnityEngine.UI;
using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View.VehicleDesigner
{
    public class PartInfoBaseItem : MonoBehaviour
    {
        [Header("Background")] 
        [SerializeField] private Image background;
        [SerializeField] private TutorialTooltipEvent tooltipEvent;

        public void SetBackgroundColor(Color c)
        {
            background.color = c;
        }

        protected virtual void SetTooltipData(TutorialTooltipData data)
        {
            tooltipEvent.SetTooltipData(data);
        }
    }
}
