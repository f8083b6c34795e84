/*
 * Switches one UI image between two inspector-set colours, dark or default, on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDarkMode : MonoBehaviour
{
    [SerializeField] private Image backgroundToDarken;

    [Space]
    [SerializeField] private Color defaultColor;
    [SerializeField] private Color darkenColor;
    
    public void SetDarkMode(bool setDarkMode)
    {
        backgroundToDarken.color = setDarkMode ? darkenColor : defaultColor;
    }
}
