/*
 * A single training choice in the training screen's list. Initialise hooks the toggle so that
 * turning it on calls the screen's SelectTraining. Setup binds the training, sets its icon and
 * hides both status icons.
 */
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;

namespace Valrovel.View
{
	public class MissionTrainingScreenToggle : MonoBehaviour
	{
		[SerializeField]
		private Toggle toggle;
		[SerializeField]
		private Image trainingIcon;
		[SerializeField]
		private Image lockedIcon;
		[SerializeField]
		private Image boostedIcon;
		
		private MissionTrainingScreen missionTrainingOverlay;
		
		public MissionTraining MissionTraining { get; private set; }
		
		public void Initialise()
		{
			toggle.onValueChanged.AddListener(isOn =>
			{
				if(isOn)
				{
					SetTraining();
				}
			});
		}
		
		public void Setup(MissionTrainingScreen missionTrainingOverlay, MissionTraining missionTraining)
		{
			this.missionTrainingOverlay = missionTrainingOverlay;

			MissionTraining = missionTraining;
			
			trainingIcon.sprite = ViewData.GetMissionTrainingSprite(missionTraining.type);
			
			boostedIcon.gameObject.SetActive(false);
			lockedIcon.gameObject.SetActive(false);
		}

		/// <summary>
		/// A toggle that is already on raises no value change when set on again, so in that case
		/// the training is applied directly.
		/// </summary>
		public void Select()
		{
			if(toggle.isOn)
			{
				SetTraining();
			}
			else
			{
				toggle.SelectAndSetOn();
			}
		}
		
		private void SetTraining()
		{
			missionTrainingOverlay.SelectTraining(MissionTraining);	
		}
	}
}
