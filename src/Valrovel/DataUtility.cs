/*
 * Looks up game content: id lists come straight from the GameDataLoader singleton's game data,
 * while ModuleView lookups go through a private static repository that is filled lazily.
 * Initialise builds that repository: in play mode it waits for Bundles.OnLoaded to copy the loaded
 * modules in, and in edit mode it loads them from two Resources folders. The ModuleView getters
 * call Initialise themselves when the repository is absent. The single-item getters answer through
 * a callback so that play mode can hand the lookup to Bundles.GetModule.
 */
using Valrovel.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel
{
	/// <summary>
	/// Utilities to access the data of prefabs and data objects.
	/// </summary>
	public class DataUtility
	{
		/// <summary>
		/// Get the mission templates.
		/// </summary>
		public static IEnumerable<string> GetMissionTemplateIds()
		{
			// Each id enumerator is lazy, so the singleton is read only when the caller starts
			// iterating, not when the method is called.
			foreach (var part in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.missionTemplates)
			{
				yield return part.id;
			}
		}

		public static IEnumerable<string> GetMilestoneIds()
		{
			foreach (var part in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.milestones)
			{
				yield return part.id;
			}
		}

		public static IEnumerable<string> GetPayloadIds()
		{
			foreach (var part in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.payloads)
			{
				yield return part.id;
			}
		}

		public static IEnumerable<string> GetModuleIds()
		{
			foreach (var part in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.modules)
			{
				yield return part.id;
			}
		}

		public static IEnumerable<string> GetBuildingIds()
		{
			foreach (var part in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.blueprints)
			{
				yield return part.id;
			}
		}

		public static IEnumerable<string> GetResearchIds()
		{
			foreach (var part in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.researchRework)
			{
				yield return part.id;
			}
		}

        public static IEnumerable<string> GetMissionBackgroundIds()
        { 
            return MissionGameplayBackgroundController.GetBackgroundIds();
        }


        public static IEnumerable<string> GetVehiclePartViewIds(ModuleView.EType type = ModuleView.EType.None)
		{
			foreach (var part in GetVehiclePartsView(type))
			{
				// Yields the asset's object name, which is also the key that the single-item
				// lookups match against.
				yield return part.name;
			}
		}

		public static void GetVehiclePartView(string id, Action<ModuleView> callback)
		{
			// In play mode Bundles does the lookup and invokes the callback itself; in edit mode
			// the callback runs before this method returns.
			if(Application.isPlaying)
			{
				View.Bundles.instance.GetModule(id, callback);
			}
			else
			{
				// If the preload has not happened yet, the repository is initialised first.
				if (instance == null || instance.vehiclePartsView == null)
				{
					Initialise();
				}
				// Names are compared lower-cased on both sides, so case differences still match;
				// when nothing matches, the callback receives null.
				callback(instance.vehiclePartsView.FirstOrDefault(x => x.name.ToLowerInvariant() == id.ToLowerInvariant()));
			}
        }

        public static IEnumerable<ModuleView> GetVehiclePartsView(ModuleView.EType type = ModuleView.EType.None, Func<ModuleView, bool> predicate = null)
		{
			if(instance == null || instance.vehiclePartsView == null)
			{
				// Because this is an iterator, the check runs on the first MoveNext rather than at
				// the call.
				Initialise();
			}
			
			// Like GetCinematicAssets, nothing is returned in play mode before the
			// bundles have loaded.
			if (instance.vehiclePartsView == null)
			{
				yield break;
			}
			foreach (var part in instance.vehiclePartsView)
			{
				// EType.None turns off the type filter and a null predicate accepts every part; a
				// part is yielded only if both pass.
				if (type == ModuleView.EType.None || part.HasType(type))
				{
					if (predicate == null || predicate(part))
					{
						yield return part;
					}
				}
			}
		}

		public static IEnumerable<string> GetVehiclePartIds(Data.VehiclePart.Type type = Data.VehiclePart.Type.None)
		{
			foreach (var part in GetVehicleParts(type))
			{
				yield return part.id;
			}
		}

		public static Data.VehiclePart GetVehiclePart(string id)
		{
			// Unlike the ModuleView lookups, this id match is exact and case-sensitive, and a
			// missing id gives null.
			return GetVehicleParts().FirstOrDefault(x => x.id == id);
		}

		public static IEnumerable<Data.VehiclePart> GetVehicleParts(Data.VehiclePart.Type type = Data.VehiclePart.Type.None, Func<Data.VehiclePart, bool> predicate = null)
		{
			foreach (var part in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.vehicleParts)
			{
				// Data.VehiclePart.Type.None means no type filter; otherwise the part's type must
				// equal the requested one exactly.
				if (type == Data.VehiclePart.Type.None || part.type == type)
				{
					if (predicate == null || predicate(part))
					{
						yield return part;
					}
				}
			}
		}

		public static IEnumerable<string> GetCinematicAssetIds(ModuleView.EType type = ModuleView.EType.None)
		{
			foreach (var part in GetCinematicAssets(type))
			{
				yield return part.name;
			}
		}

		public static void GetCinematicAsset(string id, Action<ModuleView> callback)
		{
			if (Application.isPlaying)
			{
				View.Bundles.instance.GetModule(id, callback);
			}
			else
			{
				if (instance == null || instance.cinematicAssets == null)
				{
					Initialise();
				}
				callback(instance.cinematicAssets.FirstOrDefault(x => x.name.ToLowerInvariant() == id.ToLowerInvariant()));
			}
		}

		public static IEnumerable<ModuleView> GetCinematicAssets(ModuleView.EType type = ModuleView.EType.None, Func<ModuleView, bool> predicate = null)
		{
			if (instance == null || instance.cinematicAssets == null)
			{
				Initialise();
			}
			
			if(instance.cinematicAssets != null)
			{
				foreach (var part in instance.cinematicAssets)
				{
					if (type == ModuleView.EType.None || part.HasType(type))
					{
						if (predicate == null || predicate(part))
						{
							yield return part;
						}
					}
				}
			}
		}

		public static IEnumerable<string> GetMissionEventIds()
		{
			foreach (var part in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.missionEvents)
			{
				yield return part.name;
			}
		}

		#region Repositories
		/// <summary>
		/// Shared repository, null until Initialise runs; in play mode its arrays stay null until
		/// the bundles report they have loaded.
		/// </summary>
		private static DataUtility instance;
		private View.ModuleView[] vehiclePartsView;
        private View.ModuleView[] cinematicAssets;

        [RuntimeInitializeOnLoadMethod]
        static void Initialise()
        {
            instance = new DataUtility();

            // Note, that accessing the instance here means loaded instances make assets instantiate false instances.
            if (Application.isPlaying)
            {
                Bundles.OnLoaded += () => 
                { 
                    // Both arrays receive the same set of loaded modules, so in play mode
                    // cinematic and vehicle-part queries see identical assets; only edit mode
                    // keeps them apart.
                    instance.vehiclePartsView = Bundles.instance.modules.Values.ToArray();
                    instance.cinematicAssets = Bundles.instance.modules.Values.ToArray();
                };
            }
            else
            {
                // LoadAll returns an empty array when the folder has nothing, so in edit mode the
                // arrays are not left null.
                instance.vehiclePartsView = Resources.LoadAll<View.ModuleView>("Mission Vehicle Assets");
                instance.cinematicAssets = Resources.LoadAll<View.ModuleView>("Cinematic Assets");
            }
        }
		#endregion
	}
}
