/*
 * Holds a read-only record of one agency finishing a milestone, with its turn, whether it belongs
 * to the player and a roll. A comparer orders such records by ascending turn, then player entries
 * before others, then ascending roll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Valrovel.Model;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Valrovel.View
{
    public readonly struct AgencyMilestoneCompletion
    {
        public readonly Agency.Type agency;
        public readonly int turn;
        public readonly bool isPlayer;
        public readonly int roll;

        public AgencyMilestoneCompletion(Agency.Type agency, int turn, bool isPlayer, int roll)
        {
            this.agency = agency;
            this.turn = turn;
            this.isPlayer = isPlayer;
            this.roll = roll;
        }
    }

    public class AgencyMilestoneCompletionComparer : IComparer<AgencyMilestoneCompletion>
    {
        public int Compare(AgencyMilestoneCompletion x, AgencyMilestoneCompletion y)
        {
            int turnCompare = x.turn.CompareTo(y.turn);
            if (turnCompare != 0)
            {
                return turnCompare;
            }

            // Turn is equal - player agencies are ordered first.
            int playerCompare = y.isPlayer.CompareTo(x.isPlayer);
            if (playerCompare != 0)
            {
                return playerCompare;
            }

            // Roll breaks any remaining tie. For example, two non-player completions on turn 5
            // with rolls 3 and 7 put the roll 3 entry first. Equal rolls return 0.
            return x.roll.CompareTo(y.roll);
        }
    }
}
