/*
 * On start, waits for the initial localisations to load, then draws the splash screen. When the
 * splash screen finishes, it loads build scene 1 asynchronously, replacing the current scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class SplashDelayScene : MonoBehaviour
{
    IEnumerator Start()
    {
        Debug.Log("LOAD INIT LOC");
        var co = StartCoroutine(ScriptableObjectSingleton<Localisation>.instance.LoadInitialLocalisationsCO(this));
        yield return co;
        Debug.Log("LOCS LOADED");
        SplashScreen.Begin();
        SplashScreen.Draw();

        while (!SplashScreen.isFinished)
        {
            yield return null;
        }

        Debug.Log("LOAD CORE SCENE");
        SceneManager.LoadSceneAsync(1, LoadSceneMode.Single);
    }
}
