/*
 * Builds a mission's route as a Bezier curve across the solar-system view and animates it month by
 * month. InitializePath must run first: it turns the template's phases into PhaseData and stores
 * the mission and scene. GeneratePath then writes control points into the BezierPath for a launch
 * arc, half orbits, transfers between bodies and a final orbit, and records in monthToNodeId which
 * curve each month starts on. SetTargetMonthAndRedraw and the UpdatePathAlpha coroutine advance
 * monthToDraw and localT. RedrawStep turns those into a visible slice of the curve, an icon at its
 * tip and a fade after missionLength.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Valrovel.Data;

/// <summary>
/// RequireComponent keeps both components on this GameObject so EnsureReferences can find them;
/// ExecuteInEditMode lets the path be built and redrawn outside play mode, which is why
/// GeneratePath checks Application.isPlaying before destroying.
/// </summary>
[RequireComponent(typeof(BezierPath), typeof(BezierRender))]
[ExecuteInEditMode]
public class MissionPath : MonoBehaviour
{
    #region Inspector variables
    
    /// <summary>
    /// Extra months appended after the mission for fading out; GeneratePath sets missionLength only
    /// when this is above zero.
    /// </summary>
    [HideInInspector]
    public int fadeoutTime = 1;
    /// <summary>
    /// Arc length kept visible behind the tip; RedrawStep starts the drawn slice this far back from
    /// endT.
    /// </summary>
    [HideInInspector]
    public float pathVisibleLength = 200.0f;
    /// <summary>
    /// Degrees of orbit added per month of a phase's loopTime; at 360, each month is one full turn
    /// around the body.
    /// </summary>
    [HideInInspector]
    public float distancePerScienceMonth = 360.0f;
    /// <summary>
    /// Used in RedrawStep's depth scale: scale = 1 + zOffset / max(1, 1000 - this), so larger
    /// values make the path grow faster as the tip moves away in z.
    /// </summary>
    [HideInInspector]
    public float distanceOffsetMultiplier = 500.0f;

    
    /// <summary>
    /// Maps a month to a curve index (control point index / 3, since each curve adds three points).
    /// RedrawStep scans it expecting ascending months, which is the order GeneratePath adds them
    /// in.
    /// </summary>
    public Dictionary<int, int> monthToNodeId = new Dictionary<int, int>();
    
    [SerializeField]
    private BezierPath bezierPath;
    
    [SerializeField]
    private BezierRender bezierRender;
    
    [SerializeField]
    private MissionPathIcon missionPathIcon;

    [SerializeField]
    private MissionPathText[] missionPathTexts;

    /// <summary>
    /// Measured clockwise: CreateLaunchNodes negates it before taking cos and sin.
    /// </summary>
    [Tooltip("0-360 angle on planet surface to launch from")]
    [HideInInspector]
    public float launchAngle = 0.0f;
    
    /// <summary>
    /// Tilt in degrees about the X axis applied to every orbit and transfer offset, turning the
    /// flat XY layout into an inclined plane.
    /// </summary>
    [HideInInspector]
    public float planeAngle = 0.0f;
    
    /// <summary>
    /// Month currently shown; RedrawStep draws the stretch between this month's key and the next,
    /// advanced by localT.
    /// </summary>
    [HideInInspector]
    public int monthToDraw = 0;
    
    /// <summary>
    /// Eased 0-1 progress within monthToDraw; UpdatePathAlpha writes the eased value here and
    /// RedrawStep, GetFadeValue and the icon alpha read it.
    /// </summary>
    [HideInInspector]
    public float localT = 0.0f;
    
    /// <summary>
    /// When set, the partial draw starts at t 0 instead of pathVisibleLength behind the tip.
    /// </summary>
    [HideInInspector]
    public bool showFullPath;

    /// <summary>
    /// Gates Log and LogWarning; it defaults to true, so GeneratePath logs every segment unless it
    /// is cleared.
    /// </summary>
    [HideInInspector]
    public bool debugMode = true;

    #endregion
    
#region Private variables

    /// <summary>
    /// One entry per template phase, filled by InitializePath; only the last entry has loopTime
    /// set.
    /// </summary>
    private PhaseData[] phaseData;

    /// <summary>
    /// Month that UpdatePathAlpha keeps stepping monthToDraw towards.
    /// </summary>
    int targetMonth;

    private string localisedMissionName;
    
    /// <summary>
    /// Index of the next control point GeneratePath writes; also used as the prefix of every log
    /// line.
    /// </summary>
    private int currentNodeId;
    
    /// <summary>
    /// Months up to the end of the last phase, not counting fadeoutTime; it stays 0 when
    /// fadeoutTime is not positive.
    /// </summary>
    private int missionLength;

    private Valrovel.Mission mission;

    /// <summary>
    /// Reference body for the depth-based scale in RedrawStep.
    /// </summary>
    private Valrovel.View.SolarSystemPlanetaryBodyView startBodyView;
    private Valrovel.View.SolarSystemScene solarSystemReference;

    // How much of the path is currently visible. 0-1
    private float endPointT;

#endregion
    
    #region Public properties
    
        
    /// <summary>
    /// Forces RedrawStep to render the whole curve regardless of monthToDraw.
    /// </summary>
    [HideInInspector]
    public bool drawFullPath = false;
    [HideInInspector]
    public bool Animate;
    [HideInInspector]
    public float AnimationSpeed;

    public BezierPath Path { get { return bezierPath; } }

    public int MissionLength { get { return missionLength; } }

    /// <summary>
    /// World position of the visible tip; RedrawStep places the icon here, and MissionPathText
    /// anchors its curved text at CurrentT.
    /// </summary>
    public Vector3 EndPoint { get { return bezierPath.GetPoint(endPointT); } }

    public float CurrentT { get { return endPointT; } }

    #endregion


    /// <summary>
    /// Editor callbacks that fill any missing serialized references when the component is added or
    /// edited.
    /// </summary>
    void Reset()
    {
        EnsureReferences();
    }

    void OnValidate()
    {
        EnsureReferences();
    }

    /// <summary>
    /// Must run before GeneratePath, which reads the phaseData, mission and solarSystemReference
    /// set here. Only the last phase gets loopTime 1, so only it produces an orbit segment. When
    /// its cinematic override is None, it falls back to the template's planetary body.
    /// </summary>
    public void InitializePath(Valrovel.Mission mission, Valrovel.View.SolarSystemScene solarSystem)
    {
        //Reset
        ClearPath();

        this.mission = mission;
        this.solarSystemReference = solarSystem;
        
        localisedMissionName = ScriptableObjectSingleton<Localisation>.instance.Localise(mission.LocalisationTag());
        MissionTemplate.Phase[] phases = mission.template.phases;
        phaseData = new PhaseData[phases.Length];

        int i = 0;
        localT = 0;
        foreach (MissionTemplate.Phase phase in phases)
        {
            PhaseData phaseData = new PhaseData();
            phaseData.planetaryBody = phase.cinematicPlanetaryBodyOverride;
            phaseData.delay = phase.turnDelay;
            if (i == phases.Length - 1)
            {
                if (phaseData.planetaryBody == Valrovel.Data.PlanetaryBody.None)
                {
                    phaseData.planetaryBody = mission.template.planetaryBody;
                }
                phaseData.loopTime = 1;
            }
            this.phaseData[i++] = phaseData;
        }
    }

    /// <summary>
    /// StopAllCoroutines halts UpdatePathAlpha but not a fade started by Fade, which runs on the
    /// coroutine singleton. Rendering the range 0 to 0 hides the line.
    /// </summary>
    public void ClearPath()
    {
        StopAllCoroutines();
        monthToDraw = 0;
        localT = 0;
        bezierRender.RenderPartial(0, 0, 1);
        missionPathIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes all control points in order. currentNodeId marks the next slot and currentMonth the
    /// month reached so far. lastAngle holds the angle on the current body's orbit where the path
    /// left off, so each segment starts where the previous one ended.
    /// </summary>
    public void GeneratePath()
    {
        if (!bezierPath || !bezierRender)
        {
            Debug.LogError("Can't find script references! Make sure BezierPath and BezierRender are in!");
            return;
        }

        // phaseData is set only by InitializePath. With no phases there is nothing to draw; the
        // object is destroyed only in play mode, and in the editor the method just returns.
        if (phaseData.Length == 0)
        {
            Debug.LogWarning("No phases were generated! Aborting");
            if (Application.isPlaying)
            {
                Destroy(gameObject);
            }
            return;
        }

        PlanetaryBody lastPlanetId = PlanetaryBody.None;
        
        // Cleared and refilled on every call, then handed to BezierPath at the end.
        monthToNodeId.Clear();
        
        // Reset back to base
        bezierPath.Reset();
        currentNodeId = 0;

        int currentMonth = 0;
        float lastAngle = 0.0f;
        
        missionLength = 0;
        
        // Draw flight out first
        currentMonth = 0;
        // The launch arc fills control points 0-2 and moves the month counter to 1. Without an
        // origin body, lastPlanetId starts as None, and the transfer branch below needs a previous
        // body.
        if (mission.template.originBody != PlanetaryBody.None)
        {
            CreateLaunchNodes(mission.template.originBody, ref lastAngle);
            currentMonth++;
            lastPlanetId = mission.template.originBody;
        }
        for (int i = 0; i < phaseData.Length; i++)
        {
            PhaseData phase = phaseData[i];

            PlanetaryBody phasePlanetId = phase.planetaryBody;

            Log("Current planet id: " + phasePlanetId + " Last planet id: " + lastPlanetId);
            // If 0, go back
            if (phasePlanetId != PlanetaryBody.None)
            {
                Log("Planet valid. Creating segment");
                // A transfer is built only when there is a previous body and it differs from this
                // one. The phase delay is added to the month count only here, so a phase at the
                // same body adds no months.
                if (lastPlanetId != PlanetaryBody.None && phasePlanetId != lastPlanetId)
                {
                    // Travel segment between 2 data.planets
                    Log("Creating travel segment for data.planets " + lastPlanetId + "->" + phasePlanetId);
                    
                    Valrovel.View.SolarSystemPlanetaryBodyView lastBody = solarSystemReference.planetaryBodyViews[lastPlanetId];
                    Valrovel.View.SolarSystemPlanetaryBodyView currentBody = solarSystemReference.planetaryBodyViews[phasePlanetId];
                    
                    Vector3 betweenData = currentBody.transform.position - lastBody.transform.position;
                    // Direction from the last body to the current one in the XY plane, converted
                    // to degrees and wrapped to 0-360.
                    float angleBetweenDataRad = Mathf.Atan2(betweenData.y, betweenData.x);
                    float angleBetweenBodies = angleBetweenDataRad * Mathf.Rad2Deg;
                    
                    angleBetweenBodies = WrapAngle(angleBetweenBodies);

                    // +1 when the destination lies at greater x than the previous body, -1
                    // otherwise.
                    int lastDataLeft = lastBody.transform.position.x < currentBody.transform.position.x ? 1 : -1;

                    // Generate two points where data.planets intersect
                    Vector3 localPlanetPosition = (Vector3) ( // Planet position projected on a plane
                                                               currentBody.transform.position
                                                               + Quaternion.AngleAxis(planeAngle, Vector3.right) *
                                                               Quaternion.AngleAxis(angleBetweenBodies, Vector3.forward) *
                                                               new Vector3(currentBody.OrbitRadius, 0f));

                    Log("Travel direction: " + (lastDataLeft > 0 ? "right" : "left") + " Last angle: " + lastAngle + " Angle between bodies: " + angleBetweenBodies);
                    // Wrap lastAngle
                    lastAngle = WrapAngle(lastAngle);

                    // Generate target angle
                    // If moving right, targetAngle is > than angle between bodies
                    float targetAngle = WrapAngle(lastDataLeft > 0 ? 180.0f - angleBetweenBodies : -angleBetweenBodies - 180.0f);

                    // targetAngle is the departure angle on the previous orbit: 180 - direction
                    // when heading right, -direction - 180 when heading left, both wrapped.
                    // Example: a destination straight to the right gives direction 0, sign +1,
                    // target 180. If lastAngle already matches within 0.001, no half orbit is
                    // needed.
                    if (Mathf.Abs(lastAngle - targetAngle) > 0.001f)
                    {
                        Log("Have to generate half orbit. Target angle: " + targetAngle);
                        // Raises the target above lastAngle so CreateOrbitAround sweeps forward;
                        // for example, last 300 and target 90 become 300 to 450, a 150-degree
                        // sweep.
                        while (targetAngle < lastAngle)
                        {
                            targetAngle += 360.0f;
                        }

                        Vector3[] points =
                            CreateOrbitAround(lastBody.transform.position, lastBody.OrbitRadius, lastAngle, targetAngle);
                        // Appends curves until the path has a slot for every point written below.
                        while (bezierPath.ControlPointCount < currentNodeId + points.Length)
                        {
                            bezierPath.AddCurve();
                        }

                        for (int pointId = 0; pointId < points.Length; pointId++)
                        {
                            // Points are built flat in XY; their offset from the body centre is
                            // tilted by planeAngle so the arc lies in the inclined plane.
                            Vector3 planetPosition = (points[pointId] - lastBody.transform.position);
                            bezierPath.SetControlPointFixed(currentNodeId + pointId,
                                lastBody.transform.position + Quaternion.AngleAxis(planeAngle, Vector3.right) * planetPosition
                            );
                            bezierPath.SetControlPointMode(currentNodeId + pointId, BezierControlPointMode.Free);
                        }

                        // currentNodeId now sits one past the arc's last anchor, which the
                        // transfer below reads at currentNodeId - 1.
                        currentNodeId += points.Length;
                        Log("Half orbit start: " + lastAngle + " end: " + targetAngle);
                        lastAngle = WrapAngle(targetAngle);
                    }
                    else
                    {
                        // No arc is written; stepping one slot puts the anchor at currentNodeId -
                        // 1 for the transfer's first handle.
                        currentNodeId++;
                    }


                    // Generate closest point to previous data.planets
                    float highestRadius = Mathf.Max(lastBody.OrbitRadius, currentBody.OrbitRadius);

                    // Control point offset is 4/3 tan(90/2) * r if line is perpendicular to the planet, with r = distance between points
                    //  Therefore, if we set 90 tan difference to close/far body
                    float distanceBetweenPlanetCenters = (Vector3.Distance(lastBody.transform.position, currentBody.transform.position) + (lastBody.OrbitRadius + currentBody.OrbitRadius))/ 2.0f;
                    float localControlPointOffset = Mathf.Sqrt(distanceBetweenPlanetCenters * highestRadius);
                    
                    // The handle length is 4/3·tan(45°) = 4/3 times the geometric mean of the
                    // average centre distance (with both orbit radii added) and the larger orbit
                    // radius. Example: centres 1000 apart, radii 50 and 100: (1000 + 150) / 2 =
                    // 575, sqrt(575 × 100) ≈ 239.8, so the offset ≈ 319.7.
                    float controlPointOffset = (4.0f / 3.0f) * Mathf.Tan(90.0f*Mathf.Deg2Rad/2.0f) * (localControlPointOffset);
                    // The offset along local Y is rotated by the travel direction, so it is
                    // perpendicular to the line between the bodies, then tilted by planeAngle. The
                    // same vector is added at both ends, so the two handles are parallel.
                    Vector3 tangentOffset = (Quaternion.AngleAxis(planeAngle, Vector3.right) * Quaternion.AngleAxis(angleBetweenBodies, Vector3.forward)) * new Vector3(0, controlPointOffset);

                    bezierPath.SetControlPointFixed(currentNodeId, bezierPath.GetControlPoint(currentNodeId - 1) + tangentOffset);
                    // The new anchor is localPlanetPosition: a point one OrbitRadius from the
                    // destination's centre along the travel direction, tilted by planeAngle.
                    bezierPath.SetControlPointFixed(currentNodeId + 1, localPlanetPosition + tangentOffset);
                    bezierPath.SetControlPointFixed(currentNodeId + 2, localPlanetPosition);
                    Log("Tangents are " + tangentOffset);

                    // Leaves currentNodeId on that new anchor, where a following orbit or half
                    // orbit begins.
                    currentNodeId += 2;
                    
                    
                    // Record last angle
                    lastAngle = WrapAngle((lastAngle + 180.0f));
                    
                    Log("Travel ended at node: " + currentNodeId);
                    
                    currentMonth += phase.delay;
                    lastPlanetId = phasePlanetId;
                }

                // Records the curve this month starts on (for example, node 9 is curve 3). The
                // indexer overwrites when two phases land on the same month.
                if (monthToNodeId.ContainsKey(currentMonth))
                {
                    monthToNodeId[currentMonth] = currentNodeId / 3;
                }
                else
                {
                    monthToNodeId.Add(currentMonth, currentNodeId / 3);
                }

                if (phase.loopTime > 0)
                {
                    // Orbit segment
                    Valrovel.View.SolarSystemPlanetaryBodyView phaseBody = solarSystemReference.planetaryBodyViews[phasePlanetId];
                    
                    int loopTime = phase.loopTime;
                    // Example: lastAngle 90, loopTime 1 and 360 per month give 450, one full
                    // orbit.
                    float endAngle = lastAngle + (loopTime * distancePerScienceMonth);
                    
                    Log("Creating orbit segment for planet - loops: " + loopTime + " start angle: " + lastAngle + " end angle: " + endAngle);
                    Vector3[] points = CreateOrbitAround(phaseBody.transform.position, phaseBody.OrbitRadius, lastAngle,
                        endAngle);
                    for (int pointId = 0; pointId < points.Length; pointId++)
                    {
                        Vector3 planetPosition = (points[pointId] - phaseBody.transform.position);
                        bezierPath.SetControlPointFixed(currentNodeId + pointId,
                            phaseBody.transform.position + Quaternion.AngleAxis(planeAngle, Vector3.right) *
                            planetPosition
                        );
                        bezierPath.SetControlPointMode(currentNodeId + pointId, BezierControlPointMode.Free);
                    }

                    currentMonth += loopTime;
                    // points.Length - 1 leaves currentNodeId on the final anchor, so the month
                    // entry below and any later segment share it.
                    currentNodeId += points.Length - 1;
                    lastPlanetId = phasePlanetId;
                    lastAngle = WrapAngle(endAngle);
                    
                    if (monthToNodeId.ContainsKey(currentMonth))
                    {
                        monthToNodeId[currentMonth] = currentNodeId / 3;
                    }
                    else
                    {
                        monthToNodeId.Add(currentMonth, currentNodeId / 3);
                    }
                }
            }
            else
            {
                // A phase without a body only advances time.
                currentMonth += phase.delay;
            }
        }

        // Add a fadeout month
        if (fadeoutTime > 0)
        {
            // currentMonth is above every existing key here, so Add cannot collide. Example: the
            // last orbit ends at month 5 and fadeoutTime is 1, giving key 6 and missionLength 5.
            currentMonth += fadeoutTime;
            monthToNodeId.Add(currentMonth, currentNodeId/3);
            missionLength = currentMonth - fadeoutTime;
        }
        
        // BezierPath gets the month map and precomputes its node data only after every point is
        // written.
        bezierPath.MonthToNodeId = monthToNodeId;
        bezierPath.PrecalculateNodeData();

        int column = 0;
        string agencyIconName = mission.agency.IconNameSmall;
        // Column 0 gets the agency sprite tag before the name, column 1 after it, and any further
        // text gets just the name; the tags are TextMeshPro rich-text sprite markup.
        foreach (var missionPathText in missionPathTexts)
        {
            missionPathText.SetText(
                ((column == 0) ? "<sprite name=\""+ agencyIconName +"\"> " : "")
                + localisedMissionName
                + ((column == 1) ? " <sprite name=\""+ agencyIconName +"\">" : "")
            );
            column++;
        }
        
        // The icon sprite is replaced only when the agency provides one.
        if (mission.agency.TryGetSprite(out Sprite sprite))
        {
            missionPathIcon.spriteRenderer.sprite = sprite;
        }
    }

    

    /// <summary>
    /// skip jumps straight to the start of the month. A month past missionLength draws the end of
    /// the previous month without animating. Otherwise the coroutine animates from month - 1 to
    /// month, started only while the object is active, since Unity cannot start coroutines on
    /// inactive objects. Returns false once month exceeds missionLength + fadeoutTime; with length
    /// 5 and fadeout 1, month 6 returns true and month 7 false.
    /// </summary>
    public bool SetTargetMonthAndRedraw(int month, bool skip = false)
    {
        targetMonth = month;
        if (skip)
        {
            monthToDraw = month;
            localT = 0;
            RedrawStep();
        }
        else
        {
            if (month > missionLength)
            {
                monthToDraw = Mathf.Max(0, month - 1);
                localT = 1;
                RedrawStep();
            }
            else
            {
                monthToDraw = Mathf.Max(0, month - 1);
                localT = 0;
                // Stopping any running animation keeps two coroutines from stepping monthToDraw at
                // once.
                if (updatePathRoutine != null)
                {
                    StopCoroutine(updatePathRoutine);
                }
                if (gameObject.activeInHierarchy)
                {
                    updatePathRoutine = UpdatePathAlpha();
                    StartCoroutine(updatePathRoutine);
                }
            }
        }

        if (month > missionLength + fadeoutTime)
        {
            return false;
        }
        return true;
    }

    public void ForceRedraw()
    {
        RedrawStep();
    }

    /// <summary>
    /// Returns cubic Bezier control points for an arc from startAngle to endAngle, measured
    /// clockwise because the angles are negated. Anchors sit at every third index with their
    /// handles between them. There are four segments per started full turn: a 180-degree sweep
    /// gives 4 segments and 13 points, a 540-degree sweep 8 segments and 25 points.
    /// </summary>
    private Vector3[] CreateOrbitAround(Vector3 position, float orbitRadius, float startAngle = 0.0f, float endAngle = 360.0f) 
    {
        int segmentCount = 4 * (int)Mathf.Ceil((endAngle - startAngle)/360f);
        Log("Orbit start angle: " + startAngle + " end angle: " + endAngle + " points num: " + segmentCount);
        Vector3[] points = new Vector3[(segmentCount * 3) + 1];
        // 4/3 tan(theta/4) is a good approximation of desired distance of tangents from the start of arc
        float distanceBetweenSegmentPoints = (4.0f / 3.0f) * Mathf.Tan(Mathf.Deg2Rad * ((endAngle-startAngle)/2.0f)/(2.0f*segmentCount)) * ((orbitRadius)); 

        // Example: a 360-degree sweep in 4 segments spans 90 degrees per segment, so each handle
        // is 4/3·tan(22.5°) ≈ 0.552 times the radius.
        for (int pointId = 0; pointId < segmentCount + 1; pointId ++)
        {                    
            // Convert current iterator into angle
            float angleRad = -(pointId / (float) segmentCount * Mathf.Deg2Rad * (endAngle - startAngle) + Mathf.Deg2Rad * startAngle);
                    
            // Anchor k is stored at index 3k.
            int actualPointId = pointId * 3;
            // Create 3 points and 2 tangents for each segment
            points[actualPointId] = position + new Vector3(
                        Mathf.Cos(angleRad),
                        Mathf.Sin(angleRad)) * orbitRadius;

            // Once we set a vertex
            if (pointId < segmentCount * 3 + 1)
            {
                // The +90-degree direction points against the direction of travel, so the incoming
                // handle (index - 1) adds it and the outgoing handle (index + 1) subtracts it. The
                // last anchor gets no outgoing handle.
                angleRad += Mathf.PI / 2.0f;
                if(actualPointId > 0)
                {
                    points[actualPointId - 1] = points[actualPointId] + new Vector3(
                                   Mathf.Cos(angleRad),
                                   Mathf.Sin(angleRad)) * distanceBetweenSegmentPoints; 
                }
                else
                {
                    points[segmentCount * 3 -1] = points[actualPointId] + new Vector3(
                            Mathf.Cos(angleRad),
                            Mathf.Sin(angleRad)) * distanceBetweenSegmentPoints; 
                }
                if(actualPointId < segmentCount * 3 - 2)
                {
                    points[actualPointId + 1] = points[actualPointId] - new Vector3(
                            Mathf.Cos(angleRad),
                            Mathf.Sin(angleRad)) * distanceBetweenSegmentPoints; 
                }
            }
        }

        return points;
    }

    /// <summary>
    /// Writes control points 0-2: a launch point just above the start body, a handle pointing
    /// radially outward, and a handle leading onto the body's orbit at launchOrbitStartAngle. The
    /// orbit points are used only to size the path and aim that second handle; the next segment
    /// starts at index 3 from launchFinishAngle.
    /// </summary>
    private void CreateLaunchNodes(Valrovel.Data.PlanetaryBody body, ref float launchFinishAngle)
    {
        startBodyView = solarSystemReference.planetaryBodyViews[body];
        
        Vector3 bodyPosition = startBodyView.transform.position;
        // The launch point sits 5 units above the body's surface.
        float launchPointRadius = startBodyView.BodyRadius + 5.0f; 
        float bodyOrbitRadius = startBodyView.OrbitRadius;
        Log("Body pos: " + bodyPosition + " radius: " + launchPointRadius + " orbit radius: " + bodyOrbitRadius);
        
        
        Vector3 launchPosition = bodyPosition + Quaternion.AngleAxis(planeAngle, Vector3.right) *
                                 new Vector3(
                                     Mathf.Cos(-Mathf.Deg2Rad * launchAngle),
                                     Mathf.Sin(-Mathf.Deg2Rad * launchAngle)) * launchPointRadius;

        // Calculating offset (forward) from launch point
        // Generate tangent according to arc calculations
        float distanceFactor = (bodyOrbitRadius - launchPointRadius) / bodyOrbitRadius; // Draw an actual schematic of this to see why
        // Example: orbit radius 100 and launch radius 20 give a factor of 0.8, so the path joins
        // the orbit 80 degrees past launchAngle.
        float launchOrbitAngleOffset = distanceFactor * 100;
        Log("Angle offset: " + launchOrbitAngleOffset);
        float launchOrbitStartAngle = launchAngle + launchOrbitAngleOffset;
        float launchOrbitEndAngle = 180.0f;
        
        // Travel in the direction of launch
        if (launchOrbitStartAngle > launchOrbitEndAngle)
        {
            // If the joining angle is past 180, the end moves a full turn forward so the arc still
            // runs forward.
            launchOrbitEndAngle += 360.0f;
        }

        // Create a circle at that height
        Vector3[] orbitPoints = CreateOrbitAround(bodyPosition, bodyOrbitRadius, launchOrbitStartAngle, launchOrbitEndAngle);

        // Create 2 extra points
        while (bezierPath.ControlPointCount < orbitPoints.Length + 3)
        {
            bezierPath.AddCurve();
        }

        // Final curve fills space between segment points
        Vector3 launchTangentOffset = (Quaternion.AngleAxis(planeAngle, Vector3.right) *new Vector3(
                               Mathf.Cos(-Mathf.Deg2Rad * launchAngle),
                               Mathf.Sin(-Mathf.Deg2Rad * launchAngle)) *distanceFactor * launchPointRadius * 3 /
                           2);
        
        // The radial handle at index 1 has length factor × launch radius × 1.5 (for example, 0.8 ×
        // 20 × 1.5 = 24). The handle at index 2 backs off from the first orbit point, against its
        // outgoing handle, by factor × orbit radius / 3, and is then tilted by planeAngle about
        // the body centre.
        Vector3 campTangentPosition = Quaternion.AngleAxis(planeAngle, Vector3.right) * (orbitPoints[0] - (orbitPoints[1] - orbitPoints[0]).normalized * distanceFactor * bodyOrbitRadius / 3 - bodyPosition);

        Log("Body radius: " + launchPointRadius + " orbit radius: " + bodyOrbitRadius + " calc tangent pos: " + campTangentPosition);

        Log("Launch tangent offset: " + launchTangentOffset);
        
        bezierPath.SetControlPointFixed(0, launchPosition);
        bezierPath.SetControlPointFixed(1, launchPosition + launchTangentOffset);
        bezierPath.SetControlPointFixed(2, bodyPosition + campTangentPosition);

        currentNodeId += 3;
        Log("Launch ended at node " + (currentNodeId-1));
        
        // GeneratePath continues the path along the orbit from this angle.
        launchFinishAngle = WrapAngle(launchOrbitStartAngle);
    }

    /// <summary>
    /// Fills only references that are missing, so values assigned in the inspector take precedence.
    /// </summary>
    private void EnsureReferences()
    {
        if (!bezierPath)
        {
            bezierPath = GetComponent<BezierPath>();
        }

        if (!bezierRender)
        {
            bezierRender = GetComponent<BezierRender>();
        }

        if(missionPathTexts == null || missionPathTexts.Length == 0)
        {
            missionPathTexts = GetComponentsInChildren<MissionPathText>();
        }
        if(!missionPathIcon)
        {
            missionPathIcon = GetComponentInChildren<MissionPathIcon>();
        }
    }

    /// <summary>
    /// The coroutine runs on the shared coroutine singleton, so neither ClearPath's
    /// StopAllCoroutines nor deactivating this object stops it. The callback runs once the alpha
    /// reaches 0.
    /// </summary>
    public void Fade(float fadeoutTime, System.Action callback)
    {
        MonoBehaviourSingleton<CoroutineSingleton>.instance.StartCoroutine(FadePathAlpha(fadeoutTime, callback));
    }

    private IEnumerator FadePathAlpha(float fadeoutTime, System.Action callback)
    {
        float pathAlpha = bezierRender.Alpha;
        float iconAlpha = missionPathIcon.spriteRenderer.color.a;

        float t = 0f;
        while (t < 1f)
        {
            yield return null;
            // Uses unscaled time so the fade also runs while the time scale is 0. Mathf.Lerp
            // clamps t, so the final frame lands exactly on 0 alpha.
            t += Time.unscaledDeltaTime/fadeoutTime;
            bezierRender.SetAlpha(Mathf.Lerp(pathAlpha, 0f, t));
            // The icon colour is reset to white; only its alpha is animated.
            missionPathIcon.spriteRenderer.color = new Color(1f, 1f, 1f, Mathf.Lerp(iconAlpha, 0f, t));
        }
        
        callback?.Invoke();
    }

    /// <summary>
    /// Handle of the running UpdatePathAlpha, so SetTargetMonthAndRedraw can stop it; cleared when
    /// the coroutine ends.
    /// </summary>
    IEnumerator updatePathRoutine;
    // Slowly advance the missionPathIcon
    IEnumerator UpdatePathAlpha()
    {
        // Draw each month sequentially by steping a transition along the path until the next waypoint is reached
        float delta = localT;
        while (monthToDraw < targetMonth)
        {
            // delta is linear progress through a month; each month lasts
            // advanceToNextEventInterval seconds of unscaled time.
            delta += Time.unscaledDeltaTime / ScriptableObjectSingleton<Valrovel.ViewData>.instance.advanceToNextEventInterval;

            // At a month boundary past missionLength, delta stays at 1, so each following frame
            // steps another month until targetMonth. Otherwise it restarts at 0.
            if (delta >= 1)
            {
                monthToDraw++;

                if (monthToDraw > missionLength)
                {
                    delta = 1;
                }
                else
                {
                    delta = 0;
                }
            }

            // localT receives the eased value while delta stays linear.
            localT = EasingFunction.EaseInOutSine(0, 1, delta);
            RedrawStep();
            yield return null;
        }

        yield return null;
        updatePathRoutine = null;
    }

    /// <summary>
    /// Turns monthToDraw and localT into what is on screen: path alpha from GetFadeValue, a scale
    /// from the tip's depth, either the whole curve or a slice ending at the tip, and the icon's
    /// position, scale and alpha.
    /// </summary>
    void RedrawStep()
    {
        float fade = GetFadeValue();
        bool drawParks = true;

        float scale = 1f;
        // startBodyView is only set when the mission has an origin body. Without it no scaling is applied.
        float distanceOffset = startBodyView != null ? EndPoint.z - startBodyView.transform.position.z : 0f;
        if (distanceOffset > 0f)
        {
            // Example with distanceOffsetMultiplier 500: a tip 250 units further in z than the
            // start body gives scale 1 + 250 / 500 = 1.5.
            scale += distanceOffset/Mathf.Max(1, (1000f - distanceOffsetMultiplier));
        }
        // In this branch endPointT keeps its last value, so the icon and text stay at the previous
        // tip.
        if (drawFullPath || monthToDraw >= missionLength)
        {
            bezierRender.RenderPath(scale);
        }
        else
        {
            int startNode = 0;
            int endNode = 0;
            int startMonth = 0;
            int endMonth = 0;

            float startT = 0;
            float endT = 0;

            if (monthToDraw < 0)
            {
                return;
            }

            // Takes the last key at or before monthToDraw as the start and the first key after it
            // as the end.
            foreach (KeyValuePair<int, int> kvp in monthToNodeId)
            {
                if (kvp.Key <= monthToDraw)
                {
                    startNode = kvp.Value;
                    startMonth = kvp.Key;
                }

                if (kvp.Key > monthToDraw)
                {
                    endNode = kvp.Value;
                    endMonth = kvp.Key;
                    break;
                }
            }

            int monthDelta = endMonth - startMonth;
            int nodeDelta = endNode - startNode;

            Log("Displaying month " + monthToDraw + ". Delta " + monthDelta);
            
            // With no later key, endMonth stays 0; if the start month is above 0, the delta is
            // negative and fade 1 hides the path.
            if (monthDelta < 0)
            {
                Log ("Path Ended: This shouldn't be called");
                fade = 1.0f;
            }
            else
            {
                Log("Start month: " + startMonth + " End month: " + endMonth + " Month delta: " + monthDelta);
                
                Log("Start node: " + startNode + " End node: " + endNode + " Node delta: " + nodeDelta);

                // Convert into node delta
                float internalT = (monthToDraw - startMonth + localT) / (float)monthDelta;
                float internalEndT = (monthToDraw - startMonth + 1.0f + localT) / (float) monthDelta;

                Log("Internal start T: " + internalT + " Internal end T: " + internalEndT);

                Log("Global start T: " + startT + " Global end T: " + endT);
                
                // internalT is the fraction of the span between the two keys reached so far.
                // Example: keys at months 0 and 3, monthToDraw 1 and localT 0.5 give 1.5 / 3 =
                // 0.5, which is passed with the two curve indices to GetTBetween.
                endT = bezierPath.GetTBetween(internalT, startNode, endNode);
                // The slice starts pathVisibleLength back along the arc length from endT, so a
                // trailing stretch of fixed length stays visible.
                float distance = bezierPath.GetDistanceAtT(endT) - pathVisibleLength;
                float tAtDistance = bezierPath.GetTAtDistance(distance);

                if (showFullPath)
                {
                    tAtDistance = 0;
                }
                Log("Distance at " + endT + " = " + bezierPath.GetDistanceAtT(endT));
                Log("T at " + distance + " = " + tAtDistance);
                
                startT = tAtDistance; 
            }
            
            this.endPointT = endT;
            
            // Draw partial path
            bezierRender.RenderPartial(startT, endT, scale);
        }

        bezierRender.SetColor(mission.agency.GetColor());
        // Path opacity is 1 - fade.
        bezierRender.SetAlpha(1-fade);

        // update the icon

        if (missionPathIcon != null)
        {
            // Determine icon alpha - if we're coming close to the destination, start fading out
            missionPathIcon.transform.localScale = Vector3.one * scale;
            missionPathIcon.transform.position = EndPoint;

            // alpha is how far the icon has faded: it fades out across the mission's last month
            // and stays hidden from missionLength on.
            float alpha = 0;
            if (monthToDraw == missionLength - 1)
            {
                alpha = Mathf.Lerp(0, 1, localT);
            }
            else if (monthToDraw >= missionLength)
            {
                alpha = 1;
            }
            missionPathIcon.spriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - Mathf.Clamp01(alpha));
        }

        missionPathIcon.gameObject.SetActive(drawParks);
    }


    /// <summary>
    /// Returns 0 before missionLength, then 0.7 at missionLength rising by 0.3 over fadeoutTime
    /// months, blended between this month and the next by localT. Example with length 5 and fadeout
    /// 1: month 4 at localT 0.5 gives 0.35; month 5 runs from 0.7 to 1.0, so path alpha drops from
    /// 0.3 to 0.
    /// </summary>
    float GetFadeValue()
    {
        // If current month == mission length - 1 and local fade < some value - fade on current until a threshold
        // Once that threshold is reached - return current+next value to next month over the remainder of the 0-1 value
        int currentMonth = monthToDraw;
        int nextMonth = monthToDraw + 1;
        
        float currentMonthAlpha = (currentMonth >= missionLength ? 0.7f + /*0.7 almost end the mission*/
                                                            ((((float)currentMonth - (float)missionLength)/(float) fadeoutTime)*0.3f) : 0.0f);
        float nextMonthAlpha = (nextMonth >= missionLength ? 0.7f + // 0.7 almost end the mission
                                                            ((((float)nextMonth - (float)missionLength)/(float) fadeoutTime)*0.3f) : 0.0f);

        return Mathf.Lerp(currentMonthAlpha, nextMonthAlpha, localT);
    }

    /// <summary>
    /// Maps any angle into [0, 360): -30 becomes 330, and 725 becomes 5.
    /// </summary>
    float WrapAngle(float inAngle)
    {
        while (inAngle >= 360.0f) 
        {
            inAngle = inAngle - 360.0f;
        }

        while (inAngle < 0.0f)
        {
            inAngle = inAngle + 360.0f;
        }

        return inAngle;
    }

    /// <summary>
    /// Prefixes each message with currentNodeId so log lines show which control point was being
    /// written.
    /// </summary>
    public void LogWarning(object message)
    {
        if (debugMode)
        {
            Debug.LogWarning("[" + currentNodeId + "] " + message);
        }
    }

    public void Log(object message)
    {
        if (debugMode)
        {
            Debug.Log("[" + currentNodeId + "] " + message);
        }
    }

    /// <summary>
    /// delay is the template's turnDelay, added to the month count when a transfer is built;
    /// loopTime is the orbit length in months.
    /// </summary>
    private struct PhaseData
    {
        public PlanetaryBody planetaryBody;
        public int delay;
        public int loopTime;
    }
}
