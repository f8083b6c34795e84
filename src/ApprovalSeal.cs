/*
 * Write-only Text property that forwards its value to the text of a serialized AutoLocalise
 * component.
 */
using UnityEngine;

public class ApprovalSeal : MonoBehaviour
{
    [SerializeField]
    private AutoLocalise text;

    public string Text
    {
        set { text.text = value; }
    }
}
