/*
 * Builds a payload or a full launch vehicle from module prefabs under a parent transform for a
 * cinematic, and tears it down again on Reset. Execute starts the CoExecute coroutine, which asks
 * CreateVehiclePart for each part in turn and waits on a shared loading flag until that part's
 * callback has fired. Created parts are kept in instances so Reset can destroy them, and
 * resetCount lets Reset void the callbacks of a build it interrupted. After building,
 * InitialiseVehiclePart sets up effects and the control track, SetFramingNodes moves the camera
 * targets, and RebindAnimators rebinds the animators under parent, optionally deploying the
 * payload afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrovel.View;
using Valrovel.View.MissionGameplay;
using UnityEngine;
using UnityEngine.Playables;
using Valrovel.Gameplay;

namespace Valrovel.View.Cinematics
{
	public class CinematicInstantiateEffect : CinematicEffect
	{
		/// <summary>
		/// Returns the list itself, so callers see parts added later and parts removed by Reset.
		/// </summary>
		public List<ModuleView> GetInstances { get { return instances; } }

		public override ETag Tag { get { return ETag.Instantiate; } }

		/// <summary>
		/// CoExecute builds something only for Payload and Vehicle; for Building or the binding tag
		/// it creates no parts and only rebinds the animators under parent.
		/// </summary>
		protected override IEnumerable<object> GetValidEventReferences()
		{
			yield return CinematicValidator.ETag.Payload;
			yield return CinematicValidator.ETag.Vehicle;
			yield return CinematicValidator.ETag.Building;
			yield return CinematicBindingTag;
		}

		public override bool IsLoading { get; protected set; }

		/// <summary>
		/// Default parent for every created part; RebindAnimators also walks it, and when it is
		/// unset no rebinding happens at all.
		/// </summary>
		[SerializeField]
		private Transform parent = default;

		/// <summary>
		/// Name of the control track that InitialiseVehiclePart points at the built part on the
		/// binding's director; an empty name skips that step.
		/// </summary>
		[SerializeField]
		private string controlTrackName = default;

		/// <summary>
		/// Camera targets moved by SetFramingNodes: the bottom node goes to the booster's bottom,
		/// and both top nodes go to the fairing's top, or to the booster's top for a single-part
		/// build.
		/// </summary>
		[Header("Camera Targets")]
		[Space]
		[SerializeField]
		private GameObject bottomFramingNode = default;

		[SerializeField]
		private GameObject topFramingNode = default;

		[Space]
		[SerializeField]
		private GameObject topFramingNodeStatic;

		/// <summary>
		/// Binding types whose builds keep particles, directors and lights running; for every other
		/// type InitialiseVehiclePart turns them off. It is empty by default, so launch animations
		/// stay off until types are added.
		/// </summary>
		[Space]
		[SerializeField]
		private CinematicBinding.Type[] validTypesForLaunchAnimations = new CinematicBinding.Type[0];

		private List<ModuleView> instances = new List<ModuleView>();

		/// <summary>
		/// The running CoExecute, kept so that Execute and Reset can stop it.
		/// </summary>
		private Coroutine executeCoroutine;

		// Bumped by Reset so load callbacks started before it add no parts.
		private int resetCount;

		/// <summary>
		/// Stops any build, voids its pending loads and destroys every created part, so the next
		/// Execute starts with no parts.
		/// </summary>
		public override void Reset()
		{
			if (executeCoroutine != null)
			{
				StopCoroutine(executeCoroutine);
				executeCoroutine = null;
			}
			resetCount++;
			IsLoading = false;
			while (instances.Count > 0)
			{
				ModuleView instance = instances[0];
				ViewData.RemoveRendererReference(instance.mainRenderers);
				Destroy(instance.gameObject);
				instances.RemoveAt(0);
			}
		}

		/// <summary>
		/// Only the coroutine is restarted here; parts the previous run already created stay in
		/// instances until Reset destroys them.
		/// </summary>
		public override void Execute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false)
		{
			if (executeCoroutine != null)
			{
				StopCoroutine(executeCoroutine);
			}
			executeCoroutine = StartCoroutine(CoExecute(data, cinematicBinding, forceDeployPayloads));
		}

		private IEnumerator CoExecute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false)
		{
			// Every early exit through yield break clears IsLoading itself, because otherwise only
			// the last line clears it.
			IsLoading = true;
			// loading is shared by every wait below: it is set before each request, cleared in the
			// callback, and the while loop yields one frame at a time until then. If the callback
			// runs at once, the loop never yields; if Reset voids the callback, Reset has also
			// stopped this coroutine, so the wait cannot hang.
			bool loading = false;
			// Set only on the forced-deploy payload path; RebindAnimators invokes it after
			// rebinding.
			System.Action rebindCallback = null;
			if (EventReference == CinematicValidator.TagToEventReference(CinematicValidator.ETag.Payload))
			{
				if (data.payload == null)
				{
					IsLoading = false;
					yield break;
				}
				// cinematicAssetId is used when set, otherwise modelName; CreateVehiclePart
				// lowercases it before the lookup.
				string payloadId = data.cinematicAssetId ?? data.modelName;
				ModuleView payload = null;
				loading = true;
				CreateVehiclePart(
					data.agency,
					payloadId,
					cinematicBinding.playableDirector,
					delegate (ModuleView p) {
						payload = p;
						loading = false;
					}
				);
				while (loading) { yield return null; }
				// Null when the id was null or no prefab came back.
				if (payload == null)
				{
					IsLoading = false;
					yield break;
				}
				ViewData.ApplySwatchToPayload(payload, data.payload);
				bool showLaunchAnimations = validTypesForLaunchAnimations.Contains(cinematicBinding.type);
				InitialiseVehiclePart(payload, cinematicBinding.playableDirector, showLaunchAnimations);
				// The deploy trigger is set from the rebind callback, after RebindAnimators has
				// rebound the payload's animator, not here.
				if (forceDeployPayloads)
				{
					rebindCallback = delegate
					{
						if (payload != null)
						{
							NestedPrefabs nested = payload.GetComponent<NestedPrefabs>();
							if (nested != null)
							{
								var animator = nested.GetAnimator;
								if (animator != null)
								{
									StartCoroutine(SetPayloadTrigger(animator));
								}
							}
						}
					};
				}
			}
			else if (EventReference == CinematicValidator.TagToEventReference(CinematicValidator.ETag.Vehicle))
			{
				if (data.vehicle == null)
				{
					Debug.LogError("Vehicle is null");
					IsLoading = false;
					yield break;
				}
				List<GameObject> loadedObjects = new List<GameObject>();
				ModuleView booster = null;
				loading = true;
				// Records and hides each loaded part so that the whole vehicle appears at once
				// when the build finishes; null parts are skipped.
				void LoadModule(Component module)
				{
					if (module == null)
					{
						return;
					}
					loadedObjects.Add(module.gameObject);
					module.gameObject.SetActive(false);
				}
				CreateVehiclePart(
					data.agency,
					data.vehicle.booster.id,
					cinematicBinding.playableDirector,
					delegate (ModuleView p) {
						booster = p;
						LoadModule(booster);
						loading = false;
					}
				);
				while (loading) { yield return null; }
				// booster may be null if its id was null or no prefab was found, and the build
				// then ends here.
				if (booster == null)
				{
					IsLoading = false;
					yield break;
				}
				// A singular vehicle, or one with no payload, is just the booster: it is shown,
				// moved by its CustomPivot offset if it has one, and framed top and bottom on
				// itself.
				if (data.vehicle.singular || data.payload == null)
				{
					foreach (GameObject gameObject in loadedObjects)
					{
						gameObject.SetActive(true);
					}
					CustomPivot pivot = booster.GetComponent<CustomPivot>();
					if (pivot)
					{
						booster.transform.localPosition = pivot.GetPositionOffset();
					}
					SetFramingNodes(booster, booster);
				}
				else
				{
					ModuleView fair = null;
					loading = true;
					// The fairing id comes from FairingSpecialCase when a Controller instance
					// exists and that call returns a non-empty id; otherwise it is the payload's
					// own fairing.
					string fairingResource = Valrovel.View.Controller.Instance != null && !string.IsNullOrEmpty(VehicleUtility.FairingSpecialCase(null, data.vehicle.upper.id, data.mission.template)) ? VehicleUtility.FairingSpecialCase(null, data.vehicle.upper.id, data.mission.template) : data.payload.fairing;
					CreateVehiclePart(
						data.agency,
						fairingResource,
						cinematicBinding.playableDirector,
						delegate (ModuleView p) {
							fair = p;
							LoadModule(fair);
							loading = false;
						}
					);
					while (loading) { yield return null; }
					ModuleView upper = null;
					loading = true;
					CreateVehiclePart(
						data.agency,
						data.vehicle.upper.id,
						cinematicBinding.playableDirector,
						delegate (ModuleView p) {
							upper = p;
							LoadModule(upper);
							loading = false;
						}
					);
					while (loading) { yield return null; }
					ModuleView conn = null;
					loading = true;
					// GetConnector reports the connector prefab between booster and upper, or
					// null; only a non-null connector is instantiated.
					VehicleUtility.GetConnector(booster, upper, delegate (ModuleView c) { conn = c; loading = false; });
					while (loading) { yield return null; }
					ModuleView connBottom = null;
					if (conn)
					{
						loading = true;
						CreateVehiclePart(
							data.agency,
							conn,
							cinematicBinding.playableDirector,
							delegate (ModuleView p) {
								connBottom = p;
								LoadModule(connBottom);
								loading = false;
							}
						);
						while (loading) { yield return null; }
					}
					ModuleView conn2 = null;
					loading = true;
					// The same is done for the joint between upper and fairing.
					VehicleUtility.GetConnector(upper, fair, delegate (ModuleView c) { conn2 = c; loading = false; });
					while (loading) { yield return null; }
					ModuleView connTop = null;
					if (conn2)
					{
						loading = true;
						CreateVehiclePart(
							data.agency,
							conn2,
							cinematicBinding.playableDirector,
							delegate (ModuleView p) {
								connTop = p;
								LoadModule(connTop);
								loading = false;
							}
						);
						while (loading) { yield return null; }
					}
					ModuleView[] suppArray = null;
					if (data.vehicle.supplementary != null)
					{
						// supplementaryCount copies of the same supplementary module are made one
						// after another; an entry stays null if its load failed, and suppArray
						// stays null when there is no supplementary module.
						suppArray = new ModuleView[data.vehicle.supplementaryCount];
						for (int i = 0; i < data.vehicle.supplementaryCount; i++)
						{
							loading = true;
							int localIndex = i;
							CreateVehiclePart(
								data.agency,
								data.vehicle.supplementary.id,
								cinematicBinding.playableDirector, 
								delegate (ModuleView c) {
									suppArray[localIndex] = c;
									LoadModule(suppArray[localIndex]);
									loading = false;
									}
							);
							while (loading) { yield return null; }
						}
					}
					// Parts are shown only after every load has finished. RefreshConnections then
					// gets all parts, with null for any connector or supplementary that is
					// missing.
					foreach (GameObject gameObject in loadedObjects)
					{
						gameObject.SetActive(true);
					}
					VehicleUtility.RefreshConnections(booster, upper, fair, connBottom, connTop, suppArray);
					SetFramingNodes(booster, fair);
				}
				bool showLaunchAnimations = validTypesForLaunchAnimations.Contains(cinematicBinding.type);
				// Both vehicle cases reach this line, and only the booster gets
				// InitialiseVehiclePart here.
				InitialiseVehiclePart(booster, cinematicBinding.playableDirector, showLaunchAnimations);
			}
			// Reached for every event reference, including those that build nothing.
			if (parent)
			{
				RebindAnimators(parent, rebindCallback);
			}
			// IsLoading goes false here even though the delayed work from RebindAnimators may
			// still be pending.
			IsLoading = false;
		}

		/// <summary>
		/// Waits until the build has finished and the animator has initialised, then waits one more
		/// frame before firing DeployInstant.
		/// </summary>
		private IEnumerator SetPayloadTrigger(Animator animator)
		{
			while (IsLoading)
			{
				yield return null;
			}
			while (!animator.isInitialized)
			{
				yield return null;
			}
			yield return null;
			animator.SetTrigger(MissionGameplayScene.PayloadAnimationTrigger.DeployInstant.ToString());
		}

		/// <summary>
		/// Positions are copied inside the Delay callback, not at call time; a missing node or
		/// marker skips that node. In the singular case, fairing is the booster itself.
		/// </summary>
		private void SetFramingNodes(ModuleView booster, ModuleView fairing)
		{
			this.Delay(1, delegate
			{
				if (bottomFramingNode != null && booster != null && booster.bottom != null)
				{
					bottomFramingNode.transform.position = booster.bottom.transform.position;
				}
				if (topFramingNode != null && fairing != null && fairing.top != null)
				{
					topFramingNode.transform.position = fairing.top.transform.position;
					topFramingNodeStatic.transform.position = fairing.top.transform.position;
				}
			});
		}

		/// <summary>
		/// Overload with no explicit parent; the prefab overload then falls back to the parent
		/// field.
		/// </summary>
		private void CreateVehiclePart(Agency agency, string id, PlayableDirector playableDirector, System.Action<ModuleView> callback)
		{
			CreateVehiclePart(agency, id, playableDirector, null, callback);
			return;
		}

		/// <summary>
		/// Resolves id to a prefab through Bundles using its lowercase form, so "Booster_A" looks
		/// up "booster_a". A null id calls back with null at once. The current resetCount is
		/// captured, so a Reset before the prefab arrives drops the result: no part is made and
		/// callback never runs.
		/// </summary>
		private void CreateVehiclePart(Agency agency, string id, PlayableDirector playableDirector, Transform parent, System.Action<ModuleView> callback)
		{
			if (id == null)
			{
				id = string.Empty;
				callback(null);
				return;
			}
			string name = id.ToLowerInvariant();
			int build = resetCount;
			MonoBehaviourSingleton<Bundles>.instance.GetModule(name, delegate (ModuleView prefab)
            {
				if (build != resetCount)
				{
					return;
				}
				CreateVehiclePart(agency, prefab, playableDirector, parent, callback);
				return;
			});
		}

		private void CreateVehiclePart(Agency agency, ModuleView prefab, PlayableDirector playableDirector, System.Action<ModuleView> callback)
		{
			CreateVehiclePart(agency, prefab, playableDirector, parent, callback);
			return;
		}

		/// <summary>
		/// Instantiates the prefab under the given or default parent with an identity local
		/// transform, applies the agency decals and records the part in instances before calling
		/// back. A missing prefab calls back with null and records nothing.
		/// </summary>
		private void CreateVehiclePart(Agency agency, ModuleView prefab, PlayableDirector playableDirector, Transform parent, System.Action<ModuleView> callback)
		{
			if (!prefab)
			{
				callback(null);
				return;
			}
			if (!parent)
			{
				parent = this.parent;
			}
			ModuleView module = Instantiate<ModuleView>(prefab);
			module.transform.SetParent(parent, false);
			module.transform.localPosition = Vector3.zero;
			module.transform.localRotation = Quaternion.identity;
			module.transform.localScale = Vector3.one;
			module.SetAgencyDecals(agency);
			instances.Add(module);
			callback(module);
			return;
		}

		/// <summary>
		/// showLaunchAnimations switches every particle system, child director and light in the
		/// part on or off together, inactive ones included; directors are also played or stopped to
		/// match.
		/// </summary>
		private void InitialiseVehiclePart(ModuleView vehiclePart, PlayableDirector playableDirector, bool showLaunchAnimations = false)
		{
			ParticleSystem[] particlesStems = vehiclePart.GetComponentsInChildren<ParticleSystem>(true);
			foreach (ParticleSystem particlesStem in particlesStems)
			{
				ParticleSystem.MainModule particlesStemMain = particlesStem.main;
				particlesStemMain.playOnAwake = showLaunchAnimations;
				ParticleSystem.EmissionModule particlesStemEmission = particlesStem.emission;
				particlesStemEmission.enabled = showLaunchAnimations;
			}
			PlayableDirector[] directors = vehiclePart.GetComponentsInChildren<PlayableDirector>(true);
			foreach (PlayableDirector director in directors)
			{
				director.enabled = showLaunchAnimations;
                if (showLaunchAnimations)
                {
					director.Play();
				}
                else
                {
					director.Stop();
				}
			}
			Light[] lights = vehiclePart.GetComponentsInChildren<Light>(true);
			foreach (Light light in lights)
			{
				light.enabled = showLaunchAnimations;
			}
			// The binding's control track is pointed at this part only when Controller, the
			// binding director and controlTrackName are all present.
			if (Controller && playableDirector && !string.IsNullOrEmpty(controlTrackName))
			{
				Controller.SetControlTrackReference(controlTrackName, vehiclePart.gameObject, playableDirector);
			}
		}

		/// <summary>
		/// Inside a Delay callback, rebinds every active animator under parent, then runs onRebind
		/// if one was given.
		/// </summary>
		private void RebindAnimators(Transform parent, System.Action onRebind = null)
		{
			this.Delay(1, delegate
			{
				foreach (Animator animator in parent.GetComponentsInChildren<Animator>())
				{
					animator.Rebind();
				}
				onRebind?.Invoke();
			});
		}
	}
}
