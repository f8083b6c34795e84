/*
 * Places mission markers over planetary bodies in the solar-system scene. Each time the scene
 * publishes body data, the pool is rebuilt with one marker per body that follows the body's
 * anchor. While the scene is in Navigate state, each LateUpdate shows the markers of on-screen
 * bodies only under controller input and only when their mission state is not None. Off-screen
 * bodies are folded into one left and one right edge marker, which show the highest mission state
 * on their side. The two edge markers are made once at initialisation from the same template, with
 * following turned off.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Valrovel.View
{
	public class HUDMissionMarkers : AstroViewElement
	{
		[SerializeField] private SolarSystemMissionMarkerView markerTemplate;
		[SerializeField] private Transform markersParent;
		[SerializeField] private Transform rightMarkersParent;
		[SerializeField] private Transform leftMarkersParent;

		private MonoBehaviourPooler<SolarSystemScene.PlanetaryBodyData, SolarSystemMissionMarkerView> missionMarkersPooler;
		private SolarSystemScene solarSystemScene;
		private SolarSystemMissionMarkerView leftMarker;
		private SolarSystemMissionMarkerView rightMarker;

		#region Init
		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			solarSystemScene = astroController.scenes.GetController<SolarSystemScene>();
			solarSystemScene.OnUpdatePlanetaryBodyData += RefreshMissionMarkers;
			Host.onAfterHistory += Refresh;
			missionMarkersPooler = new MonoBehaviourPooler<SolarSystemScene.PlanetaryBodyData, SolarSystemMissionMarkerView>(markerTemplate, markersParent);
			
			markerTemplate.gameObject.SetActive(false);

			leftMarker = CreateEdgeMarker(leftMarkersParent, 180f, "Left Marker");
			rightMarker = CreateEdgeMarker(rightMarkersParent, 0f, "Right Marker");
		}
		#endregion Init
		
		#region Mission Markers
		private void RefreshMissionMarkers(List<SolarSystemScene.PlanetaryBodyData> planetaryBodyDatas)
		{
			missionMarkersPooler.Clear();
			
			// Camera and canvas are filled in on the template before markers are activated from
			// it. The last entry of GetComponentsInParent is the outermost canvas above this
			// object.
			if (markerTemplate.followTransform.sceneCamera == null)
				markerTemplate.followTransform.sceneCamera = solarSystemScene.camera;
			if (markerTemplate.followTransform.canvas == null)
				markerTemplate.followTransform.canvas = GetComponentsInParent<Canvas>()[^1];

            missionMarkersPooler.SetActive(planetaryBodyDatas, false);
            missionMarkersPooler.MapActive(MapMissionMarkers);
			UpdateMissionMarkers();
		}

		/// <summary>
		/// Creates a marker on the edge of the screen to point towards out of frame objects - usually other planets.
		/// </summary>
		/// <param name="rotation">Which direction it points - left (180), right (0), up (90) or down (-90)</param>
		private SolarSystemMissionMarkerView CreateEdgeMarker(Transform parent, float rotation = 0f, string name = null)
		{
			SolarSystemMissionMarkerView result = Pooler.instance.Get(markerTemplate, parent, false, false);
			result.gameObject.name = name ?? "Marker";
			result.followTransformActive = false;
			result.SetImageRotation(rotation);
			return result;
		}

		private void MapMissionMarkers(SolarSystemScene.PlanetaryBodyData planetaryBodyData, SolarSystemMissionMarkerView marker)
		{
			// Marker starts inactive; UpdateMissionMarkers decides visibility.
			marker.gameObject.name = $"{planetaryBodyData.body} ({planetaryBodyData.missionState})";
			marker.followTransformActive = true;
			marker.SetImageRotation(-90f);
			marker.gameObject.transform.SetParent(markersParent);
			marker.target = planetaryBodyData.markerAnchor;
			marker.gameObject.SetActive(false);
		}

		private void UpdateMissionMarkers()
		{
			SolarSystemScene.PlanetaryBodyData.MissionState missionStateWhenOffScreenLeft = SolarSystemScene.PlanetaryBodyData.MissionState.None;
			SolarSystemScene.PlanetaryBodyData.MissionState missionStateWhenOffScreenRight = SolarSystemScene.PlanetaryBodyData.MissionState.None;
		
			// Every body counts, whether on screen or off. An off-screen body goes to the left
			// edge marker when its viewport x is below 0, and to the right edge marker otherwise.
			foreach (SolarSystemScene.PlanetaryBodyData data in missionMarkersPooler.Shortcuts)
			{
				SolarSystemMissionMarkerView marker = missionMarkersPooler.Get(data);

				if (IsMarkerVisible(marker.target.position))
				{
					marker.SetActive(ActiveInputDeviceTracker.LastSourceWasController && data.missionState != SolarSystemScene.PlanetaryBodyData.MissionState.None);
					marker.SetState(data.missionState);
				}
				else if (MarkerViewportPoint(marker.target.position).x < 0)
				{
					// Keeps whichever state has the larger underlying value, so the edge marker
					// shows the most prominent off-screen state on that side.
					missionStateWhenOffScreenLeft = (SolarSystemScene.PlanetaryBodyData.MissionState)Mathf.Max((int)missionStateWhenOffScreenLeft, (int)data.missionState);
				}
				else
				{
					missionStateWhenOffScreenRight = (SolarSystemScene.PlanetaryBodyData.MissionState)Mathf.Max((int)missionStateWhenOffScreenRight, (int)data.missionState);
				}
			}
			
			// An edge marker stays hidden while every body on its side has state None.
			leftMarker.SetActive(missionStateWhenOffScreenLeft != SolarSystemScene.PlanetaryBodyData.MissionState.None);
			leftMarker.SetState(missionStateWhenOffScreenLeft);
			
			rightMarker.SetActive(missionStateWhenOffScreenRight != SolarSystemScene.PlanetaryBodyData.MissionState.None);
			rightMarker.SetState(missionStateWhenOffScreenRight);
		}
		#endregion Mission Markers
		
		#region Utility
		private bool IsMarkerVisible(Vector3 markerPosition)
		{
			if (solarSystemScene != null)
			{
				Vector3 viewportPoint = solarSystemScene.camera.WorldToViewportPoint(markerPosition);
				// Visible means inside the 0 to 1 viewport range on both axes and in front of the
				// camera (z > 0).
				if (viewportPoint is { x: >= 0f and <= 1f, y: >= 0f and <= 1f, z: > 0})
				{
					return true;
				}
			}

			return false;
		}
		
		private Vector3 MarkerViewportPoint(Vector3 markerPosition)
		{
			return solarSystemScene.camera.WorldToViewportPoint(markerPosition);
		}
		#endregion Utility

		/// <summary>
		/// LateUpdate runs after every Update, so viewport tests use this frame's camera. Updates
		/// are skipped outside Navigate state.
		/// </summary>
		private void LateUpdate()
		{
			if(!ready || !visible || solarSystemScene == null || solarSystemScene.state != SolarSystemScene.State.Navigate)
				return;

			UpdateMissionMarkers();
		}
	}
}
