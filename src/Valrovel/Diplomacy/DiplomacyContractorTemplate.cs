/*
 * Holds the AutoLocalise component that shows a diplomacy contractor's name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Diplomacy
{
    public class DiplomacyContractorTemplate : MonoBehaviour
    {
        public AutoLocalise contractorName;
    }
}
