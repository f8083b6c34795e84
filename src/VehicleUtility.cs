/*
 * Picks connector and fairing parts for rocket stages and positions stacked stage views in the
 * scene. GetConnector and RefreshConnections both rely on IsConnectorValid, so a connector is
 * requested or placed only when adjacent radii differ by at least 10%. FairingSpecialCase maps
 * stage names or part ids to fixed fairing ids. RefreshConnections works bottom to top: booster,
 * optional lower connector, upper stage, fairing scaling, optional upper connector, fairing, then
 * a ring of supplementary parts. VehicleBuilder holds Inspector choices and turns them into a
 * Vehicle.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public static class VehicleUtility
{
    private const string Connector_01   = "Connector_01";    
    private const string Connector_02   = "Connector_02";
    private const string Connector_03   = "Connector_03_Saturn";
    private const string Connector_04   = "Connector_04_Linear";
    private const string Saturn_05      = "Saturn5";
    private const string L3             = "Upper_L3";
    private const string Titan2         = "Upper_Titan2";
    private const string Yenisei1       = "Upper_Yenisei1";
    private const string Yenisei2       = "Upper_Yenisei2";
    private const string Yenisei3       = "Upper_Yenisei3";

    private const string N1_fair        = "Fairing_N1";   
    private const string Titan2_fair    = "Fairing_Titan2";
    private const string Yenisei_fair  = "Fairing_Yenisei";

    private const float RadiusToScaleMultiplier = 4f;

    /// <summary>
    /// Radius difference below which two stages count as the same width; 2.0 against 4.5 differs by
    /// 2.5, so it is not treated as equal.
    /// </summary>
    private const float DiameterEpsilon = float.Epsilon;

    /// <summary>
    /// Used twice in the same step: to average two radii and to halve the resulting diameter when
    /// setting connector height.
    /// </summary>
    private const float ConnectionHeightMultiplier = 0.5f;
    
    /// <summary>
    /// Requests the matching connector part through the callback, or passes null right away when
    /// the radii are too close to need one.
    /// </summary>
    public static void GetConnector(Valrovel.View.ModuleView bottom, Valrovel.View.ModuleView top, Action<Valrovel.View.ModuleView> callback)
    {
        if (!IsConnectorValid(bottom, top))
        {
            callback(null);
            return;
        }

        // A Saturn5 stage on either side takes precedence over the radius comparison.
        if (bottom.name.Contains(Saturn_05) || top.name.Contains(Saturn_05))
        {
            Valrovel.DataUtility.GetVehiclePartView(Connector_03, callback);
            return;
        }

        if (Mathf.Abs(bottom.top.radius - top.bottom.radius) < DiameterEpsilon)
        {
            Valrovel.DataUtility.GetVehiclePartView(Connector_04, callback);
            return;
        }

        // A wider top stage gets Connector_02; a narrower one falls to Connector_04.
        if (top.bottom.radius > bottom.top.radius)
        {
            Valrovel.DataUtility.GetVehiclePartView(Connector_02, callback);
        }
        else
        {
            Valrovel.DataUtility.GetVehiclePartView(Connector_04, callback);
        }
    }

    /// <summary>
    /// Returns a fairing id for special stages, or an empty string when none applies. Checks run in
    /// order: crewed L3, then Titan2, then the Yenisei variants. Each check matches either the
    /// view's name or the part id.
    /// </summary>
    public static string FairingSpecialCase(Valrovel.View.ModuleView bottom = null, string partID = null, Valrovel.Data.MissionTemplate mission = null)
    {
        //L3 and minCrew > 0
        if(mission != null && mission.minCrew > 0){
            //This is a crude way to cehck but as all of them are using the same Module we need this sort of crude way of checking.
            if((bottom && bottom.name.Contains(L3)) || (!string.IsNullOrEmpty(partID) && partID.Contains(L3))){
                return N1_fair;
            }
        }
        if ((bottom && bottom.name.Contains(Titan2)) || (!string.IsNullOrEmpty(partID) && partID.Contains(Titan2)) ) {
            return Titan2_fair;
        }

        if ((bottom && bottom.name.Contains(Yenisei1)) || (bottom && bottom.name.Contains(Yenisei2)) || (bottom && bottom.name.Contains(Yenisei3))
            || (!string.IsNullOrEmpty(partID) && partID.Contains(Yenisei1)) || (!string.IsNullOrEmpty(partID) && partID.Contains(Yenisei2)) || (!string.IsNullOrEmpty(partID) && partID.Contains(Yenisei3))
        ) {
            return Yenisei_fair;
        } 

        return string.Empty;
    }

    public static bool IsConnectorValid(Valrovel.View.ModuleView bottom, Valrovel.View.ModuleView top)
    {
        // Compares the ratio of the radii, not their difference. For example, 2 against 2.1 gives
        // |0.952 - 1| = 0.048, which is below 0.1 and needs no connector; 2 against 3 gives 0.333,
        // which needs one.
        return Mathf.Abs((bottom.top.radius / top.bottom.radius) - 1f) >= 0.1f;
    }


    public static void RefreshConnections(Valrovel.View.ModuleView booster, 
        Valrovel.View.ModuleView upper, 
        Valrovel.View.ModuleView fairing,
        Valrovel.View.ModuleView connectorBottom = null, 
        Valrovel.View.ModuleView connectorTop = null,
        Valrovel.View.ModuleView[] supplementary = null)
    {
        // Reset scales
        booster.transform.localScale = upper.transform.localScale = fairing.transform.localScale = Vector3.one;

        // Setup connectors and modules
        if (connectorBottom && IsConnectorValid(booster, upper))
        {
            // Scale is reset first so the anchor's local position can be subtracted directly to
            // place the connector's bottom on the booster's top.
            connectorBottom.transform.localScale = Vector3.one;
            connectorBottom.transform.position = booster.top.transform.position - connectorBottom.bottom.transform.localPosition;
            connectorBottom.bottom.transform.localScale = Vector3.one * booster.top.radius * RadiusToScaleMultiplier;

            var averageRadius = (booster.top.radius + upper.bottom.radius) * ConnectionHeightMultiplier;
            var averageDiameter = averageRadius * RadiusToScaleMultiplier;
            // For example, a booster top radius of 2 and an upper bottom radius of 3 average to
            // 2.5. That gives a diameter of 10, so the top anchor is raised 5 units.
            connectorBottom.top.transform.localPosition = connectorBottom.bottom.transform.localPosition + Vector3.up * averageDiameter * ConnectionHeightMultiplier;
            upper.transform.position = connectorBottom.top.transform.position;
            connectorBottom.top.transform.localScale = Vector3.one * upper.bottom.radius * RadiusToScaleMultiplier;
        }
        else
        {
            // Without a connector, the upper stage is placed so its bottom anchor sits exactly on
            // the booster's top anchor.
            upper.transform.position = booster.top.transform.position - upper.bottom.transform.localPosition;
        }

        // Force fairing to match upper stage
        var fairingRadius = fairing.bottom.radius;
        // Only the default fairing is rescaled. For example, a bottom radius of 1 under an upper
        // top radius of 2 gives a scale of 2. fairingRadius is updated before the connector is
        // sized with it.
        if (fairing.name.ToLowerInvariant().Contains("fairing_default"))
        {
            var scale = upper.top.radius / fairingRadius;
            fairing.transform.localScale = Vector3.one * scale;
            fairingRadius *= scale;
        }

        if (connectorTop && IsConnectorValid(upper, fairing))
        {
            connectorTop.transform.localScale = Vector3.one;
            connectorTop.transform.position = upper.top.transform.position - connectorTop.bottom.transform.localPosition;
            connectorTop.bottom.transform.localScale = Vector3.one * upper.top.radius * RadiusToScaleMultiplier;

            var averageRadius = (upper.top.radius + fairingRadius) * ConnectionHeightMultiplier;
            var averageDiameter = averageRadius * RadiusToScaleMultiplier;
            connectorTop.top.transform.localPosition = connectorTop.bottom.transform.localPosition + Vector3.up * averageDiameter * ConnectionHeightMultiplier;
            fairing.transform.position = connectorTop.top.transform.position;
            connectorTop.top.transform.localScale = Vector3.one * fairingRadius * RadiusToScaleMultiplier;
        }
        else
        {
            fairing.transform.position = upper.top.transform.position - fairing.bottom.transform.localPosition;
        }

        if (supplementary != null && supplementary.Length > 0)
        {
            // The ring radius uses the wider end of the booster, minus the offset taken from the
            // first supplementary part only.
            var boosterRadius = Mathf.Max(booster.bottom.radius, booster.top.radius);
            boosterRadius -= supplementary[0].supplementaryRadiusOffset;
            var boosterPosition = booster.transform.position;

            var supplyCount = supplementary.Length;
            for (int i = 0; i < supplyCount; i++)
            {
                // Spaces parts evenly around the booster; with 4 parts the angles are 0, 90, 180
                // and 270 degrees.
                var angle = (float)i * 2 * Mathf.PI / supplyCount;
                var offsetX = Mathf.Cos(angle) * boosterRadius;
                var offsetZ = Mathf.Sin(angle) * boosterRadius;

                var supplyTransform = supplementary[i].transform;
                // Parenting makes the position and rotation relative to the booster.
                supplyTransform.SetParent(booster.transform);
                supplyTransform.localPosition = new Vector3(offsetX, 0f, offsetZ);
                // The y component is dropped so each part turns toward the booster's axis without
                // tilting.
                var lookDirection = Vector3.zero - supplyTransform.localPosition;
                lookDirection.y = 0f;
                supplyTransform.localRotation = Quaternion.LookRotation(lookDirection);
            }
        }
    }

	/// <summary>
	/// Inspector configuration for building a Vehicle, either as a single rocket part or as an
	/// upper stage, booster and optional supplementary parts.
	/// </summary>
	[Serializable]
	public class VehicleBuilder
	{
		[SerializeField]
		private bool isSingular;

		/// <summary>
		/// The Popup attributes name the id-listing methods below by string, so those method names
		/// must stay in step with them.
		/// </summary>
		[ShowIf("isSingular", order = 0)]
        [Popup("GetSingular", null, false, order = 1)]
		[SerializeField]
		private string singular;

		[HideIf("isSingular", order = 0)]
	    [Popup("GetUppers", null, false, order = 1)]
		[SerializeField]
		private string upper;

        [HideIf("isSingular", order = 0)]
        [Popup("GetBoosters", null, false, order = 1)]
		[SerializeField]
		private string booster;

        [HideIf("isSingular", order = 0)]
        [Popup("GetSupplementary", null, true, order = 1)]
		[SerializeField]
		private string supplementary;

        /// <summary>
        /// This field is editable only while a supplementary id is chosen.
        /// </summary>
        [HideIf("isSingular", order = 0)]
		[EnableIf("UseSupplementary", order = 1)]
		[SerializeField]
		private int supplementaryCount;

        public bool UseSupplementary
        {
            get
            {
                return !string.IsNullOrEmpty(supplementary);
            }
        }

        private IEnumerable<string> GetSingular()
        {
            return Valrovel.DataUtility.GetVehiclePartIds(Valrovel.Data.VehiclePart.Type.Rocket);
        }

        private IEnumerable<string> GetBoosters()
        {
            return Valrovel.DataUtility.GetVehiclePartIds(Valrovel.Data.VehiclePart.Type.Booster);
        }

        private IEnumerable<string> GetUppers()
        {
            return Valrovel.DataUtility.GetVehiclePartIds(Valrovel.Data.VehiclePart.Type.Upper);
        }

        private IEnumerable<string> GetSupplementary()
        {
            return Valrovel.DataUtility.GetVehiclePartIds(Valrovel.Data.VehiclePart.Type.Supplementary);
        }

		public Valrovel.Vehicle Create()
		{
			if (isSingular)
			{
				// In singular mode, the chosen rocket id goes into the booster slot and the upper
				// slot is left unset.
				return new Valrovel.Vehicle
				{
					localisedName = ScriptableObjectSingleton<Valrovel.ViewData>.instance.GenerateRandomVehicleName(null),
					customName = null,
                    guid = Guid.NewGuid().ToString(),
					booster = Valrovel.DataUtility.GetVehiclePart(singular)
				};
			}

			// Each call creates a new GUID and a random name. The count is zeroed when no
			// supplementary part is chosen, so any leftover Inspector value is ignored.
			return new Valrovel.Vehicle
			{
				localisedName = ScriptableObjectSingleton<Valrovel.ViewData>.instance.GenerateRandomVehicleName(null),
				customName = null,
                guid = Guid.NewGuid().ToString(),
				upper = Valrovel.DataUtility.GetVehiclePart(upper),
				booster = Valrovel.DataUtility.GetVehiclePart(booster),
				supplementary = UseSupplementary ? Valrovel.DataUtility.GetVehiclePart(supplementary) : null,
				supplementaryCount = UseSupplementary ? supplementaryCount : 0,
			};
		}
	}
}
