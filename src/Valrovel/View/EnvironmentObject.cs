/*
 * Scene view of a Data.Environment: GetData labels the data with the GameObject's name, SetData
 * replaces it (null or wrong type gives a fresh one), and Initialise copies its position and
 * rotation onto the local transform.
 */
using UnityEngine;

namespace Valrovel.View
{
	public class EnvironmentObject : BaseObject
	{
		public Data.Environment environment;

		public GameObject terrain;
		public GameObject terrainImpostor;
		public GameObject waterPlane;
		public GameObject waterPlane2;

		public override IBaseData GetData()
		{
			environment.id = name;
			return environment;
		}

		public override void SetData(IBaseData data)
		{
			environment = data as Data.Environment ?? new Data.Environment();
		}

		private void Awake() { }

		public override void Initialise()
		{
			base.Initialise();

			transform.localPosition = environment.position;
			transform.localEulerAngles = environment.rotation;
		}
	}
}
