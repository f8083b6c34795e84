/*
 * Wraps one localised text so callers can set its named variables, such as months or value.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class MissionPlanOverviewInfoElement : MonoBehaviour
    {
        [SerializeField] private AutoLocalise text;

        public void SetVariables(params object[] variables)
        {
            text.variables.Set(variables);
        }
    }
}
