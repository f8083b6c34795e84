// The program's start: what the engine's player does, and no more. It loads scene 0
// (SplashDelayScene), whose splash loads the core scene holding Controller, then runs frames until
// Application.Quit.
using UnityEngine;
using UnityEngine.SceneManagement;
using Valrovel.View;

public static class Program
{
    // The scenes of the build, by index: scene 1 is the core scene, named after its root component
    // (which also makes the build reference the game's scripts, as the player loads them).
    static readonly string[] buildScenes = { "SplashDelayScene", typeof(Controller).Name };

    public static int Main(string[] args)
    {
        Boot();
        while (!Engine.quitRequested)
            Engine.Step();
        return 0;
    }

    /// <summary>Loads scene 0 as the player does on launch. Tests call this too, then pump frames.</summary>
    public static void Boot()
    {
        Engine.Reset();
        SceneManager.buildScenes.Clear();
        SceneManager.buildScenes.AddRange(buildScenes);
        SceneManager.LoadScene(0);
    }
}
