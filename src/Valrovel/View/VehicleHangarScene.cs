/*
 * Builds and frames the hangar's 3D preview of a launch vehicle or a payload, and drives the
 * hangar cameras, the blueprint grid and the reveal depth of field. SetVehicleModel starts a
 * coroutine that grades each part's fit, puts blueprint placeholders in empty or unsuitable slots,
 * and loads the parts one by one, keeping them hidden until all are ready. It then stacks and
 * scales them, measures height and radius, and hands those to the camera target group, the
 * blueprint height display and the DOF curve. Loaded module instances are cached by lowercase id
 * in moduleViews and are reused, not destroyed, between previews; supplementary clones are rebuilt
 * each time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Cinemachine;
using UnityEngine.Playables;
using Valrovel.View.VehicleHangar;
using UnityEngine.Rendering.PostProcessing;
using TMPro;
using Valrovel.Gameplay;

namespace Valrovel.View {
  public class VehicleHangarScene : SceneController {

    #region Public Properties

    public PlayableDirector GetScenePlayable { get { return scenePlayable; } }

    /// <summary>
    /// Grades a part's fit. Empty means it fits, or was not checked. Potential means a booster
    /// falls short but one of its valid supplementaries would make up the difference. Error means
    /// it does not fit. The grade picks the blueprint material.
    /// </summary>
    private enum EBlueprintState { Empty, Potential, Error }

    #endregion Public Properties

    #region SerializeFields

    //VEHICLE FRAMING INSPECTOR HANDLES
    [Header("Vehicle Framing")]
    [SerializeField] private Transform vehicleParent = default;

    /// <summary>
    /// Moved to sit vehicleHeight above vehicleParent, so that the two targets of the target group
    /// span the whole model.
    /// </summary>
    [SerializeField] private Transform vehicleParentTop = default;

    /// <summary>
    /// Tween duration in seconds for reframing after a vehicle load; zero or less snaps at once.
    /// </summary>
    [SerializeField] private float adjustFramingTimeVehicle = default;

    [SerializeField] private float adjustFramingTimePayload = 0.5f;

    /// <summary>
    /// Framing transposer screen X used when SetVehicleModel is called with centered true;
    /// vehicleOffsetX is used otherwise.
    /// </summary>
    [SerializeField] private float vehicleCenteredX = 0.5f;

    [SerializeField] private float vehicleOffsetX = 0.75f;

    //CINEMACHINE INSPECTOR HANDLES
    [Header("Cinemachine")]
    [SerializeField] private CinemachineTargetGroup targetGroup = default;

    [SerializeField] private CinemachineVirtualCamera payloadCamera = default;

    [SerializeField] private CinemachineVirtualCamera vehicleCamera = default;

    [SerializeField] private CinemachineBrain vehicleBrain = default;

    //BLUEPRINT TRANSITION INSPECTOR HANDLES
    [Header("Blueprint Transition")]
    [SerializeField] private Camera sceneCamera = default;

    [SerializeField] private BlueprintTransition blueprintTransition = default;

    //VEHICLE PREVIEW INSPECTOR HANDLES
    [Header("Vehicle Preview")]
    [SerializeField] private VehiclePreviewRotator previewRotator = default;

    /// <summary>
    /// Used whenever a caller passes a null input region.
    /// </summary>
    [SerializeField] private VehiclePreviewRotator.ScreenInputRegion defaultInputRegion = default;

    //PAYLOAD ANIMATION INSPECTOR HANDLES
    [HideInInspector] public List<ModuleView> activeRenderers = new List<ModuleView>();

    /// <summary>
    /// Payload model last loaded by SetPayloadModel; LockPayloadAnimatorState reads its animator.
    /// </summary>
    [SerializeField] private ModuleView activeModel = default;

    [SerializeField] private Animator payloadAnim = default;

    //BLUEPRINT MATERIALS
    [Header("Blueprint Materials")]
    [SerializeField] private Material blueprintDefaultMaterial = default;

    [SerializeField] private Material blueprintInvalidMaterial = default;

    [SerializeField] private Material blueprintPotentialMaterial = default;

    //PLAYABLES
    [Header("Animation")]
    [SerializeField] private PlayableDirector scenePlayable = default;

    [SerializeField] private CinemachineBrain animBrain = default;

    /// <summary>
    /// Timeline cameras that SkipCurrentBlend and CleanupCameras switch off.
    /// </summary>
    [SerializeField] private CinemachineVirtualCamera[] mainVcams = default;

    [SerializeField] private CinemachineVirtualCamera skipVcam = default;

    //Depth of field
    [Header("Vehicle Reveal DOF Settings")]
    [SerializeField] private PostProcessVolume postProcessRevealVolume = default;

    /// <summary>
    /// Maps vehicle height, normalised between minHeight and maxHeight, to a depth of field
    /// aperture.
    /// </summary>
    [SerializeField] private AnimationCurve dofCurve = default;

    [Space]
    [SerializeField] private float defaultAperture = default;

    [Space]
    [SerializeField] private float maxHeight = default;

    [SerializeField] private float minHeight = default;

    /// <summary>
    /// Filled lazily from postProcessRevealVolume on the first ApplyDOFAperture call.
    /// </summary>
    private PostProcessProfile revealProfile = null;
    [SerializeField] private GameObject fadeCanvas = null;

    #endregion SerializeFields

    #region PrivateFields

    /// <summary>
    /// Cache of module instances keyed by lowercase id, or by prefab name plus suffix. Entries
    /// survive ClearVehicle and are destroyed only by ClearModels.
    /// </summary>
    private readonly Dictionary<string, ModuleView> moduleViews = new Dictionary<string, ModuleView>();

    /// <summary>
    /// Supplementary clones made for the current vehicle; DestroySupplementaries empties it on
    /// every ClearVehicle.
    /// </summary>
    private readonly List<ModuleView> tempSuppViews = new List<ModuleView>();

    private float vehicleHeight = 0;

    private float vehicleRadius = 0;

    /// <summary>
    /// The running vehicle load, kept so that a newer SetVehicleModel call can stop it.
    /// </summary>
    private Coroutine modelRoutine = null;

    /// <summary>
    /// Substring marking placeholder part ids and the names of instances made from them.
    /// </summary>
    private const string BlueprintId = "Blueprint";

    /// <summary>
    /// True while a payload load is in progress; SetPayloadModel waits on it before starting
    /// another.
    /// </summary>
    private bool loadingPayload = false;

    private static readonly int deployed = Animator.StringToHash("Deployed");

    #endregion PrivateFields

    public void ResetBlendModes() {
      skipVcam.gameObject.SetActive(false);
    }

    /// <summary>
    /// Jumps straight to the end camera. Disabling and then enabling the brain's object restarts
    /// the brain with skipVcam live, so the interrupted blend does not carry on.
    /// </summary>
    public void SkipCurrentBlend() {
      scenePlayable.Stop();
      foreach(var vcam in mainVcams) {
        vcam.gameObject.SetActive(false);
      }
      skipVcam.gameObject.SetActive(true);
      animBrain.gameObject.SetActive(false);
      animBrain.gameObject.SetActive(true);
      fadeCanvas.gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys every cached instance and the supplementary clones. The null check skips entries
    /// whose objects Unity has already destroyed.
    /// </summary>
    public void ClearModels() {
      DestroySupplementaries();
      foreach (var moduleView in moduleViews) {
        if (moduleView.Value != null) {
          Destroy(moduleView.Value.gameObject);
        }
      }
      moduleViews.Clear();
    }

    /// <summary>
    /// Same camera reset as SkipCurrentBlend, except that skipVcam is also turned off and the
    /// timeline is left alone.
    /// </summary>
    public void CleanupCameras() {
      foreach(var vcam in mainVcams) {
        vcam.gameObject.SetActive(false);
      }
      skipVcam.gameObject.SetActive(false);
      animBrain.gameObject.SetActive(false);
      animBrain.gameObject.SetActive(true);
      fadeCanvas.gameObject.SetActive(false);
    }

    public void SetPreviewRotatorActive(bool active) {
      previewRotator.enabled = active;
    }

    /// <summary>
    /// Example: vehicleParent at y 0 and height 40 put vehicleParentTop at y 40, and every target
    /// gets the given radius.
    /// </summary>
    private void SetCameraTargetGroup(float height, float radius, float time) {
      var vpPos = vehicleParent.position;
      vpPos.y += height;
      if (time > 0) {
        vehicleParentTop.DOMove(vpPos, time).SetEase(Ease.Linear);
      }
      else {
        vehicleParentTop.position = vpPos;
      }
      for (int i = 0; i < targetGroup.m_Targets.Length; i++) {
        targetGroup.m_Targets[i].radius = radius;
      }
    }

    /// <summary>
    /// Rebuilds the group as exactly two targets, base and top, each with weight 1 and radius 1.
    /// This undoes any targets a payload's CameraPresentationHelper set.
    /// </summary>
    private void ResetCameraTargetGroup() {
      var targets = new List<CinemachineTargetGroup.Target>();
      var tgt1 = new CinemachineTargetGroup.Target();
      var tgt2 = new CinemachineTargetGroup.Target();

      tgt1.target = vehicleParent;
      tgt1.weight = 1;
      tgt1.radius = 1;
      tgt2.target = vehicleParentTop;
      tgt2.weight = 1;
      tgt2.radius = 1;

      targets.Add(tgt1);
      targets.Add(tgt2);
      targetGroup.m_Targets = targets.ToArray();
    }

    /// <summary>
    /// The live virtual camera is the one with the higher priority, so 1 against 0 picks it.
    /// </summary>
    private void SetCinemachineCameraPriority(bool prioritisePayload) {
      if (prioritisePayload) {
        payloadCamera.Priority = 1;
        vehicleCamera.Priority = 0;
      }
      else {
        payloadCamera.Priority = 0;
        vehicleCamera.Priority = 1;
      }
    }

    /// <summary>
    /// Hides every child of vehicleParent but keeps the cached instances for reuse. It also
    /// destroys supplementary clones and resets the measurements, framing and rotation.
    /// </summary>
    private void ClearVehicle() {
      activeRenderers.Clear();
      MapToChildren(vehicleParent, t => t.gameObject.SetActive(false));
      vehicleParent.gameObject.SetActive(true);
      DestroySupplementaries();
      vehicleRadius = 0f;
      vehicleHeight = 0f;
      ResetCameraTargetGroup();
      previewRotator.ResetRotation();
    }

    /// <summary>
    /// Stopping the earlier routine makes the latest call win. The coroutine writes placeholder
    /// parts into the Vehicle it gets, which here is a new Vehicle built from the caller's.
    /// </summary>
    public void SetVehicleModel(
      Vehicle vehicle,
      Data.Payload payload,
      Data.MissionTemplate missionTemplate,
      bool centered,
      VehiclePreviewRotator.ScreenInputRegion inputRegion = null) {
      if (modelRoutine != null) {
        StopCoroutine(modelRoutine);
      }
      var newVehicle = new Vehicle(vehicle);
      modelRoutine = StartCoroutine(CoSetVehicleModel(newVehicle, payload, missionTemplate, centered, inputRegion));
    }

    private IEnumerator CoSetVehicleModel(
      Vehicle vehicle,
      Data.Payload payload,
      Data.MissionTemplate missionTemplate,
      bool centered,
      VehiclePreviewRotator.ScreenInputRegion inputRegion = null) {

      var simulation = astroController.simulation;
      var loadedObjects = new List<GameObject>();
      ModuleView booster = null;

      // Adds a loaded part to loadedObjects and keeps it inactive, so a half-built vehicle is
      // never shown; the list is shown in one go once every part has arrived.
      void HideLoaded(Component module) {
        if (module == null) {
          return;
        }
        loadedObjects.Add(module.gameObject);
        module.gameObject.SetActive(false);
      }

      // Original parts, put back onto the vehicle once the placeholders have been rendered.
      var saveBooster = vehicle.booster;
      var saveUpper = vehicle.upper;
      var saveSuperchargers = vehicle.supplementary;
      var originalSupSuitableBooster = EBlueprintState.Empty;
      var originalSupSuitableUpper = EBlueprintState.Empty;
      var originalboostercapacity = EBlueprintState.Empty;
      //CHECKS UPPER COMPATIBILTY WITH PAYLOAD
      if (vehicle.upper != null) {
        // The upper stage must reach the mission distance and carry the payload mass for this
        // mission.
        if (vehicle.upper.maxDistance < missionTemplate.distance || vehicle.upper.capacity < simulation.GetPayloadMass(payload, missionTemplate)) {
          originalSupSuitableUpper = EBlueprintState.Error;
        }
        else {
          originalSupSuitableUpper = EBlueprintState.Empty;
        }
      }
      //CHECKS BOOSTER COMPATIBILITY WITH UPPER
      if (vehicle.booster != null && vehicle.upper != null) {
        // Example: booster capacity 50, no supplementary, upper mass 70 gives Error. A valid
        // supplementary with capacity 25 in gamedata reaches 75, which is at least 70, so the
        // grade becomes Potential.
        if (vehicle.booster.capacity + (vehicle.supplementary?.capacity ?? 0) < vehicle.upper.mass) {
          originalSupSuitableBooster = EBlueprintState.Error;
          var suppAsset = vehicle.booster.validSupplementaries.Select(x => Array.Find(simulation.gamedata.vehicleParts, p => p.id == x)).Where(x => x != null);
          foreach (var supp in suppAsset) {
             if(vehicle.booster.capacity + supp.capacity >= vehicle.upper.mass) {
              originalSupSuitableBooster = EBlueprintState.Potential;
              break;
            }
          }
        }
        else {
          originalSupSuitableBooster = EBlueprintState.Empty;
        }
      }
      //CHECKS SUPPLEMENTARIES COMPATIBILITY WITH BOOSTER AND UPPER
      if (vehicle.supplementary != null && vehicle.booster != null) {
        // A booster already graded Error, or a booster plus the fitted supplementary that still
        // cannot lift the upper, marks the supplementaries as Error.
        if (originalSupSuitableBooster == EBlueprintState.Error || (vehicle.upper != null &&
          (vehicle.booster.capacity + vehicle.supplementary.capacity < vehicle.upper.mass))) {
          originalboostercapacity = EBlueprintState.Error;
        }
        else {
          originalboostercapacity = EBlueprintState.Empty;
        }
      }

      previewRotator.SetInputRegion(inputRegion ?? defaultInputRegion);
      ClearVehicle();
      SetCinemachineCameraPriority(false);
      vehicleCamera.GetCinemachineComponent<CinemachineFramingTransposer>().m_ScreenX = centered ? vehicleCenteredX : vehicleOffsetX;

      //BOOSTER
      if (vehicle.booster == null || originalSupSuitableBooster != EBlueprintState.Empty) {
        vehicle.booster = new Data.VehiclePart { type = Data.VehiclePart.Type.Booster, id = "Booster_Blueprint" };//Add blueprint booster
      }
      if (vehicle.upper == null || originalSupSuitableUpper != EBlueprintState.Empty) {
        vehicle.upper = new Data.VehiclePart { type = Data.VehiclePart.Type.Upper, id = "Upper_Blueprint" };//Add blueprint upper stage
      }
      if (vehicle.supplementary == null || originalboostercapacity != EBlueprintState.Empty) {
        vehicle.supplementary = new Data.VehiclePart { type = Data.VehiclePart.Type.Supplementary, id = "Sup_Blueprint" };//Add Supplementary Boosters
      }

      MapToChildren(vehicleParent, t => t.gameObject.SetActive(false));
      vehicleParent.gameObject.SetActive(true);
      loadedObjects = new List<GameObject>();
      booster = null;

      bool loading = true;
      // The callback may run at once for a cached id or later after a bundle load; the loop below
      // yields one frame at a time until it clears the flag.
      RetrieveModuleView(vehicle.booster.id, mod => {
        booster = mod;
        HideLoaded(booster);
        loading = false;
      });
      while (loading) { yield return null; }

      // Only instances whose name contains BlueprintId are retinted, so real parts keep their own
      // materials.
      ApplyBlueprintMaterials(originalSupSuitableBooster, booster);

      booster.SetAgencyDecals(agency);
      
      var customPivot = booster.GetComponent<CustomPivot>();
      if (customPivot) {
        booster.transform.localPosition = customPivot.GetPositionOffset();
      }
      // Booster-only measurements; a singular vehicle keeps them as its final size.
      vehicleHeight = booster.Height;
      vehicleRadius = Mathf.Max(booster.bottom.radius, booster.top.radius);

      if (!vehicle.singular) {
        //UPPER STAGE
        loading = true;
        ModuleView upper = null;
        RetrieveModuleView(vehicle.upper.id, mod => {
          upper = mod;
          HideLoaded(upper);
          loading = false;
        });
        while (loading) { yield return null; }

        ApplyBlueprintMaterials(originalSupSuitableUpper, upper);

        upper.SetAgencyDecals(agency);

        //FAIRING
        loading = true;
        ModuleView fair = null;
        string fairingType = null;
        // Fairing choice in order: blueprint fairing when the upper stage is a placeholder, then
        // any special case for this upper and mission, then the payload's fairing, then the
        // default.
        if (vehicle.upper.id.Contains(BlueprintId)) {
          fairingType = "Fairing_Blueprint";
        }
        else if (!string.IsNullOrEmpty(VehicleUtility.FairingSpecialCase(upper, partID: null, missionTemplate))) {
          fairingType = VehicleUtility.FairingSpecialCase(upper, partID: null, missionTemplate);
        }
        else if (payload != null) {
          fairingType = payload.fairing;
        }
        else {
          fairingType = "fairing_default";
        }
        RetrieveModuleView(fairingType, mod => {
          fair = mod;
          HideLoaded(fair);
          loading = false;
        });
        while (loading) { yield return null; }

        fair.SetAgencyDecals(agency);

        //MODULE CONNECTORS
        ModuleView connectorBottom = null, connectorTop = null;
        // A connector is fetched only between two real parts; the bottom one needs both booster
        // and upper to be real.
        if (!vehicle.booster.id.Contains(BlueprintId) && !vehicle.upper.id.Contains(BlueprintId)) {
          loading = true;
          ModuleView prefab = null;
          VehicleUtility.GetConnector(booster, upper, (p) => {
            prefab = p;
            HideLoaded(prefab);
            loading = false;
          });
          while (loading) { yield return null; }
          // The prefab overload makes a separate cached clone per suffix, so one connector prefab
          // can appear as both bottom and top connector.
          connectorBottom = RetrieveModuleView(prefab, "_ConnectorBottom");
        }

        if (!vehicle.upper.id.Contains(BlueprintId)) {
          loading = true;
          ModuleView prefab = null;
          VehicleUtility.GetConnector(upper, fair, (p) => {
            prefab = p;
            HideLoaded(prefab);
            loading = false;
          });
          while (loading) { yield return null; }
          connectorTop = RetrieveModuleView(prefab, "_ConnectorTop");
        }

        //SUPPLEMENTARIES
        ModuleView[] suppArray = null;
        // Clones are made only when the vehicle asks for at least one supplementary.
        if (vehicle.supplementary != null && vehicle.supplementaryCount > 0) {
          loading = true;
          RetrieveSupplementaryModuleViews(vehicle.supplementary.id, vehicle.supplementaryCount, p => {
            suppArray = p;
            foreach (var supp in suppArray) {
              HideLoaded(supp);
            }

            loading = false;
          });
          while (loading) { yield return null; }
          ApplyBlueprintMaterials(originalboostercapacity, suppArray);
        }

        // Shows every part together now that loading is finished.
        foreach (var obj in loadedObjects) {
          obj.SetActive(true);
        }

        VehicleUtility.RefreshConnections(booster, upper, fair, connectorBottom, connectorTop, suppArray);

        // Placeholder booster under a real upper: the booster is scaled so its top radius matches
        // the upper's bottom radius, and the stack is rebuilt on the scaled height. Example: radii
        // 2 and 4 give scale 0.5, so a booster top at y 60 puts the upper at y 30.
        if (booster.name.Contains(BlueprintId) && !upper.name.Contains(BlueprintId)) {
          float regularUpperArtRadius = upper.bottom.radius/booster.top.radius;
          booster.transform.localScale = Vector3.one* regularUpperArtRadius;
          upper.transform.localPosition = new Vector3(0, booster.top.transform.localPosition.y * regularUpperArtRadius, 0);
          if (connectorTop) {
            connectorTop.transform.localPosition = new Vector3(0, booster.top.transform.localPosition.y * regularUpperArtRadius + upper.top.transform.localPosition.y, 0);
            fair.transform.localPosition = new Vector3(0, booster.top.transform.localPosition.y * regularUpperArtRadius + upper.top.transform.localPosition.y + connectorTop.top.transform.localPosition.y, 0);
          }
          else {
            fair.transform.localPosition = new Vector3(0, booster.top.transform.localPosition.y * regularUpperArtRadius + upper.top.transform.localPosition.y, 0);
          }

        }
        else if (!booster.name.Contains(BlueprintId) && upper.name.Contains(BlueprintId)) {
          float customUpperArtRadius = booster.top.radius / upper.bottom.radius;
          upper.transform.localScale = Vector3.one * customUpperArtRadius;
          fair.transform.localScale = Vector3.one * customUpperArtRadius;
          upper.transform.localPosition = new Vector3(0, booster.top.transform.localPosition.y, 0);
          fair.transform.localPosition = new Vector3(0, booster.top.transform.localPosition.y + upper.top.transform.localPosition.y * customUpperArtRadius, 0);

        }

        //CALCULATE AND STORE VEHICLE HEIGHT
        try {
          // Height runs in world space from the booster's bottom to the fairing's top, so the
          // scaling above is included.
          vehicleHeight = Vector3.Distance(booster.bottom.transform.position, fair.top.transform.position);
          if (suppArray != null && suppArray.Length != 0) {
            var supParent = suppArray[0];
            var supRadius = Mathf.Max(supParent.bottom.radius, supParent.top.radius);
            // Widens the radius by one supplementary diameter. Example: core radius 2 and
            // supplementary radius 1 give 4. Height becomes at least the supplementary's height.
            vehicleRadius += supRadius * 2;
            vehicleHeight = Mathf.Max(supParent.Height, vehicleHeight);
          }
        }
        catch (Exception e) {
          // Any failure while measuring is logged and zeroes both values, so the framing below
          // still runs.
          Debug.LogError(e);
          vehicleRadius = 0;
          vehicleHeight = 0;
        }
      }
      else {
        foreach (var obj in loadedObjects) {
          obj.SetActive(true);
        }
        var vr = booster.GetComponent<VehicleRotator>();
        if (vr != null) {
          vr.RotateObject();
        }
      }

      //PUT BLUEPRINT PARTS BACK ONTO SAVE PARTS
      if (vehicle.booster.id.Contains(BlueprintId)) {
        vehicle.booster = saveBooster;
      }
      if (vehicle.upper.id.Contains(BlueprintId)) {
        vehicle.upper = saveUpper;
      }
      if (vehicle.supplementary.id.Contains(BlueprintId)) {
        vehicle.supplementary = saveSuperchargers;
      }

      blueprintTransition.SetGridRotation(BlueprintTransition.GridRotation.Vehicle);
      UpdateVehicleHeight();
      SetRevealDOFFromHeight(vehicleHeight);
      // Order matters: the height display, DOF and framing all read the measurements settled
      // above.
      SetCameraTargetGroup(vehicleHeight, vehicleRadius, adjustFramingTimeVehicle);
    }

    /// <summary>
    /// Empty falls through to the default material. Assigning renderer.material gives each renderer
    /// its own material instance.
    /// </summary>
    private void ApplyBlueprintMaterials(EBlueprintState blueprintState, params ModuleView[] moduleViews) {
      Material sharedMat = blueprintDefaultMaterial;
      switch (blueprintState) {
        case EBlueprintState.Potential: {
            sharedMat = blueprintPotentialMaterial;
            break;
          }
        case EBlueprintState.Error: {
            sharedMat = blueprintInvalidMaterial;
            break;
          }
      }
      foreach(var module in moduleViews) {
        if (module.name.Contains(BlueprintId)) {
          foreach (var renderer in module.mainRenderers) {
            renderer.material = sharedMat;
          }
        }
      }
    }

    public void SetPayloadModel(Data.Payload payload, VehiclePreviewRotator.ScreenInputRegion inputRegion = null) {
      //Only allow one payload call to process at a time
      DelayExtension.DelayWhile(this, () => loadingPayload, () => {
        // Cleared either in the empty-payload branch or when the module callback runs.
        loadingPayload = true;
        ApplyDOFAperture(defaultAperture);
        previewRotator.SetInputRegion(inputRegion ?? defaultInputRegion);
        ClearVehicle();
        SetCinemachineCameraPriority(true);
        if (payload == null || string.IsNullOrEmpty(payload.id)) {
          // With no payload the camera frames a fixed 15 unit height with radius 1.
          vehicleHeight = 15f;
          SetCameraTargetGroup(vehicleHeight, 1, adjustFramingTimePayload);
          loadingPayload = false;
          return;
        }
        MapToChildren(vehicleParent, t => t.gameObject.SetActive(false));
        vehicleParent.gameObject.SetActive(true);

        // Model name precedence: preview override, then modelName, then the payload id.
        string name = payload.id;
        if (!string.IsNullOrEmpty(payload.modelNamePreviewOverride)) {
          name = payload.modelNamePreviewOverride;
        }
        else if (!string.IsNullOrEmpty(payload.modelName)) {
          name = payload.modelName;
        }
        RetrieveModuleView(name, module => {
          loadingPayload = false;
          module.SetAgencyDecals(agency);
          activeModel = module;
          LockPayloadAnimatorState();
          var presentPivot = module.GetComponent<CameraPresentationHelper>();
          // A presentation helper with camera targets supplies its own radius and height and
          // writes the target group itself.
          if (presentPivot != null && presentPivot.CameraTargets != null && presentPivot.CameraTargets.Length > 0) {
            presentPivot.SetLocalPositionToPresentationPivot();
            var vr = module.GetComponent<VehicleRotator>();
            if (vr != null) {
              vr.RotateObject();
            }
            vehicleRadius = presentPivot.MaxRadius;
            vehicleHeight = presentPivot.Height;
            presentPivot.SetCameraTargetGroup(targetGroup, 0);
          }
          // A scale reference of 30 instead of the default 150 suits the smaller payload models.
          UpdateVehicleHeight(30);
        });

        // Runs as soon as the load is requested, which may be before the module callback.
        blueprintTransition.SetGridRotation(BlueprintTransition.GridRotation.Payload);
      });
    }

    /// <summary>
    /// The cache key is the lowercase prefab name plus suffix, and the instance is renamed to it.
    /// Unlike the string overload, this one does not add the view to activeRenderers.
    /// </summary>
    private ModuleView RetrieveModuleView(ModuleView prefab, string suffix = null) {
      if (prefab == null) {
        return null;
      }

      suffix = suffix ?? string.Empty;
      string lowerCaseId = (prefab.name + suffix).ToLowerInvariant();
      if (!moduleViews.TryGetValue(lowerCaseId, out var moduleView)) {
        moduleView = Instantiate(prefab, vehicleParent);
        moduleView.transform.localPosition = Vector3.zero;
        moduleView.name = lowerCaseId;
        moduleViews.Add(lowerCaseId, moduleView);
        DisableModuleViewExtras(moduleView);
      }
      if (moduleView != null) {
        moduleView.gameObject.SetActive(true);
      }
      return moduleView;
    }

    /// <summary>
    /// Keeps preview models still: particle emission, timelines and lights are switched off,
    /// inactive children included.
    /// </summary>
    private static void DisableModuleViewExtras(Component moduleView) {
      foreach (var particleSystem in moduleView.GetComponentsInChildren<ParticleSystem>(includeInactive: true)) {
        var main = particleSystem.main;
        main.playOnAwake = false;
        var emission = particleSystem.emission;
        emission.enabled = false;
      }

      foreach (var director in moduleView.GetComponentsInChildren<PlayableDirector>(includeInactive: true)) {
        director.enabled = false;
      }

      foreach (var light in moduleView.GetComponentsInChildren<Light>(includeInactive: true)) {
        light.enabled = false;
      }
    }

    /// <summary>
    /// Loads the supplementary once through the cache as a template, clones it count times under
    /// vehicleParent, tracks the clones for destruction, then hides the template itself.
    /// </summary>
    private void RetrieveSupplementaryModuleViews(string id, int count, Action<ModuleView[]> callback) {
      if (count == 0) {
        callback(null);
      }

      string lowerCaseId = id.ToLowerInvariant();
      var suppViews = new List<ModuleView>();
      RetrieveModuleView(lowerCaseId, suppPrefab => {
        suppPrefab.SetAgencyDecals(agency);
        for (var i = 0; i < count; i++) {
          suppViews.Add(Instantiate(suppPrefab, vehicleParent));
        }
        tempSuppViews.AddRange(suppViews);
        suppPrefab.gameObject.SetActive(false);
        callback(suppViews.Take(count).ToArray());
      });
    }

    private void DestroySupplementaries() {
      foreach (var supp in tempSuppViews) {
        if (supp != null) {
          Destroy(supp.gameObject);
        }
      }
      tempSuppViews.Clear();
    }

    /// <summary>
    /// Ids are lowercased, so lookups ignore case. Before instantiating, the bundle callback checks
    /// the cache again, so two requests for the same id that are in flight together share one
    /// instance.
    /// </summary>
    private void RetrieveModuleView(string id, Action<ModuleView> callback) {
      id = id ?? string.Empty;
      string moduleId = id.ToLowerInvariant();
      if (!moduleViews.TryGetValue(moduleId, out var moduleView)) {
        MonoBehaviourSingleton<Bundles>.instance.GetModule(moduleId, prefab => {
          if (moduleViews.ContainsKey(moduleId)) {
            moduleView = moduleViews[moduleId];
          }
          else {
            moduleView = Instantiate(prefab, vehicleParent);
            moduleViews[moduleId] = moduleView;
          }
          moduleView.transform.localPosition = Vector3.zero;
          // Renamed to the prefab name, not the key, so a placeholder's name still contains
          // BlueprintId for the checks in the load routine.
          moduleView.name = prefab.name;
          DisableModuleViewExtras(moduleView);
          // Added on every retrieval, cached or not; ClearVehicle empties the list.
          activeRenderers.Add(moduleView);
          callback(moduleView);
        });
      }
      else {
        if (moduleView != null) {
          moduleView.gameObject.SetActive(true);
        }
        activeRenderers.Add(moduleView);
        callback(moduleView);
      }
    }

    public void SetBlueprintBackground(bool isOn, bool instant = false) {
      if (isOn) {
        blueprintTransition.TransitionIn(sceneCamera, instant: instant);
        UpdateVehicleHeight(scaleReference: 150f);
      }
      else {
        blueprintTransition.TransitionOut(instant);
      }
    }

    public void SetBlueprintBackgroundIfNotOn() {
      if (blueprintTransition.IsOn) {
        return;
      }
      SetBlueprintBackground(true);
    }

    /// <summary>
    /// Horizontal distance from the live vehicle camera to the vehicle base, with y flattened.
    /// Example: camera at (30, 12, 40) and base at the origin give 50.
    /// </summary>
    public void UpdateVehicleHeight(float scaleReference = 150f) {
      Vector3 vehiclePos = vehicleBrain.CurrentCameraState.FinalPosition;
      Vector3 groundVehiclePos = vehicleParent.position;
      vehiclePos.y = groundVehiclePos.y = 0;
      var distance = Vector3.Distance(vehiclePos, groundVehiclePos);

      blueprintTransition.SetScaleReference(scaleReference);
      blueprintTransition.ShowVehicleHeight(vehicleHeight, distance, vehicleRadius);
    }

    public void SetRevealDOFFromHeight(float height) {
      float aperture = SampleDOFApertureFromHeight(height);
      ApplyDOFAperture(aperture);
    }

    public float SampleDOFApertureFromHeight(float height) {
      // Example: minHeight 20, maxHeight 120 and height 70 give 0.5. Heights outside the range are
      // passed to the curve unclamped.
      float percent = (height - minHeight) / (maxHeight - minHeight);
      return dofCurve.Evaluate(percent);
    }

    public void ApplyDOFAperture(float aperture) {
      if(postProcessRevealVolume != null && revealProfile == null ) {
        revealProfile = postProcessRevealVolume.profile;
      }
      if (revealProfile != null) {
        //Depth of Field
        DepthOfField depthOfField;
        if (revealProfile.TryGetSettings<DepthOfField>(out depthOfField)) {
          // Override also turns on the parameter's override flag, so the profile's aperture takes
          // effect.
          depthOfField.aperture.Override(aperture);
          return;
        }
        Debug.Log("No DOF settings found on " + revealProfile.name + "- aperture was not set! APERTURE:" + aperture);
        return;
      }
      Debug.Log("No post processing profile found for Vehicle Reveal, DOF aperture not set! APERTURE: " + aperture);
    }

    public void LockPayloadAnimatorState() {
      // Cleared first so a stale animator from an earlier model is never kept.
      payloadAnim = null;
      if (activeModel == null || !activeModel.isActiveAndEnabled) {
        return;
      }

      payloadAnim = activeModel.GetComponent<Animator>();
      if (payloadAnim == null) {
        // Falls back to the first animator in the model's children when the root has none.
        payloadAnim = activeModel.GetComponentInChildren<Animator>();
      }
      if (payloadAnim != null) {
        // Forces the payload into its stowed pose in the preview.
        payloadAnim.SetBool(deployed, false);
      }
    }

    private void Update() {
      if (!active) {
        return;
      }
      Vector3 vehiclePos = vehicleBrain.CurrentCameraState.FinalPosition;
      Vector3 groundVehiclePos = vehicleParent.position;
      vehiclePos.y = groundVehiclePos.y = 0;
      var distance = Vector3.Distance(vehiclePos, groundVehiclePos);

      // Fog starts beyond the vehicle. Example: distance 50 and radius 3 give 62.
      blueprintTransition.SetFog(distance + vehicleRadius * 4);
    }

    protected override void PostInitialise() {
      base.PostInitialise();
      // Hands the rotator this scene once base initialisation has run.
      if (previewRotator != null) {
        previewRotator.Initialise(this);
      }
    }

  }
}
