/*
 * Holds the five reward amounts as a value type. It adds and subtracts them field by field, so
 * totals and differences between two states can be formed. Equality compares all five fields.
 * HasValues reports whether any amount is non-zero.
 */
using System;
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Valrovel.View
{
    public struct RewardState : IEquatable<RewardState>
    {
        public int funds;
        public int support;
        public int science;
        public int diplomacy;
        public int upgradeDiplomacy;

        /// <summary>
        /// Negative amounts count as values too; only an all-zero state is empty.
        /// </summary>
        public bool HasValues => this.funds != 0 || this.support != 0 || this.science != 0 || this.diplomacy != 0 || this.upgradeDiplomacy != 0;

        public RewardState (int funds, int support, int science, int diplomacy, int upgradeDiplomacy)
        {
            this.funds = funds;
            this.support = support;
            this.science = science;
            this.diplomacy = diplomacy;
            this.upgradeDiplomacy = upgradeDiplomacy;
        }

        public static RewardState operator + (RewardState left, RewardState right)
        {
            // Example: (10,0,2,0,0) + (5,1,0,0,0) gives (15,1,2,0,0).
            return new RewardState (
                left.funds + right.funds,
                left.support + right.support,
                left.science + right.science,
                left.diplomacy + right.diplomacy,
                left.upgradeDiplomacy + right.upgradeDiplomacy);
        }

        public static RewardState operator - (RewardState left, RewardState right)
        {
            // Subtracting an earlier state from a later one gives the change in each field, for
            // example (15,1,2,0,0) − (10,0,2,0,0) = (5,1,0,0,0).
            return new RewardState (
                left.funds - right.funds,
                left.support - right.support,
                left.science - right.science,
                left.diplomacy - right.diplomacy,
                left.upgradeDiplomacy - right.upgradeDiplomacy);
        }

        public override bool Equals (object obj)
        {
            // obj must be a boxed RewardState; any other argument makes this unboxing cast throw.
            var rhs = (RewardState)obj;
            return this.funds == rhs.funds
                && this.support == rhs.support
                && this.science == rhs.science
                && this.diplomacy == rhs.diplomacy
                && this.upgradeDiplomacy == rhs.upgradeDiplomacy;
        }

        public override int GetHashCode ()
        {
            int hashFunds = this.funds.GetHashCode ();
            int hashSupport = this.support.GetHashCode ();
            int hashScience = this.science.GetHashCode ();
            int hashDiplomacy = this.diplomacy.GetHashCode ();
            int hashDiplomacy2 = this.diplomacy.GetHashCode ();
            return hashFunds ^ hashSupport ^ hashScience ^ hashDiplomacy ^ hashDiplomacy2;
        }

        public bool Equals (RewardState other)
        {
            // Equals(RewardState) goes through ==, which boxes the other state and calls
            // Equals(object), where the fields are actually compared.
            return this == other;
        }

        public static bool operator == (RewardState left, RewardState right)
        {
            return left.Equals ((object)right);
        }

        public static bool operator != (RewardState left, RewardState right)
        {
            return !(left == right);
        }
    }
}
