/*
 * Captures screenshots with a transparent background by rendering the same view on black and on
 * white, then deriving per-pixel alpha from the difference. It expects a Camera on the same
 * object. Awake clones that camera into two disabled children and allocates screen-sized textures.
 * CaptureImage renders both clones, reads each into its texture, combines them into an RGBA
 * texture and writes a PNG.
 */
using System.IO;
using UnityEngine;

public class TransparentBackgroundScreenshotRecorder : MonoBehaviour
{
    [Tooltip("A folder will be created with this base name in your project root")]
    public string folderBaseName = "Screenshots";
    [Tooltip("How many frames should be captured per second of game time")]
    public int frameRate = 24;
    [Tooltip("How many frames should be captured before quitting")]
    public int framesToCapture = 24;

    private string folderName = "";

    private GameObject whiteCamGameObject;
    private Camera whiteCam;
    private GameObject blackCamGameObject;
    private Camera blackCam;
    private Camera mainCam;

    private int videoFrame = 0;
    private float originalTimescaleTime;
    
    private void Awake()
    {
        // The clones copy this camera's settings, so it must be present before
        // CreateBlackAndWhiteCameras runs.
        mainCam = gameObject.GetComponent<Camera>();
        CreateBlackAndWhiteCameras();
        CacheAndInitialiseFields();
    }

    public void CaptureImage(string path)
    {
        RenderCamToTexture(blackCam, textureBlack);
        RenderCamToTexture(whiteCam, textureWhite);
        CalculateOutputTexture();
        SavePng(path);
    }

    private void RenderCamToTexture(Camera cam, Texture2D tex)
    {
        // The clone is enabled only around its manual Render, so it doesn't draw every frame.
        cam.enabled = true;
        cam.Render();
        WriteScreenImageToTexture(tex);
        cam.enabled = false;
    }

    bool done = false;

    int screenWidth;
    int screenHeight;

    Texture2D textureBlack;
    Texture2D textureWhite;
    Texture2D textureTransparentBackground;

    void CreateBlackAndWhiteCameras()
    {
        //white
        whiteCamGameObject = new GameObject();
        whiteCamGameObject.name = "White Background Camera";
        whiteCam = whiteCamGameObject.AddComponent<Camera>();
        whiteCam.CopyFrom(mainCam);
        whiteCam.backgroundColor = Color.white;
        whiteCam.enabled = false;
        // The clones are parented to the main camera so they follow it.
        whiteCamGameObject.transform.SetParent(gameObject.transform, true);

        //black
        blackCamGameObject = new GameObject();
        blackCamGameObject.name = "Black Background Camera";
        blackCam = blackCamGameObject.AddComponent<Camera>();
        blackCam.CopyFrom(mainCam);
        blackCam.backgroundColor = Color.black;
        blackCam.enabled = false;
        blackCamGameObject.transform.SetParent(gameObject.transform, true);
    }

    void WriteScreenImageToTexture(Texture2D tex)
    {
        // The read region uses the screen size cached in Awake.
        tex.ReadPixels(new Rect(0, 0, screenWidth, screenHeight), 0, 0);
        tex.Apply();
    }

    void CalculateOutputTexture()
    {
        Color color;
        for (int y = 0; y < textureTransparentBackground.height; y++)
        {
            for (int x = 0; x < textureTransparentBackground.width; x++)
            {
                // Uses the red channel. An opaque pixel matches on both backgrounds (difference 0,
                // alpha 1); a fully clear one is 1 on white and 0 on black (alpha 0). For example,
                // white 0.8 and black 0.3 give alpha 0.5.
                float alpha = textureWhite.GetPixel(x, y).r - textureBlack.GetPixel(x, y).r;
                alpha = 1.0f - alpha;
                if (alpha == 0)
                {
                    color = Color.clear;
                }
                else
                {
                    // The black render equals colour times alpha, so dividing recovers the colour:
                    // black 0.3 at alpha 0.5 gives 0.6. Alpha 0 is handled separately to avoid
                    // dividing by zero.
                    color = textureBlack.GetPixel(x, y) / alpha;
                }
                // Dividing a Color also divides its alpha, so alpha is set again here.
                color.a = alpha;
                textureTransparentBackground.SetPixel(x, y, color);
            }
        }
    }

    void SavePng(string pngname = null)
    {
        // The default name is a zero-padded frame number in folderName, for example "0007
        // shot.png" for frame 7.
        string filename = !string.IsNullOrEmpty(pngname) ? pngname : string.Format("{0}/{1:D04} shot.png", folderName, videoFrame);
        var pngShot = textureTransparentBackground.EncodeToPNG();
        File.WriteAllBytes(filename, pngShot);
    }

    void CacheAndInitialiseFields()
    {
        originalTimescaleTime = Time.timeScale;
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        // The two background captures need no alpha, so they use RGB24; only the output is RGBA32.
        textureBlack = new Texture2D(screenWidth, screenHeight, TextureFormat.RGB24, false);
        textureWhite = new Texture2D(screenWidth, screenHeight, TextureFormat.RGB24, false);
        textureTransparentBackground = new Texture2D(screenWidth, screenHeight, TextureFormat.RGBA32, false);
    }

}
