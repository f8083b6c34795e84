/*
 * Unity ScriptableObject asset holding a single Scenario value.
 */
using UnityEngine;
using static Valrovel.Data;
namespace Valrovel
{
    public class ScenarioAsset : ScriptableObject
    {
        public Scenario scenario;
    }
}
