/*
 * Trait picker for a custom agency. It edits a working copy, AgencyTraitsTEMP, filled on Refresh
 * from the saved traits or from the agency's default traits. Every add, remove or clear rebuilds
 * both pooled button lists and the points text, then raises the static onTraitsUpdate with the
 * current traits. Continue writes the copy back to CustomAgencyData; Back throws it away.
 * Initialise must run before Refresh, because it creates the poolers and the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel
{
    namespace View
    {
        public class CustomiseAgencyTraits : CustomiseAgencySubScreen
        {
            [SerializeField] private AgencyTraitButton agencyTraitButtonTemplate = null;
            [SerializeField] private Transform availableTraitsParent = null;
            [SerializeField] private Transform ownedTraitsParent = null;

            [SerializeField] private AutoLocalise pointsRemainingText = null;
            [SerializeField] private AutoLocalise traitTitleText = null;
            [SerializeField] private TextSetter traitDescriptionText = null;
            [SerializeField] private TextSetter traitEffectText = null;
            [SerializeField] private Color traitEffectPositiveCol = Color.yellow;
            [SerializeField] private Color traitEffectNegativeCol = Color.red;

            [SerializeField] private Button clearTraitsButton = null;

            [Header("Glyhphs")]
            [SerializeField] private AutoLocalise textKeyboardPrompt = null;
            [SerializeField] private AutoLocalise textConsolePrompt = null;

            private const string textAddTrait = "Custom_Agency_Trait_Prompt_Pick";
            private const string textRemoveTrait = "Custom_Agency_Trait_Prompt_Remove";

            private SimplePooler<AgencyTraitButton> availableAgencyTraitButtonPooler = null;
            private SimplePooler<AgencyTraitButton> ownedAgencyTraitButtonPooler = null;

            public delegate void OnTraitsUpdate(Data.AgencyTrait[] agencyTraits);
            /// <summary>
            /// Static event, so subscribers such as diplomacy entries hear every rebuild from any
            /// instance without holding a reference to it.
            /// </summary>
            public static event OnTraitsUpdate onTraitsUpdate = null;

            /// <summary>
            /// Working copy of the selection; it is written to CustomAgencyData only in OnContinue.
            /// </summary>
            public List<Data.AgencyTrait> AgencyTraitsTEMP { get; private set; } = null;

            public override void Initialise(CustomiseAgency customiseAgency)
            {
                base.Initialise(customiseAgency);

                availableAgencyTraitButtonPooler = new SimplePooler<AgencyTraitButton>(agencyTraitButtonTemplate, availableTraitsParent);
                ownedAgencyTraitButtonPooler = new SimplePooler<AgencyTraitButton>(agencyTraitButtonTemplate, ownedTraitsParent);

                AgencyTraitsTEMP = new List<Data.AgencyTrait>();

                clearTraitsButton.onClick.AddListener(ClearTraits);
            }

            public override void Refresh()
            {
                base.Refresh();

                // Saved traits win; when they are null, the traits come from the first
                // defaultAgencyTraits entry whose agency matches, and First throws if none
                // matches. The new List is a separate container, so Add and Remove never change
                // the source array.
                AgencyTraitsTEMP = new List<Data.AgencyTrait>(CustomiseAgency.CustomAgencyData.agencyTraits ?? Data.instance.rules.defaultAgencyTraits
                    .First(x => x.agency == CustomiseAgency.AgencyType).traits.ToArray());

                RefreshTraits();

                // Shows the first owned trait, or else the trait of the first available button.
                // That second case depends on RefreshTraits having just filled the available pool.
                RefreshTraitInfo((AgencyTraitsTEMP.Count > 0) ? AgencyTraitsTEMP.First() : availableAgencyTraitButtonPooler.First().Trait);
            }

            private void ClearTraits()
            {
                // Clearing only empties the working copy; nothing is saved until OnContinue.
                AgencyTraitsTEMP.Clear();
                RefreshTraits();
            }

            private void RefreshTraits()
            {
                FreeTraits();

                // Each known trait lands in exactly one column. Owned buttons are always
                // interactable so they can be removed, while available buttons are enabled only
                // when CanAddTrait allows.
                foreach(Data.AgencyTrait agencyTrait in Data.instance.agencyTraits)
                {
                    if(IsOwned(agencyTrait))
                    {
                        ownedAgencyTraitButtonPooler.Get().SetTrait(agencyTrait, OnTraitHover, OnTraitRemoved, true);
                    }
                    else
                    {
                        availableAgencyTraitButtonPooler.Get().SetTrait(agencyTrait, OnTraitHover, OnTraitAdded, CanAddTrait(agencyTrait));
                    }
                }

                // Pads the owned column with numbered empty slots, starting from the pooler's
                // Count. For example, a Count of 2 with maxAgencyTraitSlots 5 gives SetSlot(3),
                // SetSlot(4) and SetSlot(5).
                for(int x = ownedAgencyTraitButtonPooler.Count; x < Data.instance.rules.maxAgencyTraitSlots; x++)
                {
                    ownedAgencyTraitButtonPooler.Get().SetSlot(x+1);
                }

                RefreshTraitPoints();

                // Subscribers get an array copy, not the live list.
                onTraitsUpdate?.Invoke(AgencyTraitsTEMP.ToArray());
            }

            private void RefreshTraitPoints()
            {
                pointsRemainingText.tag = "Custom_Agency_Trait_PointsLeft";
                pointsRemainingText.variables.Set("value", GetPointsRemaining());
            }

            private void RefreshTraitInfo(Data.AgencyTrait agencyTrait, bool isOwned = false)
            {
                traitTitleText.tag = agencyTrait.LocalisationTitleTag;
                traitDescriptionText.text = ScriptableObjectSingleton<Localisation>.instance.Localise(agencyTrait.LocalisationDescriptionTag);

                // The value is passed to Localise for the text and also set as a variable on the
                // TextSetter.
                Dictionary<string, string> localisationVariables = new Dictionary<string, string>() { { "value", agencyTrait.ValueLocalised } };
                traitEffectText.text = ScriptableObjectSingleton<Localisation>.instance.Localise(agencyTrait.LocalisationEffectTag, localisationVariables);
                traitEffectText.variables.Set("value", agencyTrait.ValueLocalised);
                traitEffectText.color = agencyTrait.isNegative ? traitEffectNegativeCol : traitEffectPositiveCol;

                // Both prompt texts get the same tag: the remove prompt for an owned trait, the
                // pick prompt otherwise.
                textConsolePrompt.tag = textKeyboardPrompt.tag = (isOwned) ? textRemoveTrait : textAddTrait;
            }

            private void FreeTraits()
            {
                availableAgencyTraitButtonPooler.FreeAll();
                ownedAgencyTraitButtonPooler.FreeAll();
            }

            private void OnTraitHover(Data.AgencyTrait agencyTrait)
            {
                RefreshTraitInfo(agencyTrait, IsOwned(agencyTrait));
            }

            private void OnTraitAdded(Data.AgencyTrait agencyTrait)
            {
                // Checks points and slots again at click time; when the check fails, nothing
                // changes and no rebuild happens.
                if(CanAddTrait(agencyTrait))
                {
                    AgencyTraitsTEMP.Add(agencyTrait);
                    RefreshTraits();
                }
            }

            private void OnTraitRemoved(Data.AgencyTrait agencyTrait)
            {
                // List.Remove drops the first element equal to the argument. If there is none, the
                // list stays as it is, but the view is still rebuilt.
                AgencyTraitsTEMP.Remove(agencyTrait);
                RefreshTraits();
            }

            private bool CanAddTrait(Data.AgencyTrait agencyTrait)
            {
                if(IsOwned(agencyTrait))
                {
                    return false;
                }

                // Adds the candidate's cost to the owned total. For example, owned costs 2 and 3,
                // a candidate costing 4 and a maximum of 10 give 9, which is allowed, provided a
                // slot is also free (Count below maxAgencyTraitSlots).
                int pointsUsed = AgencyTraitsTEMP.Sum(x => x.pointsCost) + agencyTrait.pointsCost;

                return pointsUsed <= Data.instance.rules.maxAgencyTraitPoints && AgencyTraitsTEMP.Count < Data.instance.rules.maxAgencyTraitSlots;
            }

            private bool IsOwned(Data.AgencyTrait agencyTrait)
            {
                // Ownership is matched by id, not by reference, so a trait from the default list
                // counts as owned against its entry in Data.instance.agencyTraits.
                return AgencyTraitsTEMP.Any(x => x.id == agencyTrait.id);
            }

            private int GetPointsRemaining()
            {
                // For example, maxAgencyTraitPoints 10 with owned costs 2 and 3 gives 5.
                return Data.instance.rules.maxAgencyTraitPoints - AgencyTraitsTEMP.Sum(x => x.pointsCost);
            }

            public override void OnBack()
            {
                // Returns all buttons to the pools before going back to Overview; the working copy
                // is left unsaved.
                FreeTraits();
                CustomiseAgency.SetState(CustomiseAgency.EState.Overview);
            }

            public override void OnContinue()
            {
                // Commits the working copy, then reuses OnBack to free buttons and return to
                // Overview.
                CustomiseAgency.CustomAgencyData.agencyTraits = AgencyTraitsTEMP.ToArray();
                OnBack();
            }

            public override string GetContinueTag()
            {
                return "General_Confirm";
            }
        }
    }
}
