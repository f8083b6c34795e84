// Stand-in for the Unity engine (UnityEngine.Assertions): the namespace is imported by the game though none of its members is called.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
