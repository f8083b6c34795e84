/*
 * Swaps the view between a default camera and a blueprint camera with a shader-driven crossfade,
 * and animates a vehicle height readout alongside it. A swap starts when StartCrossFade is called,
 * or when doCrossFade is ticked and Update consumes it once. StartCrossFade sets the RawImage
 * material's direction and resets its fade, then tweens _Fade from 0 to 1. The tween's start
 * callback routes the target camera into a shared RenderTexture shown on the overlay canvas. Its
 * completion callback hides the overlay, releases the texture and records the target as
 * camCurrent, which alone decides the direction of the next swap.
 */
using Valrovel;
using Valrovel.View;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BlueprintCameraTest : MonoBehaviour
{
    /// <summary>
    /// Camera treated as live. Awake sets it to camDefault, and it changes only when a crossfade
    /// completes.
    /// </summary>
    Camera camCurrent;
    public Camera camDefault;
    public Camera camBlueprint;
    public Camera camCrossfade;
    /// <summary>
    /// Inspector trigger polled every frame. Update clears it after starting one crossfade.
    /// </summary>
    public bool doCrossFade;
    public float fadeTime = 1f;
    
    [Header ("Camera Transition Setup")]
    RenderTexture m_renderTexture;
    public RawImage rawImage;
    public Canvas canvasRenderTexture;

    [Header("Vehicle Measurements")]
    public ModuleView vehicleView;
    public RectTransform heightCanvasRectTrans;
    public CanvasGroup heightCanvasGroup;
    public TextMeshProUGUI textHeightMeasurement;
    /// <summary>
    /// Height stored by the previous UpdateVehicleHeight call. It is used as the start value when
    /// usePreviousVehicleHeight is true.
    /// </summary>
    float prevVehicleHeight;
    
    void Awake ()
    {
        camDefault.gameObject.SetActive(true);
        camBlueprint.gameObject.SetActive(false);
        camCrossfade.gameObject.SetActive(false);
        camCurrent = camDefault;
        SetDefaultRenderTextureCanvasVisibility();
        SetDefaultHeightMeasurementCanvasProperties();
    }

    void SetDefaultRenderTextureCanvasVisibility()
    {
        canvasRenderTexture.gameObject.SetActive(false);
    }

    void SetDefaultHeightMeasurementCanvasProperties()
    {
        // Collapses the readout to zero height and hides it, so the first transition grows from
        // nothing.
        heightCanvasRectTrans.sizeDelta = new Vector2(heightCanvasRectTrans.sizeDelta.x, 0f);
        heightCanvasGroup.alpha = 0f;
    }

    private void Update()
    {
        if(doCrossFade)
        {
            StartCrossFade();
            doCrossFade = false;
        }
    }

    public void StartCrossFade()
    {
        // True when the blueprint camera is current. In that case the swap targets camDefault and
        // sets _Direction to 1; otherwise the blueprint camera becomes the target and _Direction
        // is 0.
        bool isSwapToBlueprint = (camCurrent == camBlueprint);
        
        Camera targetCam = isSwapToBlueprint ? camDefault : camBlueprint;
        Camera sourceCam = isSwapToBlueprint ? camBlueprint : camDefault;
        
        float blueprintDirection = isSwapToBlueprint ? 1f : 0f;
        rawImage.material.SetFloat("_Direction", blueprintDirection);
        // Resets the fade so the tween starts from 0 even if a previous fade ended at 1.
        rawImage.material.SetFloat("_Fade", 0f);
     
        // Camera setup runs in OnStart, so the texture is bound when the tween actually begins.
        // camCurrent changes only in OnComplete, so a second call during a fade picks the same
        // direction.
        rawImage.material.DOFloat(1f, "_Fade", fadeTime).OnStart(()=> SetupCrossfadeCameras(targetCam, sourceCam)).OnComplete(()=> CleanupCrossFadeCameras(targetCam, sourceCam));
        // The same flag drives the readout. Moving to the blueprint camera (flag false) grows and
        // fades the readout in; going back to camDefault shrinks and fades it out.
        UpdateVehicleHeight(isSwapToBlueprint);
    }

    public void UpdateVehicleHeight(bool reverseTransition, bool usePreviousVehicleHeight = false)
    {
        // Starting text is "0.00m" unless usePreviousVehicleHeight is set. For example, a
        // prevVehicleHeight of 3.5 gives "3.50m".
        string currentVehicleHeight = string.Format("{0:F2}m", usePreviousVehicleHeight ? prevVehicleHeight : 0f);
        float lVehicleHeight = vehicleView.height;

        Vector2 startTransition = new Vector2(heightCanvasRectTrans.sizeDelta.x, 
            reverseTransition ? (usePreviousVehicleHeight ? prevVehicleHeight : 0f) : lVehicleHeight * 100f);
        Vector2 endTransition = new Vector2(heightCanvasRectTrans.sizeDelta.x, 
            reverseTransition ? lVehicleHeight * 100f : (usePreviousVehicleHeight ? prevVehicleHeight : 0f));
        
        // Tweens toward startTransition. With reverseTransition false the panel grows to
        // lVehicleHeight * 100; with true it shrinks to 0, or to prevVehicleHeight.
        heightCanvasRectTrans.DOSizeDelta(startTransition, fadeTime);
        
        float alphaTransition = reverseTransition ? 0f : 1f;
        textHeightMeasurement.DOFaceFade(alphaTransition, fadeTime);
        // The canvas group fades in half the text fade time, for example 0.5 s when fadeTime is
        // the default 1.
        heightCanvasGroup.DOFade(alphaTransition, fadeTime * 0.5f);
        
        string vehicleHeightTransition = string.Format("{0:F2}m", lVehicleHeight);

        textHeightMeasurement.text = currentVehicleHeight;
        // The text is first set to the starting string, then animated to the new height over
        // fadeTime.
        textHeightMeasurement.DOText(vehicleHeightTransition, fadeTime);
        
        // Stored after the tweens are created, so the next call with usePreviousVehicleHeight
        // starts from this height.
        prevVehicleHeight = lVehicleHeight;
    }

    public void SetupCrossfadeCameras(Camera targetCam, Camera sourceCam)
    {
        // The UnityEngine.Object check also catches a destroyed texture. The new texture has a
        // 24-bit depth buffer.
        if (!m_renderTexture)
        {
            m_renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
        }
        // The target camera draws into the texture while the overlay shows it through rawImage.
        targetCam.targetTexture = m_renderTexture;
        
        targetCam.gameObject.SetActive(true);
        sourceCam.gameObject.SetActive(true);
        camCrossfade.gameObject.SetActive(true);
        canvasRenderTexture.gameObject.SetActive(true);
        rawImage.gameObject.SetActive(true);
        
        rawImage.texture = m_renderTexture;
    }

    public void CleanupCrossFadeCameras(Camera targetCam, Camera sourceCam)
    {
        canvasRenderTexture.gameObject.SetActive(false);
        rawImage.gameObject.SetActive(false);
        // Unbinding the texture returns the target camera to normal output before the texture is
        // released.
        targetCam.targetTexture = null;
        m_renderTexture.Release();
        // Only the target camera stays active after the fade.
        sourceCam.gameObject.SetActive(false);
        camCrossfade.gameObject.SetActive(false);
        
        // The next StartCrossFade reads this to pick the opposite direction.
        camCurrent = targetCam;
    }

}
