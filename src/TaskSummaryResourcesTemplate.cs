/*
 * Fills one resource row: setter-only properties push the amount text and icon sprite into
 * serialized references, and SetColor chooses the task or bonus text colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TaskSummaryResourcesTemplate : MonoBehaviour
{
    [SerializeField] Color taskText;
    [SerializeField] Color bonusText;
    
    [SerializeField] private Image icon;

    [SerializeField] private TextSetter amount;

    public string Amount
    {
        set { amount.text = value; }
    }

    public Sprite Icon
    {
        set { icon.sprite = value; }
    }

    public void SetColor(bool isTask)
    {
        amount.GetComponent<TextMeshProUGUI>().color = isTask ? taskText : bonusText;
    }
}
