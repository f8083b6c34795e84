/*
 * Groups mission toggles under a localised title. Setup creates the toggle pool on first use,
 * frees every toggle and hides the group. AddMission then takes a toggle from the pool, fills it
 * and shows the group, so a group with no missions stays hidden.
 */
using UnityEngine;

namespace Valrovel.View
{
	public class MissionSelectSidebarGroup : ScreenElement<MissionSelectSidebarScreen>
	{
		[SerializeField]
		MissionSelectSidebarToggle toggleTemplate;
		[SerializeField]
		TextSetter titleText;

		public SimplePooler<MissionSelectSidebarToggle> MissionPooler { get; private set; }

		public void Setup(string tag)
		{
			name = titleText.text = ScriptableObjectSingleton<Localisation>.instance.Localise(tag);
			MissionPooler = MissionPooler ?? new SimplePooler<MissionSelectSidebarToggle>(toggleTemplate, transform, 0, missionToggle => {
				missionToggle.AstroInitialise(astroController, Screen);
			});
			MissionPooler.FreeAll();

			toggleTemplate.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}

		public MissionSelectSidebarToggle AddMission(Mission mission)
		{
			var toggle = MissionPooler.Get();
			toggle.SetMission(mission);
			gameObject.SetActive(true);
			return toggle;
		}
	}
}
