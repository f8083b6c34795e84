namespace Valrovel
{
    /// <summary>
    /// The data behind an object placed on the base grid (a building, a blocker, the environment,
    /// a grid cell); each base object is set up from one.
    /// </summary>
    public interface IBaseData
    {
    }
}
