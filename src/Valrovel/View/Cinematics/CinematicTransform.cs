/*
 * Applies serialized local position, Euler rotation in degrees and scale to this object's
 * transform when executed; scale defaults to one, so an unedited component leaves the size
 * unchanged.
 */
using Valrovel.View;
using Valrovel.View.MissionGameplay;
using UnityEngine;
using UnityEngine.Playables;

namespace Valrovel.View.Cinematics
{
	public class CinematicTransform : CinematicComponent
	{
		[SerializeField]
		private Vector3 localScale = Vector3.one;
		[SerializeField]
		private Vector3 localPosition;
		[SerializeField]
		private Vector3 localRotation;

		public override void Execute()
		{
			transform.localPosition = localPosition;
			transform.localRotation = Quaternion.Euler(localRotation);
			transform.localScale = localScale;
		}
	}
}
