/*
 * Shows one key/value stat pair through two text setters and exposes its background image so
 * callers can restyle it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Research
{
    public class ResearchTreeDetailsStat : MonoBehaviour
    {
        [SerializeField] private TextSetter key;
        [SerializeField] private TextSetter value;

        [SerializeField] private Image background;

        public Image Background => background;

        public void Set(string key, string value)
        {
            this.key.text = key;
            this.value.text = value;
        }
    }
}
