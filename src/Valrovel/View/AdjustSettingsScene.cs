/*
 * A scene controller that shows or hides a brightness adjustment object on request.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class AdjustSettingsScene : SceneController
    {
        public GameObject brightnessAdjust;

        public void SetBrightnessAdjust(bool b)
        {
            brightnessAdjust.gameObject.SetActive(b);
        }
    }
}
