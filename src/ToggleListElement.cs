/*
 * List row whose toggle runs a stored action each time it switches on; Setup writes the label,
 * stores the action and switches the toggle off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleListElement : MonoBehaviour
{
    [SerializeField] 
    private Toggle toggle;

    [SerializeField] 
    private TextSetter label;
    
    [SerializeField]
    private Image background;

    private System.Action action;

    public string text
    {
        set => label.text = value;
    }
    
    public bool interactable
    {
        set => toggle.interactable = value;
    }

    public Color color
    {
        set => background.color = value;
    }

    private void Awake()
    {
        toggle.onValueChanged.AddListener(active =>
        {
            if(active) action.Invoke();
        });
    }

    public void Setup(string label, System.Action action)
    {
        this.label.text = label;
        this.action = action;
        // If the toggle was on, this fires the listener with false, which runs no action.
        toggle.isOn = false;
    }
}
