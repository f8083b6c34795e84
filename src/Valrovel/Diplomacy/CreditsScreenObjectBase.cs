/*
 * Empty base type that the credits spacer and text entries derive from.
 */
using UnityEngine;

namespace Valrovel.Diplomacy
{
    public class CreditsScreenObjectBase : MonoBehaviour
    {

    }
}
