/// <summary>
/// A plain object that exists once, made on first use.
/// </summary>
public static class Singleton<T> where T : class, new()
{
    static T _instance;

    public static T instance => _instance ?? (_instance = new T());
}
