/*
 * Holds Inspector references to the toolbar's build toggle, a new-buildings icon, and the cancel,
 * back, move and clear buttons; it extends BaseScreenElement without adding behaviour.
 */
using Valrovel.View;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BaseToolBarElement : Valrovel.View.BaseScreenElement
{
    [Header("Toggle elements")] 
    
        public Toggle buildToggle;
        public Button buttonCancel;
        public GameObject newBuildingsIcon;

    [Header("Button elements")] 
        
        public Button buttonBack;
        public Button buttonMove;
        public Button buttonClear;
    
        
        
    
}
