/*
 * Sets the scene's skybox on enable, and only when this object belongs to the active scene. skybox
 * is 1-based: a value of 1 picks skyboxes[0].
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeSkybox : MonoBehaviour {
    public Material[] skyboxes;
    public int skybox;

    private void OnEnable() {
        if (SceneManager.GetActiveScene() == this.gameObject.scene) {
            RenderSettings.skybox = skyboxes[skybox - 1];
        }
    }
}
