/*
 * Base MonoBehaviour for one view scene. Initialise stores the Controller and UIStateController,
 * starts a coroutine that clears the action set's input-consumed flag at the end of every frame,
 * and then calls PostInitialise for subclasses. The scene counts as visible when root is active,
 * and ListenUpdate wraps message callbacks so they fire only while it is. Initialise must run
 * before ListenUpdate is called, because astroController is null until then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View {
public class SceneController : MonoBehaviour 
{
	/// <summary>
	/// Whether root is active decides the active property, and SetActive toggles it; all the
	/// scene's lights and cameras live under it.
	/// </summary>
	[Tooltip("Set Active/Inactive to hide the scene when it's not used - all lights/cameras/etc should be under this!")]
	[SerializeField] protected GameObject root = null;

	[Tooltip("Set true to allow shadows on switch in this scene")]
	[SerializeField] protected bool allowSwitchShadows = false;
	
	[HideInInspector] public Controller astroController = null;
	[HideInInspector] public UIStateController uiController = null;
	public UnityEngine.SceneManagement.Scene scene { get { return gameObject.scene; } }
	public GameObject Root { get { return root; } }
	public UIActionSet actionSet {
		get {
			// Returns null when no UI controller has been assigned yet, so callers such as
			// RefreshInputCO must check for null.
			return uiController ? uiController.actionSet : null;
		}
	}
	public bool active { get { return root.activeSelf; } }
	/// <summary>
	/// Reads EventSystem.current, so the scene must contain an active EventSystem.
	/// </summary>
	public bool mouseBlocked { get { return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(); } }
	/// <summary>
	/// Null when Initialise has not run or no client is active.
	/// </summary>
	public Agency agency { get { return astroController == null || astroController.activeClient == null ? null : astroController.activeClient.agency; } }
	/// <summary>
	/// True for keyboard-and-mouse input and also for mouse-only input.
	/// </summary>
	public bool isKBAMActive => ActiveInputDeviceTracker.instance.lastSource == ActiveInputDeviceTracker.SourceType.KeyboardAndMouse || ActiveInputDeviceTracker.instance.lastSource == ActiveInputDeviceTracker.SourceType.Mouse;
	
	/// <summary>
	/// One WaitForEndOfFrame instance is reused on every pass of the loop instead of being
	/// allocated each frame.
	/// </summary>
	WaitForEndOfFrame wait = new WaitForEndOfFrame();

	/// <summary>
	/// Each call adds another handler that is never removed, so the callback fires every time the
	/// UI enters the given state, not just once.
	/// </summary>
	public void SetTransition(UIViewState state, System.Action callback)
	{
		this.uiController.OnStateChanged += (UIViewState next) => {
			if(next == state)
			{
				callback();
			}
		};
	}

	/// <summary>
	/// Although it is an iterator, all of its work runs on the first MoveNext before yield break.
	/// Calling it without iterating, through StartCoroutine or otherwise, does nothing.
	/// </summary>
	public IEnumerator Initialise(Controller astroController, UIStateController uiController) {
		this.astroController = astroController;
		this.uiController = uiController;
		StartCoroutine(RefreshInputCO());
		PostInitialise();
		yield break;
	}

	protected virtual void PostInitialise() { }

	/// <summary>
	/// The active check happens when each message arrives, not when the callback subscribes. A
	/// hidden scene stays subscribed and simply skips the messages.
	/// </summary>
	protected void ListenUpdate<TMessage>(System.Action<TMessage> callback) where TMessage : NetMessages.Message {
		astroController.clientStream.Listen<TMessage>(delegate (TMessage m) {
			if(active) {
				callback(m);
			}
		});
	}

	public virtual void SetActive(bool active) {
		root.SetActive(active);
	}

    /// <summary>
    /// Waiting for end of frame lets the UI input handlers finish before the flag is cleared, so
    /// the next frame starts with input not yet consumed. yield null then moves on to the next
    /// frame.
    /// </summary>
    IEnumerator RefreshInputCO()
    {
        while (true)
        {
            yield return wait; //wait until all the UI input components have run
            if (actionSet != null && actionSet.InputConsumedThisFrame)
            {
                actionSet.InputConsumedThisFrame = false;
            }
            yield return null;
        }
    }

	/// <summary>
	/// Visits direct children in order. With deep set, it goes depth first, mapping each child
	/// before that child's own children. A null parent does nothing.
	/// </summary>
	protected void MapToChildren(Transform parent, System.Action<Transform> mapping, bool deep = false) {
		if(parent == null) {
			return;
		}
		foreach(Transform t in parent) {
			mapping(t);
			if(deep) {
				MapToChildren(t, mapping, deep);
			}
		}
	}
}
}
