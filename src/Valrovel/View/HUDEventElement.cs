/*
 * Fills one row of the upcoming-events list from a game event and the current turn, showing its
 * localised text, its icon and how many turns remain.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.Control;

namespace Valrovel.View
{
    public class HUDEventElement : MonoBehaviour
    {
        [SerializeField]
        private AutoLocalise eventText;
        [SerializeField]
        private TextSetter turnsUntil;
        [SerializeField]
        private GameObject highlight;
        [SerializeField]
        private Image icon;

        public void Set(GameEventLog.GameEvent @event, int universeTurn)
        {
            eventText.tag = @event.Tag;
			
			if (@event.Values is { Length: > 0 })
			{
				eventText.variables.Set(@event.Values);
			}
			
			// This allows the milestone to get the latest rank
			if (!string.IsNullOrEmpty(@event.MissionIdRankLookup) &&
			    TryGetSimulation(out Simulation simulation))
			{
				int rank = simulation.GetAgencyMilestoneRank(@event.Agency, @event.MissionIdRankLookup);
				eventText.variables.Set("rank", ViewData.GetMilestoneRankText(rank));
			}

            // Example: an event at turn 12 seen at turn 11 shows 1 and is highlighted. Any event
            // one turn away or already due is highlighted.
            int turnsTo = @event.Turn - universeTurn;
            turnsUntil.text = turnsTo.ToString();

			icon.sprite = @event.Icon;

			highlight.SetActive(turnsTo <= 1);

			gameObject.SetActive(true);
		}

		/// <summary>
		/// Returns false when there is no controller or no simulation, and in that case the rank
		/// variable is not set.
		/// </summary>
		private static bool TryGetSimulation(out Simulation simulation)
		{
			simulation = null;
			if (Controller.Instance == null || Controller.Instance.simulation == null)
			{
				return false;
			}

			simulation = Controller.Instance.simulation;
			return true;
		}
	}
}
