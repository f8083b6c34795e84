// The program's start: what the engine's player does, and no more. It loads scene 0
// (SplashDelayScene), whose splash loads the core scene holding Controller, then runs frames until
// Application.Quit.
using UnityEngine;
using UnityEngine.SceneManagement;
using Valrovel.View;

public static class Program
{
    // The scenes of the build, by index: scene 1 is the core scene, named after its root component.
    static readonly string[] buildScenes = { "SplashDelayScene", "Controller" };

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
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.LoadScene(0);
    }

    // The few values only the core scene file would hold: the scenes preloaded at start-up, and
    // the debug menu held inactive (the editor's user shows it).
    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.buildIndex != 1)
            return;
        Scenes scenes = Object.FindObjectOfType<Scenes>();
        JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("CoreScene/Scenes").text, scenes);
        Object.FindObjectOfType<DebugMenu>().gameObject.SetActive(false);
    }
}
