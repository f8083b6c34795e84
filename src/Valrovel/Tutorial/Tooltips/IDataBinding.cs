namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// Gives the value of type T that a view shows, so tooltips and tutorial checks bound to the
    /// view can read it.
    /// </summary>
    public interface IDataBinding<T>
    {
        T GetBinding();
    }
}
