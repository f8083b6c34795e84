/*
 * Inspector-serialized settings: an always-reset flag and an achievement lifetime defaulting to 5.
 */
using UnityEngine;
using Ixrevio.Multiplatform;

namespace Valrovel.View
{
	public class ValrovelAchievementsDebug : MonoBehaviour
	{
		[SerializeField] private bool alwaysResetAchievements;
		[SerializeField] private float achievementLifetime = 5f;
	}
}
