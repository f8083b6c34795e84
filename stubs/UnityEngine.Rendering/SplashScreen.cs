// Stand-in for the Unity engine (UnityEngine.Rendering): the player's splash screen; this build has no splash to show, so it is finished from the start.
namespace UnityEngine.Rendering
{
    public static class SplashScreen
    {
        public static bool isFinished { get { return true; } }

        public static void Begin() { }

        public static void Draw() { }
    }
}
