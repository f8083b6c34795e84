/*
 * Plain stat line that writes a key and a value into two text setters and exposes its background
 * Image to callers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipStatItem : MonoBehaviour
    {
        [SerializeField] private TextSetter key;
        [SerializeField] private TextSetter value;
        [SerializeField] private Image background;

        public Image Background { get => background; }

        public void Set(string key, string value)
        {
            this.key.text = key;
            this.value.text = value;
        }
    }
}
