using UnityEngine;

namespace ValraTix
{
	/// <summary>
	/// Passes the latest contact point and a decaying timer to the shield shader.
	/// </summary>
	public class ForceShieldImpactDetection : MonoBehaviour {

		private float hitTime = 0;
		private Material mat;

		void Start () {
			//getting our material
			mat = GetComponent<Renderer>().material;
		}

		void Update () {
			//making sure we are the right timer so we don't use extra performance
			if(hitTime > 0)
			{
				// The timer is in milliseconds, so 500 fades to 0 over half a second.
				hitTime -= Time.deltaTime * 1000;
				if(hitTime < 0)
				{
					hitTime = 0;
				}

				mat.SetFloat("_HitTime",hitTime);
			}
		}

		void OnCollisionEnter(Collision collision) {
	    	// Each contact overwrites the previous one, so only the last contact's position is
	    	// kept.
	    	foreach (ContactPoint contact in collision.contacts) {
				//setting the position/time
				mat.SetVector("_HitPosition",transform.InverseTransformPoint(contact.point));
				hitTime = 500;
				mat.SetFloat("_HitTime",hitTime);
	    	}
		}
	}
}
