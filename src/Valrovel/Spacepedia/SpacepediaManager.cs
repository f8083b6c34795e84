/*
 * Singleton ScriptableObject asset, creatable from the Singletons asset menu, holding the array of
 * Spacepedia article definitions.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Valrovel.Spacepedia
{
	[CreateAssetMenu(fileName = "Spacepedia", menuName = "Singletons/Spacepedia", order = 1)]
	public class SpacepediaManager : ScriptableObjectSingleton<SpacepediaManager>
	{
		[SpacepediaDataAttribute("SpacepediaData")]
		public Article[] Articles;
	}
}
