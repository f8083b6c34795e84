using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Valrovel.View.Cinematics
{
    /// <summary>
    /// Specification of a single cinematic that can be played. Used by the CinematicPlayer.PlaySequence to assist in resolving which cinematics to actually play, given a sequence of requests.
    /// Metadata about the cinematic
    /// </summary>
    public class CinematicSetup : ScriptableObject
    {
        /// <summary>
        /// Enumerator defining the context that this cinematic is essential a request for. 
        /// Maps to CinematicBinding.Type. Enforced when used through CinematicPlayer.PlaySequence, so don't get confused if this differs.
        /// </summary>
        public enum ECategory
        {
            None,
            
            Generic,
            
            /// <summary>
            /// Place of launch of your agency. Maps to Cinematic.Type.Base
            /// </summary>
            Launch,
            
            /// <summary>
            /// Invoked on visiting another planet's airport. Maps to Cinematic.Type.Landing
            /// </summary>
            Landing,
            
            ApproachNear,
            
            ApproachFlyby,
            
            /// <summary>
            /// Invoked when reaching the approach to a planet. Maps to Cinematic.Type.Approach
            /// </summary>
            ApproachFar,
            
            /// <summary>
            /// Unused leftover. Previously used to play ascent cinematics after the launch sequence. Maps to Cinematic.Type.Ascent.
            /// </summary>
            Ascent,
            
            /// <summary>
            /// Unused leftover. Previously used to play after-success of launch sequence. Maps to Cinematic.Type.Success
            /// </summary>
            Success,
            
            /// <summary>
            /// Unused leftover. Previously used to play after-failure of launch sequence. Maps to Cinematic.Type.Failure
            /// </summary>
            Failure,

            /// <summary>
            /// Used to mark a mission as completed. Maps to Cinematic.Type.FlagPlanting
            /// </summary>
            FlagPlanting,
        }
        
        /// <summary>
        /// The data used to actually specify which cinematic type we are playing. This indicates to the View which cinematic prefab asset we should load and
        /// instantiate for binding. We match up this cinematic view spec with actual logical events using the ECategory to identify which cinematic should be
        /// played during which game action.
        /// </summary>
        [SerializeField] private CinematicBinding.Type type;
        
        /// <summary>
        /// The popup reads its options and labels from the two private methods named here, so
        /// renaming them breaks the inspector.
        /// </summary>
        [Popup("GetCinematicScenePaths", "ScenePathToName")]
        [Label("Scene Name")]
        [SerializeField] private string scenePath;
        
        [SerializeField] private ECategory category;
        [SerializeField] private string suffix;

        [SerializeField] private bool isPriority;
        [SerializeField] private bool hideUi = true;
        [SerializeField] private bool useBlackout = true;

        [SerializeField] private bool useAdditiveSceneLoading;
        
        [SerializeField] private bool setInactiveOnFinish=true;
        
        [SerializeField] private bool forceDeployPayloads;

        [UnityEngine.HideInInspector]
        [SerializeField] private CinematicValidator[] validators;
        
        
        /// <summary>
        /// We route the key on the InlineSceneLoader component using the ECategory to lookup the CinematicSetup info used to select which cinematic to show. 
        /// </summary>
        public string SceneName => ScenePathToName(scenePath);

        public string ScenePath => scenePath;

        public ECategory Category => category;

        public CinematicBinding.Type Type => type;

        public bool IsPriority => isPriority;
        public bool HideUI => hideUi;
        public bool UseBlackout => useBlackout;
        public bool UseAdditiveSceneLoading => useAdditiveSceneLoading;
        public bool SetInactiveOnFinish => setInactiveOnFinish;
        public bool ForceDeployPayloads => forceDeployPayloads;

        public IEnumerable<CinematicValidator> Validators => validators;

        private string ScenePathToName(string scenePath)
        {
            // Strips folder and extension, e.g. "Scenes/Landing.unity" gives "Landing".
            return Path.GetFileNameWithoutExtension(scenePath);
        }

        private IEnumerable<string> GetCinematicScenePaths()
        {
            return CinematicSetupCreator.CinematicScenePaths;
        }

        /// <summary>
        /// Given the context we're trying to resolve for, and given a cinematic data describing the mission + game context, is this cinematic setup valid ?
        /// I.e Are we trying to play this cinematic a valid prefab to use for some context ?
        /// </summary>
        public bool IsCinematicValid(ECategory category, CinematicData cinematicData)
        {
            // The category must match exactly before any validator runs, so a setup only ever
            // answers requests for its own category.
            if (this.category != category)
                return false;
            
            // Every validator must pass, so an empty array accepts any data in this category; a
            // null array would throw here.
            foreach (var validator in validators)
            {
                if (!validator.Validate(cinematicData))
                    return false;
            }

            return true;
        }
        
        public override string ToString()
        {
            // Output is the binding type followed by the suffix, e.g. type Landing with suffix
            // "Solo" gives "LandingSolo".
            return $"{type}{(!string.IsNullOrEmpty (suffix)?suffix:string.Empty)}";
        }
    }
}
