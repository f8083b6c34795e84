/*
 * Whenever the UI element is selected, turns on every object in one list and turns off every
 * object in the other. Deselection changes nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Valrovel.View.Elements
{
    public class EnableWhenSelected : MonoBehaviour, ISelectHandler
    {
        [SerializeField] private GameObject[] enableObjects;
        [SerializeField] private GameObject[] disableObjects;

        public void OnSelect(BaseEventData eventData)
        {
            foreach (var element in enableObjects)
            {
                element.SetActive(true);
            }

            foreach (var element in disableObjects)
            {
                element.SetActive(false);
            }
        }
    }
}
