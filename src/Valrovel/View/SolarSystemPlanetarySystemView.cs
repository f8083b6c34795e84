/*
 * Groups one primary planetary body view with its secondary body views and treats them as a single
 * selectable region, merging their bounds into one box used for ray hits, containment and size.
 * Vectrosity draws orbit circles and mission path lines, and each line's GameObject is tracked so
 * it can be destroyed later. Mission lines are keyed by mission guid, and each Refresh advances
 * every mission line by one turn, animating its drawn length. Fade coroutines share the lineState
 * field, so starting a new fade stops any older fade.
 */
using System.Collections.Generic;
using static Valrovel.Data;
using System.Linq;
using System;
using Vectrosity;
using System.Collections;
using UnityEngine;

namespace Valrovel.View
{
	public class SolarSystemPlanetarySystemView : MonoBehaviour
	{
		public SolarSystemPlanetaryBodyView primaryPlanetaryBodyView;
		public SolarSystemPlanetaryBodyView[] secondaryPlanetaryBodyViews;

		/// <summary>
		/// Yields the primary view first, and only when it is set, then every secondary view in
		/// array order. The secondary array must not be null.
		/// </summary>
		public IEnumerable<SolarSystemPlanetaryBodyView> allPlanetaryBodyViews
		{
			get
			{
				if (primaryPlanetaryBodyView != null)
					yield return primaryPlanetaryBodyView;
				for (int i = 0; i < secondaryPlanetaryBodyViews.Length; i++)
					yield return secondaryPlanetaryBodyViews[i];
			}
		}

		private Bounds bounds;

		public Vector3 position
		{
			get
			{
				AssertBounds();
				return bounds.center;
			}
		}

		public float height
		{
			get
			{
				AssertBounds();
				// Absolute vertical extent of the merged bounds, so the order of min and max never
				// gives a negative size.
				return Mathf.Abs(bounds.max.y - bounds.min.y);
			}
		}

		public float width
		{
			get
			{
				AssertBounds();
				return Mathf.Abs(bounds.max.x - bounds.min.x);
			}
		}

		private List<VectorLine> planetaryBodyLines = new List<VectorLine>();
		private List<VectorLine> planetaryBaseLines = new List<VectorLine>();
		private Dictionary<string, MissionLineData> missionLines = new Dictionary<string, MissionLineData>();

		private Dictionary<PlanetaryBody, SolarSystemPlanetaryBodyView> planetaryBodyViewLookup = new Dictionary<PlanetaryBody, SolarSystemPlanetaryBodyView>();
		private Dictionary<VectorLine, GameObject> lineObjects = new Dictionary<VectorLine, GameObject>();

		/// <summary>
		/// Segments per unit of orbit circumference. It sets how finely orbit circles are drawn.
		/// </summary>
		private const float PlanetaryBodyLineResolutionModifier = 0.1f;
		private Transform spaceStationLineParent;
		private Transform missionPathLineParent;
		private bool planetaryBodyLinesSetup;

		private LineState lineState;
		private const int lineMaxTurns = 10;


		/// <summary>
		/// Shared line styling such as textures, widths, colours and durations, read from the
		/// scene-wide singleton on each access.
		/// </summary>
		private SolarSystemLineData lineData
		{
			get
			{
				return MonoBehaviourSingleton<SolarSystemLineData>.instance;
			}
		}

		public void Reset()
		{
			planetaryBodyViewLookup.Clear();
		}

		/// <summary>
		/// Computes deep bounds before mission lines advance, then recomputes shallow bounds after
		/// Vectrosity is switched to 3D drawing, so the stored bounds reflect that final state.
		/// </summary>
		public void Refresh()
		{
			RefreshBounds(true);
			RefreshMissionLines();
			VectorManager.useDraw3D = true;
			RefreshBounds(false);
		}

		private void RefreshBounds(bool deepRefresh = false)
		{
			// A default Bounds acts as the "empty" marker for EncapsulateBounds.
			bounds = new Bounds();
			
			foreach (var planetaryBodyView in allPlanetaryBodyViews)
			{
				EncapsulateBounds(planetaryBodyView.GetBounds(deepRefresh));
				// A space station adds to the box only while its view is active.
				if (planetaryBodyView.spaceStationView != null && planetaryBodyView.spaceStationView.isActive)
					EncapsulateBounds(planetaryBodyView.spaceStationView.GetBounds(deepRefresh));
			}
			
			MapToLines(planetaryBodyLines, l => EncapsulateBounds(VectorManager.GetBounds(l)));
		}

		private void EncapsulateBounds(Bounds bounds)
		{
			// The first box replaces the default instead of being merged with it, so the origin is
			// not pulled in. For example, a first box centred at (10,0,0) with size 2 stays 9..11
			// on x and does not stretch to 0.
			if (this.bounds == new Bounds())
				this.bounds = bounds;
			else
				this.bounds.Encapsulate(bounds);
		}

		public bool DoesIntersectRay(Ray ray)
		{
			AssertBounds();
			return bounds.IntersectRay(ray);
		}

		public bool Contains(Vector3 position)
		{
			AssertBounds();
			return bounds.Contains(position);
		}

		private void AssertBounds()
		{
		}

		private void SetupPlanetaryBodyLines()
		{
			var linesTransform = new GameObject("Orbit_Lines").transform;
			linesTransform.SetParent(transform, false);
			
			for (int i = 0; i < secondaryPlanetaryBodyViews.Length; i++)
			{
				var planetaryBodyView = secondaryPlanetaryBodyViews[i];
				SetupPlanetaryBodyLine(planetaryBodyView, linesTransform);
			}
			
			planetaryBodyLinesSetup = true;
		}

		private void SetupPlanetaryBodyLine(SolarSystemPlanetaryBodyView planetaryBodyView, Transform parent)
		{
			var lineObject = GetLineObject("Orbit_Line_" + planetaryBodyView.planetaryBody, parent);

			// The orbit radius is the current distance from the primary to this body. For example,
			// radius 50 gives round(2π·50·0.1) = round(31.4) = 31 segments.
			var radius = Vector3.Distance(primaryPlanetaryBodyView.position, planetaryBodyView.position);
			var segments = Mathf.RoundToInt(2 * Mathf.PI * radius * PlanetaryBodyLineResolutionModifier);
			var line = new VectorLine(lineObject.name, new List<Vector3>(segments), lineData.planetaryBodyLines.texture, lineData.planetaryBodyLines.width, LineType.Continuous, Joins.Weld);
			line.material = lineData.planetaryBodyLines.material;
			line.textureScale = 1f;
			// The circle is centred on the line object's local origin, and that object sits under
			// this view's transform.
			line.MakeCircle (Vector3.zero, radius);

			AddLine(planetaryBodyLines, line, lineObject);
		}

		private void RefreshMissionLines()
		{
			// Iterates over a copy because UpdateMissionLine may remove entries, and changing a
			// Dictionary while enumerating it throws.
			foreach (var missionLineData in missionLines.Values.ToArray())
				UpdateMissionLine(missionLineData);
		}

		public bool TryCreateMissionLine(Agency agency, Mission mission)
		{
			// One line per mission guid. A duplicate request creates nothing and returns false.
			if (missionLines.ContainsKey(mission.guid))
				return false;

			// The parent object for mission lines is created lazily, only once.
			if(missionPathLineParent == null)
			{
				missionPathLineParent = new GameObject("Mission_Path_Lines").transform;
				missionPathLineParent.SetParent(transform, false);
			}
			
			var lineObject = GetLineObject("Agency_Mission_Line_" + mission.agency + "_" + mission.template.id, missionPathLineParent);
			SolarSystemAgencyLaunch agencyLaunch;
			SolarSystemMissionPath missionPath;
			Color pathColour;
			List<Vector3> missionLinePoints = GetMissionLinePoints(lineObject, agency, mission, out agencyLaunch, out missionPath, out pathColour);
			var line = new VectorLine(lineObject.name, missionLinePoints, lineData.missionLines.texture, lineData.missionLines.width, LineType.Continuous, Joins.Weld);
			line.color = pathColour;
			line.material = lineData.missionLines.material;
			if (lineData.missionCaps.enabled)
				line.endCap = lineData.missionCaps.id;

			AddMissionLine(mission, line, lineObject, missionPath);

			return true;
		}

		private List<Vector3> GetMissionLinePoints(GameObject lineObject, Agency agency, Mission mission, out SolarSystemAgencyLaunch agencyLaunch, out SolarSystemMissionPath missionPath, out Color pathColour)
		{
			// Both the agency launch lookup and the mission path lookup must succeed. Otherwise
			// the outputs are null or default and the line gets an empty point list.
			if (MonoBehaviourSingleton<SolarSystemLineData>.instance.TryGetAgencyLaunch(agency.type, out agencyLaunch) && MonoBehaviourSingleton<SolarSystemLineData>.instance.TryGetMissionPath(mission.template.id, out missionPath))
			{
				pathColour = agencyLaunch.Colour;
				var pathPoints = missionPath.GetPath(agencyLaunch);
				// Path points arrive in world space and are converted in place to the line
				// object's local space.
				for (int i = 0; i < pathPoints.Count; i++)
					pathPoints[i] = lineObject.transform.InverseTransformPoint(pathPoints[i]);
				return pathPoints;
			}

			agencyLaunch = null;
			missionPath = null;
			pathColour = default(Color);
			return new List<Vector3>();
		}

		private GameObject GetLineObject(string name, Transform parent)
		{
			var lineObject = new GameObject(name);
			lineObject.AddComponent<MeshRenderer>();
			lineObject.transform.SetParent(parent, false);

			return lineObject;
		}

		private List<Vector3> GetLinePoints(GameObject lineObject, SolarSystemSelectableView from, SolarSystemSelectableView to, float offset = 0f)
		{
			// Each endpoint is pulled inward along the connecting direction by the selectable's
			// highlighter radius times (1 + offset), so the line starts and ends at the highlight
			// edges. For example, radius 2 with offset 0.5 trims 3 units at each end.
			var dir = (to.position - from.position).normalized;
			var fromPosition = from.position + from.highlighter.radius * dir * (1 + offset);
			var toPosition = to.position - to.highlighter.radius * dir * (1 + offset);

			return new List<Vector3>
			{
				lineObject.transform.InverseTransformPoint(fromPosition),
				lineObject.transform.InverseTransformPoint(toPosition)
			};
		}

		private void AddMissionLine(Mission mission, VectorLine line, GameObject lineObject, SolarSystemMissionPath missionPath)
		{
			// New mission lines take the active colour and are registered in both lookups, so
			// ClearLine can later find their object.
			line.SetColor(lineData.activeColour);
			line.layer = LayerMask.NameToLayer("ActivityUI");
			VectorManager.ObjectSetup (lineObject, line, Visibility.Dynamic, Brightness.None, false);
			
			float progress;
			missionLines[mission.guid] = new MissionLineData(mission, line, missionPath, out progress);
			lineObjects[line] = lineObject;

			// Progress is above zero only when the template has no turn delays (progress 1). In
			// that case the line animates to full length. Otherwise drawEnd 0 hides it until turns
			// advance.
			if (progress > 0)
				StartCoroutine(AnimateLineCo(line, lineData.missionLines.animationDuration, 0f, progress));
			else
				line.drawEnd = 0;
		}

		private void UpdateMissionLine(MissionLineData missionLineData)
		{
			float progressFrom, progressTo;
			// A false result means the path was already complete on this turn. The line's object
			// is then destroyed and the mission entry dropped.
			if (missionLineData.Update(out progressFrom, out progressTo))
				StartCoroutine(AnimateLineCo(missionLineData.line, lineData.missionLines.animationDuration, progressFrom, progressTo));
			else
			{
				ClearLine(missionLineData.line);
				missionLines.Remove(missionLineData.mission.guid);
			}
		}

		private IEnumerator AnimateLineCo(VectorLine line, float duration, float progressFrom = 1f, float progressTo = 1f)
		{
			if (duration <= 0f)
			{
				// drawEnd indexes the last drawn point. For example, 11 points at progress 0.5
				// gives round(10·0.5) = 5. A zero or negative duration snaps straight to the
				// target.
				line.drawEnd = Mathf.RoundToInt((line.points3.Count - 1) * progressTo);
				yield break;
			}

			var progressDifference = progressTo - progressFrom;
			
			while (progressFrom < progressTo)
			{
				yield return null;
				// Advances at (to − from) per duration seconds. Min keeps an overshooting final
				// frame from drawing past the target. If from is not below to, nothing is drawn.
				progressFrom += progressDifference / duration * Time.deltaTime;
				line.drawEnd = Mathf.RoundToInt((line.points3.Count - 1) * Mathf.Min(progressFrom, progressTo));
			}
		}

		/// <summary>
		/// Lines added here start in the inactive colour and join the list that fades touch.
		/// </summary>
		private void AddLine(List<VectorLine> list, VectorLine line, GameObject lineObject)
		{
			line.SetColor(lineData.inactiveColour);
			line.layer = LayerMask.NameToLayer("ActivityUI");
			VectorManager.ObjectSetup (lineObject, line, Visibility.Dynamic, Brightness.None, false);
			list.Add(line);
			lineObjects[line] = lineObject;
		}
		
		private void ClearLines(List<VectorLine> lines)
		{
			MapToLines(lines, ClearLine);
			lines.Clear();
		}
		
		/// <summary>
		/// Destroys only the GameObject. The line stays in lineObjects, and callers remove it from
		/// their own collections. A line with no recorded object is logged as an error.
		/// </summary>
		private void ClearLine(VectorLine line)
		{
			GameObject lineObject;
			if (lineObjects.TryGetValue(line, out lineObject))
				Destroy(lineObject);
			else
				Debug.LogErrorFormat("Could not find line object to clear for line '{0}'.", line.name);
		}

		public void SetLinesActive(bool active)
		{
			if (active)
				StartCoroutine(FadeLinesIn());
			else
				StartCoroutine(FadeLinesOut());
		}

		private IEnumerator FadeLinesIn()
		{
			float timer = 0f;
			// Setting the shared state makes any running FadeLinesOut exit its loop without
			// writing its final colour.
			lineState = LineState.FadingIn;
			while (lineState == LineState.FadingIn && timer < lineData.fadeDuration)
			{
				var progress = Mathf.Clamp01(timer / lineData.fadeDuration);
				SetLineColours(Color.Lerp(lineData.inactiveColour, lineData.activeColour, progress));
				yield return null;
				timer += Time.deltaTime;
			}

			// The final colour is applied only if no other fade took over while this one was
			// waiting.
			if (lineState == LineState.FadingIn)
			{
				SetLineColours(lineData.activeColour);
				lineState = LineState.Idle;
			}
		}

		private IEnumerator FadeLinesOut()
		{
			float timer = 0f;
			// Setting the shared state likewise ends any running FadeLinesIn early.
			lineState = LineState.FadingOut;
			while (lineState == LineState.FadingOut && timer < lineData.fadeDuration)
			{
				var progress = Mathf.Clamp01(timer / lineData.fadeDuration);
				SetLineColours(Color.Lerp(lineData.activeColour, lineData.inactiveColour, progress));
				yield return null;
				timer += Time.deltaTime;
			}

			if (lineState == LineState.FadingOut)
			{
				SetLineColours(lineData.inactiveColour);
				lineState = LineState.Idle;
			}
		}

		private void SetLineColours(Color colour)
		{
			// Only orbit lines and base lines are recoloured. Mission lines keep their own colour.
			MapToLines(l => l.SetColor(colour));
		}
		
		private void MapToLines(Action<VectorLine> mapping)
		{
			MapToLines(planetaryBodyLines, l => mapping.Invoke(l));
			MapToLines(planetaryBaseLines, l => mapping.Invoke(l));
		}

		private void MapToLines(List<VectorLine> lines, Action<VectorLine> mapping)
		{
			for (int i = 0; i < lines.Count; i++)
			{
				var line = lines[i];
				mapping.Invoke(line);
			}
		}

		private class MissionLineData
		{
			public int CurrentTurn { get; private set; }
			public int TotalTurns { get; private set; }
			public float PathProgress { get; private set; }

			public Mission mission;
			public VectorLine line;
			private SolarSystemMissionPath missionPath;

			/// <summary>
			/// TotalTurns is the sum of the phases' turn delays. It only decides whether the path
			/// starts complete (1) or empty (0).
			/// </summary>
			public MissionLineData(Mission mission, VectorLine line, SolarSystemMissionPath missionPath, out float pathProgress)
			{
				this.mission = mission;
				this.line = line;
				this.missionPath = missionPath;
				CurrentTurn = 0;

				foreach (var phase in mission.template.phases)
					TotalTurns += phase.turnDelay;

				if (TotalTurns == 0)
					PathProgress = 1f;
				else
					PathProgress = 0f;

				pathProgress = PathProgress;
			}

			/// <summary>
			/// Returns false once progress reaches 1. Otherwise it advances one turn and asks the
			/// path for that turn's progress. With no path, progress stays unchanged, so from
			/// equals to.
			/// </summary>
			public bool Update(out float progressFrom, out float progressTo)
			{
				if (PathProgress >= 1f)
				{
					progressFrom = progressTo = 1;
					return false;
				}

				CurrentTurn++;
				progressFrom = PathProgress;

				if (missionPath != null)
					PathProgress = missionPath.GetPhaseProgress(CurrentTurn);
				
				progressTo = PathProgress;

				return true;
			}
		}

		private enum LineState
		{
			Idle,
			FadingIn,
			FadingOut
		}
	}
}
