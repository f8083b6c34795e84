/*
 * Stat row that compares a player value with a historical one. The name and historical value go in
 * as localisation tags and the player value as literal text, with an optional agency icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel
{
    public class GameSummaryStatHistory : GameSummaryStatBase
    {
        [SerializeField]
        private AutoLocalise textStatHistoricalValue;

        [SerializeField]
        private Image agencyIcon;

        [Header("Highlights")]

        [SerializeField]
        private Image playerHighlight;

        [SerializeField]
        private Image historyHighlight;

        public void Set(string nameTag, string playerValueString, string historicalValueTag, Sprite agencySprite, bool playerBeatHistory)
        {
            textStatName.tag = nameTag;
            textStatValue.text = playerValueString;
            textStatHistoricalValue.tag = historicalValueTag;
            agencyIcon.gameObject.SetActive(agencySprite != null);
            agencyIcon.sprite = agencySprite;
            // Exactly one highlight is shown: the player's when playerBeatHistory is true,
            // otherwise the history one.
            playerHighlight.gameObject.SetActive(playerBeatHistory);
            historyHighlight.gameObject.SetActive(!playerBeatHistory);
        }
    }
}
