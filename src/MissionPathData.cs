using System;
using UnityEngine;

/// <summary>
/// Scene-wide lookup for authored body positions and phases. It is found lazily on first access.
/// </summary>
public class MissionPathData : MonoBehaviour
{
    private static MissionPathData _instance;

    public static MissionPathData instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MissionPathData>();
            }

            return _instance;
        }
    }
    
    // All draw positions relative to each other
    [Serializable]
    public struct BodyData
    {
        public int Id;
        
        //In local navigation
        public Vector3 Position;
        
        public float Radius;
        public float OrbitRadius;
        
        /// <summary>
        /// Equality ignores Id, so two bodies at the same position and size compare equal.
        /// </summary>
        public static bool operator ==(BodyData a, BodyData b)
        {
            return a.Position == b.Position && a.Radius == b.Radius && a.OrbitRadius == b.OrbitRadius;
        }

        public static bool operator !=(BodyData a, BodyData b)
        {
            return !(a == b);
        }
    }
    
    //BodyData should be able to convert into Vector3 Position given PlanetaryBody.Id
    public BodyData[] bodies;

    [Serializable]
    public struct MissionPhase
    {
        public int PlanetId; // Which data.planets to travel to
        public int Delay; // Amount of r&d before travel to this data.planets
        public int RewardTime; // Delay - how long to r&d reward
    }
    
    public MissionPhase[] phases;

}
