/*
 * Sets the ScrollRect's scroll sensitivity each time it is enabled: a base of 100 times the kbam
 * mouseScrollSensitivity setting on Controller.Instance, or 100 alone when the controller, its
 * settings or kbam is null.
 */
using UnityEngine.UI;
using Valrovel.View;

/// <summary>
/// Scroll Rect whose scroll sensitivity follows the mouse scroll sensitivity setting.
/// </summary>
public class ExtendedScrollRect : ScrollRect
{
    const float DefaultSensitivity = 100;

    protected override void OnEnable()
    {
        base.OnEnable();
        SetScrollSensitivity();
    }

    private void SetScrollSensitivity()
    {
        if(Controller.Instance == null || Controller.Instance.settings == null || Controller.Instance.settings.kbam == null)
        {
            this.scrollSensitivity = DefaultSensitivity;
            return;
        }

        var sensitivity = Controller.Instance.settings.kbam.mouseScrollSensitivity;
        // For example, a setting of 0.5 gives a sensitivity of 50.
        this.scrollSensitivity = sensitivity * DefaultSensitivity;
    }
}
