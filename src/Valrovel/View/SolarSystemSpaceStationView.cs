/*
 * Shows the station model for an installation as a selectable object. SetSpaceStation asks the
 * installation for the asset name that matches the agency's type and returns early if that name is
 * already shown. Otherwise RetrieveStation loads the low-poly prefab, instantiates it under
 * stationParent, and hands its renderers to the base class. The callback then scales the model,
 * rebuilds the bounds and, once the view is active, sets the animator's Deployed flag. cachedId is
 * cleared after each history event, so the next call reloads the model even if the name has not
 * changed.
 */
using System;
using UnityEngine;

namespace Valrovel.View
{
	public class SolarSystemSpaceStationView : SolarSystemSelectableView
	{
		#region Fields and Properties

	    [Space]
        public Transform stationParent;

		#endregion

        #region MonoBehaviour Implementation

        string cachedId;

        public override void Initialise(Controller astroController)
        {
            base.Initialise(astroController);

            // Each call to Initialise adds one more handler to this event.
            Host.onAfterHistory += () =>
            {
                cachedId = null;
            };
        }

        #endregion

        #region Methods

        public void SetSpaceStation(Simulation sim, Agency agency, string installationId)
        {
            string id = sim.GetInstallation(installationId).StationAsset(agency.type);

            if (cachedId == id) return;

            // Set before the load finishes, so repeated calls with the same name during a pending
            // load are ignored even if that load returns no prefab.
            cachedId = id;
            RetrieveStation(id, station =>
            {
                if (station == null) return;

                // The model is scaled before the box is rebuilt, so the box reflects the reduced
                // size.
                station.transform.localScale = Vector3.one * 0.3f;
                RefreshBounds();

                Animator animator = station.GetComponent<Animator>();
                if (animator != null)
                {
                    // Delay animator init until this view is active (for performance)
                    MonoBehaviourSingleton<CoroutineSingleton>.instance.DelayWhile(() => !gameObject.activeInHierarchy, () =>
                    {
                        animator.SetBool("Deployed", true);
                    });
                }
            });
        }

		public void RetrieveStation(string id, Action<GameObject> callback)
		{
            // A null name becomes empty, so the request is for "_LowPoly"; a name such as "X"
            // becomes "X_LowPoly".
            if (id == null) id = string.Empty;
            id += "_LowPoly";
            MonoBehaviourSingleton<Bundles>.instance.GetStation(id, prefab =>
            {
                if (prefab == null)
                {
                    callback(null);
                    return;
                }

                // The instance is placed at the parent's origin. SetRenderers then destroys the
                // previous station's renderer objects, so only the new model feeds the bounds.
                GameObject station = Instantiate(prefab, stationParent);
                station.transform.localPosition = Vector3.zero;

                SetRenderers(station.GetComponentsInChildren<Renderer>());

                callback(station);
            });
        }

		#endregion
	}
}
