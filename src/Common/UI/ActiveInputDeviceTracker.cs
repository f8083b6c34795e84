using System;
using InControl;

/// <summary>
/// Tracks which kind of device gave the last input, so prompts and cursors can follow it. Only a
/// device that is attached and used switches the source; with none, the source stays keyboard and
/// mouse.
/// </summary>
public class ActiveInputDeviceTracker : MonoBehaviourSingleton<ActiveInputDeviceTracker>
{
    public enum SourceType
    {
        KeyboardAndMouse,
        Keyboard,
        Mouse,
        Controller,
        Touch
    }

    public event Action<SourceType> OnSourceSwitched;

    public SourceType lastSource { get; private set; } = SourceType.KeyboardAndMouse;

    public static bool LastSourceWasController => instance.lastSource == SourceType.Controller;
    public static bool LastSourceWasMouse => instance.lastSource == SourceType.Mouse || instance.lastSource == SourceType.KeyboardAndMouse;
    public static bool LastSourceWasKeyboard => instance.lastSource == SourceType.Keyboard || instance.lastSource == SourceType.KeyboardAndMouse;

    private void Update()
    {
        InputDevice device = InputManager.ActiveDevice;
        if (device != null && device.IsAttached && device.AnyButtonWasPressed)
        {
            SetSource(SourceType.Controller);
        }
    }

    public void SetSource(SourceType source)
    {
        if (source == lastSource)
        {
            return;
        }

        lastSource = source;
        OnSourceSwitched?.Invoke(source);
    }
}
