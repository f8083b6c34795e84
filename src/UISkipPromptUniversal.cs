/*
 * Shows a skip-button prompt during skippable UI states and cinematics. It fades in when any key
 * or controller button is pressed and fades out after a short idle period. Initialise stores the
 * state controller and subscribes to skip and cinematic events. A begin event activates the
 * object, resets alpha and starts a per-frame coroutine that watches input. A finish event stops
 * listening and deactivates the object. The glyph comes from the controller's action set and is
 * refreshed when the input device changes.
 */
using System.Collections;
using DG.Tweening;
using InControl;
using UnityEngine;
using UnityEngine.UI;

public class UISkipPromptUniversal : MonoBehaviour
{
    private const float TimeIn = 0.25f;
    /// <summary>
    /// Seconds without a press, after the prompt shows, before it starts fading out.
    /// </summary>
    private const float Wait = 2f;
    private const float TimeOut = 0.25f;

    [SerializeField] private Image glyphImage;
    [SerializeField] private CanvasGroup cg;

    private UIStateController stateController;

    private Coroutine inputListenRoutine;
    private bool listen;
    private bool isShowing;

    public void Initialise(UIStateController stateController)
    {
        this.stateController = stateController;

        // This handler is not removed in OnDestroy; Unity's object comparison makes this != null
        // false for a destroyed component, so it then does nothing.
        ActiveInputDeviceTracker.instance.OnSourceSwitched += type => { if (this != null) GetGlyphSprite(); };

        UIStateController.onAllowSkipStarted += OnAllowSkipBegan;
        UIStateController.onAllowSkipFinished += OnAllowSkipFinished;
        
        Valrovel.View.CinematicSceneController.onCinematicStarted += OnCinematicBegan;
        Valrovel.View.CinematicSceneController.onCinematicFinished += OnCinematicFinished;
        
        GetGlyphSprite();
        SetTweenDefaults();
    }

    private void OnDestroy()
    {
        UIStateController.onAllowSkipStarted -= OnAllowSkipBegan;
        UIStateController.onAllowSkipFinished -= OnAllowSkipFinished;

        Valrovel.View.CinematicSceneController.onCinematicStarted -= OnCinematicBegan;
        Valrovel.View.CinematicSceneController.onCinematicFinished -= OnCinematicFinished;
    }

    private void OnCinematicBegan(Valrovel.View.CinematicSceneController sc, Valrovel.View.CinematicBinding.Type binding, Valrovel.View.Cinematics.CinematicData data)
    {
        // The Earth launch outro shows no prompt, though its finish event still hides the object.
        if (binding == Valrovel.View.CinematicBinding.Type.Earth_Launch_Outro) return;
        OnAllowSkipBegan();
    }
    
    private void OnCinematicFinished(Valrovel.View.CinematicSceneController sc, Valrovel.View.CinematicBinding.Type binding, Valrovel.View.Cinematics.CinematicData data)
    {
        OnAllowSkipFinished();
    }

    private void OnAllowSkipBegan()
    {
        gameObject.SetActive(true);
        
        // Stopping any earlier routine keeps a second begin event without a finish from running
        // two listeners at once.
        if (inputListenRoutine != null) StopCoroutine(inputListenRoutine);
        GetGlyphSprite();
        SetTweenDefaults();
        
        // The prompt stays invisible at alpha 0 until the first press.
        isShowing = false;
        listen = true;
        inputListenRoutine = StartCoroutine(InputListenRoutine());
    }

    private void OnAllowSkipFinished()
    {
        SetTweenDefaults();
        
        listen = false;
        // Deactivating the GameObject also stops its coroutines in Unity, so the listen loop ends
        // here.
        gameObject.SetActive(false);        
    }
    
    private IEnumerator InputListenRoutine()
    {
        float hideTime = 0f;
        while (listen)
        {
            var keyboard = Input.anyKeyDown;
            // A null active device counts as no press.
            var controller = InputManager.ActiveDevice?.AnyButtonWasPressed ?? false;

            if (keyboard || controller)
            {
                hideTime = 0f;

                if (!isShowing)
                {
                    ShowSkipPrompt();
                }
            }

            if (isShowing)
            {
                // Trace: a press shows the prompt with hideTime 0; each frame adds the frame time,
                // and once it reaches 2 seconds without another press the fade-out starts. Any
                // press in between resets it to 0.
                if (hideTime >= Wait)
                {
                    HideSkipPrompt();
                }
                
                hideTime += Time.deltaTime;
            }
            
            yield return null; 
        }
    }

    private void GetGlyphSprite()
    {
        if (stateController != null && stateController.glyphActionSet != null)
        {
            var inputName = stateController.glyphActionSet.GetGlyph("Skip");
            glyphImage.sprite = ScriptableObjectSingleton<InputNameToGlyphMapping>.instance.GetGlyph(inputName);
            // The image is hidden when no glyph maps to the Skip action, so it never shows an
            // empty sprite.
            glyphImage.enabled = glyphImage.sprite != null;

            glyphImage.preserveAspect = true;
        }
    }

    private void SetTweenDefaults()
    {
        // Gives every show or hide cycle the same starting point: fully transparent.
        cg.alpha = 0f;
    }
    
    private void ShowSkipPrompt()
    {
        // isShowing flips immediately, so presses during the fade-in only reset the idle timer and
        // do not start another fade.
        cg.DOFade(1f, TimeIn);
        isShowing = true;
    }

    private void HideSkipPrompt()
    {
        cg.DOFade(0f, TimeOut);
        isShowing = false;
    }
}
