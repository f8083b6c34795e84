namespace Valrovel.View.Payload
{
    /// <summary>
    /// A part of the payload select screen that is enabled with the screen's state while its
    /// stage is active.
    /// </summary>
    public interface IPayloadSelectElement
    {
        void Enable(PayloadSelectState state);
        void Disable();
    }
}
