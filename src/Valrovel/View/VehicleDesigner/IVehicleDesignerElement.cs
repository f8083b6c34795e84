namespace Valrovel.View.VehicleDesigner
{
    /// <summary>
    /// A part of the vehicle designer screen: set up once with the screen, then enabled with the
    /// designer state while its stage is active.
    /// </summary>
    public interface IVehicleDesignerElement
    {
        void Initialise(VehicleDesignerScreen screen);
        void Enable(VehicleDesignerState state);
        void Disable();
    }
}
