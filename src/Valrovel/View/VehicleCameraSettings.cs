/*
 * Holds per-vehicle camera framing data: bounds scaling, Euler angles, offsets and rotation speeds
 * for a right-side view and a centred view, plus a collider for the vehicle's bounds.
 * RequireComponent makes Unity add a BoxCollider wherever this component is added.
 */
using UnityEngine;

namespace Valrovel.View
{
	[RequireComponent(typeof(BoxCollider))]
	public class VehicleCameraSettings : MonoBehaviour
	{
		[System.Serializable]
		public class VehicleCameraSettingsData
		{
			public float rightSideBoundsScaling = 1.5f;
			public float centeredBoundsScaling = 1.3f;

			public Vector3 rightSideEulerAngle = new Vector3(0f, -25f, 0f);
			public Vector3 centeredEulerAngle = new Vector3(0f, 0f, 0f);

			public Vector3 rightSideOffset;
			public Vector3 centeredOffset;

			public float rightSideRotationSpeed;
			public float centeredRotationSpeed;

			public Collider vehicleBoundsCollider;

			public void CopyInto(VehicleCameraSettingsData settings)
			{
				// Every field is copied into the target, including the collider reference, so both
				// objects end up pointing at the same collider.
				settings.rightSideBoundsScaling = rightSideBoundsScaling;
				settings.centeredBoundsScaling = centeredBoundsScaling;
				settings.rightSideEulerAngle = rightSideEulerAngle;
				settings.centeredEulerAngle = centeredEulerAngle;
				settings.rightSideOffset = rightSideOffset;
				settings.centeredOffset = centeredOffset;
				settings.rightSideRotationSpeed = rightSideRotationSpeed;
				settings.centeredRotationSpeed = centeredRotationSpeed;
				settings.vehicleBoundsCollider = vehicleBoundsCollider;
			}

			public void RestoreDefaults(bool isPayload)
			{
				// Every value except the collider is reset to its field default, apart from the
				// payload case.
				rightSideBoundsScaling = 1.5f;
				centeredBoundsScaling = 1.3f;

				// Payloads get a right-side angle of (15, -30, 0) instead of (0, -25, 0).
				rightSideEulerAngle = isPayload ? new Vector3(15f, -30f, 0f) : new Vector3(0f, -25f, 0f);
				centeredEulerAngle = new Vector3(0f, 0f, 0f);

				rightSideOffset = Vector3.zero;
				centeredOffset = Vector3.zero;

				rightSideRotationSpeed = 0f;
				centeredRotationSpeed = 0f;
			}
		}

		public VehicleCameraSettingsData vehicleCameraSettings;
	}
}
