/*
 * References for a mission prototype selector button and its localised and plain text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Missions
{
    public class HUDMissionPrototypeSelector : MonoBehaviour
    {
        public AutoLocalise buttonAutoLocalise;
        public TextSetter buttonTextSetter;
        public Button button;

    }
}
