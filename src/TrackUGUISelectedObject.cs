/*
 * Copies the EventSystem's currently selected GameObject into a serialized field every frame so it
 * shows in the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TrackUGUISelectedObject : MonoBehaviour
{
    [SerializeField]
    private GameObject selected;

    private void Update()
    {
        selected = EventSystem.current.currentSelectedGameObject;
    }
}
