/*
 * Shows one resource cost as an icon looked up by name plus its number. The number is coloured
 * positiveColor for zero or more and negativeColor below zero. Set assigns the lookup's output
 * sprite whether or not the lookup succeeded.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Valrovel.View
{
    public class MissionGameplayCostElement : MonoBehaviour 
    {
        [SerializeField] private Image resourceIcon;
        [SerializeField] private TextSetter valueText;
        
        [SerializeField] private Color positiveColor = Color.white;
        [SerializeField] private Color negativeColor = Color.red;
        
        public void Set(string resourceName, int cost)
        {
            ViewData.TryGetResourceSprite(resourceName, out Sprite icon);
            resourceIcon.sprite = icon;
            valueText.text = cost.ToString();
            valueText.color = (cost >= 0) ? positiveColor : negativeColor;
        }
    }
}
