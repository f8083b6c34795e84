/*
 * Holds account name and avatar references and hides its object on Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class XboxAccountUI : MonoBehaviour
{
    public TextMeshProUGUI accountNameText;        
    public RawImage avatarImage;

    private bool isDirty;

    private void Start()
    {
        gameObject.SetActive(false);
    }
}
