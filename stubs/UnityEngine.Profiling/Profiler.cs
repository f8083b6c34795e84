// Stand-in for the Unity engine (UnityEngine.Profiling): the profiler; there is none here, so its calls do nothing.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void EndThreadProfiling() { }
    }
}
