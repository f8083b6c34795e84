/*
 * Builds the body of a tutorial tooltip from a series of context objects, each turned into rows
 * such as dividers, stat lines, sliders, reliability bars, diplomacy bars and styled text. Each
 * row kind has its own pool, and every pool is created in Initialise under one shared content
 * parent. A caller runs a cycle: SetDirty marks every pool and clears hasContent, then each
 * SetContent call dispatches on the context's runtime type to a private overload that fills rows
 * and reports whether it added anything. Clean finalises every pool and hides the whole object
 * when no overload in the cycle returned true. Most overloads read live game state through
 * TryGetSimulation and text through the Localisation singleton, and give up (returning false) when
 * either is missing.
 */
using System;
using System.Collections.Generic;
using Valrovel.Common.Utilities;
using static Valrovel.Data;
using Valrovel.Model;
using Valrovel.Model.Modifiers;
using Valrovel.View;
using Valrovel.View.VehicleDesigner;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
public class TutorialTooltipContent : MonoBehaviour
{
    [Header("Content")]
    [SerializeField] private TutorialTooltipDividerElement dividerTemplate;
    [SerializeField] private TutorialTooltipStatElement statTemplate;
    [SerializeField] private TutorialTooltipStatDoubleElement stateDoubleTemplate;
    [SerializeField] private TutorialTooltipStatSliderElement statSliderTemplate;
    [SerializeField] private TutorialTooltipReliabilityElement reliabilityTemplate;
    [SerializeField] private TutorialTooltipDiplomacyElement diplomacyTemplate;
    [SerializeField] private TextSetter emphasisTextTemplate;
    /// <summary>
    /// Shared parent for every pool, so every row kind is laid out under this one transform.
    /// </summary>
    [SerializeField] private RectTransform contentParent;

    [Header("Colours")]
    [SerializeField] private Color positiveColor;
    [SerializeField] private Color negativeColor;

    private Valrovel.View.ReusableSimplePooler<TutorialTooltipDividerElement> dividers;
    private Valrovel.View.ReusableSimplePooler<TutorialTooltipStatElement> stats;
    private Valrovel.View.ReusableSimplePooler<TutorialTooltipStatDoubleElement> statDoubles;
    private Valrovel.View.ReusableSimplePooler<TutorialTooltipStatSliderElement> statSliders;
    private Valrovel.View.ReusableSimplePooler<TutorialTooltipReliabilityElement> reliability;
    private Valrovel.View.ReusableSimplePooler<TutorialTooltipDiplomacyElement> diplomacy;
    private Valrovel.View.ReusableSimplePooler<TextSetter> emphasis;

    /// <summary>
    /// Set by OR-ing each overload's result during a cycle, so one successful overload is enough to
    /// keep the tooltip visible; cleared only by SetDirty and read by Clean.
    /// </summary>
    private bool hasContent;

    /// <summary>
    /// Must run before SetDirty, Clean or SetContent, because every one of them dereferences the
    /// pools created here and would throw on a null pool otherwise.
    /// </summary>
    public void Initialise()
    {
        dividers = new(dividerTemplate, contentParent);
        stats = new(statTemplate, contentParent);
        statDoubles = new(stateDoubleTemplate, contentParent);
        statSliders = new(statSliderTemplate, contentParent);
        reliability = new(reliabilityTemplate, contentParent);
        diplomacy = new(diplomacyTemplate, contentParent);
        emphasis = new(emphasisTextTemplate, contentParent);
    }

    /// <summary>
    /// Starts a fill cycle: every pool is marked dirty and hasContent goes back to false, so
    /// content from the previous cycle cannot keep the object active.
    /// </summary>
    public void SetDirty()
    {
        dividers.SetDirty();
        stats.SetDirty();
        statDoubles.SetDirty();
        statSliders.SetDirty();
        reliability.SetDirty();
        diplomacy.SetDirty();
        emphasis.SetDirty();
        hasContent = false;
    }

    /// <summary>
    /// Ends a fill cycle; call it after the SetContent calls, since its visibility decision uses
    /// the hasContent value those calls accumulated.
    /// </summary>
    public void Clean()
    {
        dividers.Clean();
        stats.Clean();
        statDoubles.Clean();
        statSliders.Clean();
        reliability.Clean();
        diplomacy.Clean();
        emphasis.Clean();

        // Deactivate empty content.
        gameObject.SetActive(hasContent);
    }

    /// <summary>
    /// A null context returns before the switch, and a context that matches no case falls through
    /// with hasContent unchanged. The first case whose type matches wins, so a context type
    /// deriving from another listed type is handled by whichever of them appears earlier.
    /// </summary>
    public void SetContent(TutorialTooltipContentContext context)
    {
        if (context == null)
        {
            return;
        }

        switch (context)
        {
            case TutorialTooltipContentDividerContext divider:
                hasContent |= SetContent(divider);
                break;

            case TutorialTooltipRankBreakdownContext rankBreakdown:
                hasContent |= SetContent(rankBreakdown);
                break;

            case TutorialTooltipContentFundingContext funding:
                hasContent |= SetContent(funding);
                break;

            case TutorialTooltipContentResearchContext research:
                hasContent |= SetContent(research);
                break;

            case TutorialTooltipContentVehiclePartLevelContext vehiclePartLevel:
                hasContent |= SetContent(vehiclePartLevel);
                break;

            case TutorialTooltipModifiersContext modifiers:
                hasContent |= SetContent(modifiers);
                break;

            case TutorialTooltipAutoresolveContext autoresolve:
                hasContent |= SetContent(autoresolve);
                break;

            case TutorialTooltipPayloadReliabilityContext payloadReliability:
                hasContent |= SetContent(payloadReliability);
                break;

            case TutorialTooltipVehicleReliabilityContext vehicleReliability:
                hasContent |= SetContent(vehicleReliability);
                break;

            case TutorialTooltipMissionObjectiveListContext missionObjectives:
                hasContent |= SetContent(missionObjectives);
                break;

            case TutorialTooltipResourceObjectiveListContext resourceObjectives:
                hasContent |= SetContent(resourceObjectives);
                break;

            case TutorialTooltipEmphasisContext emphasis:
                hasContent |= SetContent(emphasis);
                break;

            case TutorialTooltipMarsReadinessContext marsReadiness:
                hasContent |= SetContent(marsReadiness);
                break;

            case TutorialTooltipInstallationRequirementsList installationRequirements:
                hasContent |= SetContent(installationRequirements);
                break;

            case TutorialTooltipContractorEffectsContext contractorEffects:
                hasContent |= SetContent(contractorEffects);
                break;

            case TutorialTooltipMilestoneChallengeContext milestoneChallenge:
                hasContent |= SetContent(milestoneChallenge);
                break;

            case TutorialTooltipFundsIncomeContext fundsIncome:
                hasContent |= SetContent(fundsIncome);
                break;

            case TutorialTooltipFundsUpkeepContext fundsUpkeep:
                hasContent |= SetContent(fundsUpkeep);
                break;

            case TutorialTooltipScienceIncomeContext scienceIncome:
                hasContent |= SetContent(scienceIncome);
                break;

            case TutorialTooltipDiplomacyContext diplomacyContext:
                hasContent |= SetContent(diplomacyContext);
                break;
        }
    }

    private bool SetContent(TutorialTooltipContentDividerContext context)
    {
        if (context == null)
        {
            return false;
        }

        // The header tag is handed to the divider as is; it is not localised here.
        dividers.Reuse().Set(context.headerTag);

        return true;
    }

    /// <summary>
    /// Shows one row for each of the three milestone ranks: ranks already taken by agencies show
    /// the agency, and the rest show the reward still on offer for the context agency.
    /// </summary>
    private bool SetContent(TutorialTooltipRankBreakdownContext context)
    {
        if (context == null || context.missionTemplate == null || ScriptableObjectSingleton<Localisation>.instance == null)
        {
            return false;
        }

        if (TryGetSimulation(out Simulation sim) == false)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;

        // First, check to see if the milestone has been completed by an agency.
        sim.universe.milestoneAgencyCompletion.TryGetValue(context.missionTemplate.id, out List<Agency> completedAgencies);
        // An agency-completion list that is missing for this mission becomes empty, so all three
        // ranks fall into the available branch below.
        completedAgencies ??= new();
        int completedAgencyCount = completedAgencies.Count;

        // Ranks are filled in order of completion: with two completing agencies, ranks 1 and 2
        // name those agencies (list indices 0 and 1) and rank 3 shows the available reward.
        for (int i = 0; i < 3; ++i)
        {
            int milestoneRank = i + 1;
            Sprite icon = ViewData.GetMilestoneAwardSprite(milestoneRank);
            TutorialTooltipStatElement stat = stats.Reuse();

            if (i < completedAgencyCount)
            {
                // Create an entry for agencies that have completed the milestone.
                Agency agency = completedAgencies[i];
                Dictionary<string, string> contentLocVars = new()
                {
                    {"agency", agency.NameLocalised}
                };
                // The content line gets the agency's localised name, while the value line gets a
                // tag-like string built from the agency type, which the value text then localises
                // in its own way.
                Dictionary<string, string> valueLocVars = new()
                {
                    {"agency", $"Agency{agency.type}"}
                };

                // Check for Soviet Union
                if (agency.type == Agency.Type.Russia && !Simulation.HasSovietUnionFallen())
                {
                    // A Russia agency is shown under the Soviet Union tag until the simulation
                    // reports the Soviet Union has fallen.
                    valueLocVars["agency"] = "AgencySovietUnion";
                }

                string contentText = loc.Localise("Tutorial_Tooltip_MilestoneContent_Completed", contentLocVars);
                string value = loc.Localise("Tutorial_Tooltip_MilestoneContent_Completed_Value", valueLocVars);
                stat.Set(icon, contentText, value, false, true);
            }
            else
            {
                // Set a placeholder stat for the milestones that are still available to be completed.
                float rewardMultiplier = sim.GetAgencyMilestoneRewardBonus(context.agency, milestoneRank);
                // The reward is taken from the mission's last phase (index PhaseCount - 1) and
                // scaled by the rank bonus for the context agency through a percentage
                // ValueModifier.
                var reward = context.missionTemplate.GetPhaseMissionRewards(context.missionTemplate.PhaseCount - 1);
                var modifier = new ValueModifier(EModifierSource.MilestoneBonus, EModifierCalc.Percentage, reward.pr, rewardMultiplier);
                string contentText = loc.Localise("Tutorial_Tooltip_MilestoneContent_Available", null);
                string value;

                // Agencies with the milestone science trait also see science: the science
                // ValueModifier's modified value multiplied by reward.scienceTurns, for example 20
                // per turn over 3 turns giving 60.
                if (context.agency.HasTrait(AgencyTrait.EAgencyTrait.MilestoneScienceBonus))
                {
                    var scienceBonus = new ValueModifier(EModifierSource.MilestoneBonus, EModifierCalc.Percentage, reward.science, rewardMultiplier);
                    value = loc.Localise("Tutorial_Tooltip_MilestoneContent_Available_Science_Value", new()
                    {
                        {"value", modifier.ModifiedValue.ToString()},
                        {"science", (scienceBonus.ModifiedValue * reward.scienceTurns).ToString()}
                    });
                }
                else
                {
                    value = loc.Localise("Tutorial_Tooltip_MilestoneContent_Available_Value", new()
                    {
                        {"value", modifier.ModifiedValue.ToString()}
                    });
                }

                stat.Set(icon, contentText, value, false, false);
            }
        }

        return true;
    }

    /// <summary>
    /// Shows progress toward the next funding tier as a slider that starts at the current tier's
    /// support requirement, so only support earned within the current band fills it.
    /// </summary>
    private bool SetContent(TutorialTooltipContentFundingContext context)
    {
        if (context == null || context.agency == null)
        {
            return false;
        }

        Agency agency = context.agency;
        if (TryGetSimulation(out Simulation sim) == false)
        {
            return false;
        }

        // At the top tier there is no next tier to show, so nothing is added and false keeps this
        // overload from counting as content.
        if (sim.IsAgencyTopFundingTier(agency, agency.fundingTier))
        {
            // Don't show anything if we've already reached the maximum tier.
            return false;
        }

        // The slider is labelled with the next tier as a Roman numeral; for example tier 2 becomes
        // 3 and is shown as III.
        int fundingTier = agency.fundingTier + 1;
        FundingTier fundingTierData = sim.GetAgencyFundingTier(agency, agency.fundingTier);
        FundingTier nextFundingTierData = sim.GetAgencyFundingTier(agency, fundingTier);

        int currentTierSupport = sim.GetAgencyFundingTierRequiredSupport(agency, fundingTierData);
        int nextTierSupport = sim.GetAgencyFundingTierRequiredSupport(agency, nextFundingTierData);

        Dictionary<string, string> valueLocVars = new()
        {
            {"value", agency.support.ToString()},
            {"total", nextTierSupport.ToString()}
        };
        string value = ScriptableObjectSingleton<Localisation>.instance.Localise("Tutorial_Tooltip_FundingContent_Value", valueLocVars);
        // With current support 35, a current-tier requirement of 20 and a next-tier requirement of
        // 50, the slider shows 15 of 30 while the text shows 35 against 50. Mathf.Max holds the
        // fill at 0 when support has dropped below the current tier's requirement.
        statSliders.Reuse().Set(
            MathUtility.ToRoman(fundingTier),
            string.Empty,
            value,
            Mathf.Max(agency.support - currentTierSupport, 0),
            nextTierSupport - currentTierSupport,
            true,
            false);

        return true;
    }

    private bool SetContent(TutorialTooltipContentResearchContext context)
    {
        if (context == null || context.research == null || context.agency == null)
        {
            return false;
        }

        if (TryGetSimulation(out Simulation sim) == false)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;

        bool isCompleted = sim.GetAgencyResearchCompleted(context.agency, context.research);
        int progress = sim.GetAgencyResearchProgress(context.agency, context.research);
        // The total is progress plus what remains, so 40 done with 60 remaining gives a total of
        // 100.
        int totalProgress = sim.GetAgencyResearchScienceRemaining(context.agency, context.research) + progress;
        string title = loc.Localise($"Name_{context.research.id}");
        string value;

        // A completed research keeps its full slider and title but has no progress text.
        if (isCompleted)
        {
            // Return no additional value text if we're already done.
            value = string.Empty;
        }
        else
        {
            Dictionary<string, string> valueLocVars = new()
            {
                {"value", progress.ToString()},
                {"total", totalProgress.ToString()}
            };
            value = loc.Localise("Tutorial_Tooltip_ResearchContent_Value", valueLocVars);
        }

        // The science icon is shown only when the context asks for it; otherwise a null sprite is
        // passed.
        statSliders.Reuse().Set(
            context.showResearchIcon ? ViewData.ScienceIcon : null,
            title,
            value,
            progress,
            totalProgress,
            isCompleted,
            isCompleted == false,
            isCompleted);

        return true;
    }

    /// <summary>
    /// Shows a part's reliability as its base value on a 0 to 1 slider, with the change from the
    /// part's current level drawn as a separate increase or decrease segment.
    /// </summary>
    private bool SetContent(TutorialTooltipContentVehiclePartLevelContext context)
    {
        if (context == null || context.state == null || context.part == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;

        VehicleDesignerState state = context.state;
        VehiclePart part = context.part;
        int partLevel = state.GetPartLevel(part);
        float basePartScore = state.GetPartBaseReliability(part);
        // partScore is the difference from the base, not the reliability itself: base 0.70 and
        // reliability 0.75 give 0.05, shown as 5% by the 0% format.
        float partScore = state.GetPartReliability(part) - basePartScore;
        // Mathf.Sign returns 1 for zero, so an unchanged part gets the same sign string as an
        // improved one.
        float polarity = Mathf.Sign(partScore);

        string title = loc.Localise("Vehicle_Select_Part_CurrentLevel");
        string value = $"{MathUtility.GetSignString(polarity, context.invertPolarity)} <sprite name=\"LaunchReliability\"> {partScore:0%}";

        var stat = statSliders.Reuse();
        stat.Set(partLevel.ToString(), title, value, basePartScore, 1f,  true, false);

        // Exactly one of the two segments is non-zero: a score of -0.10 clears the increase and
        // sets a decrease of 0.10, while zero or more sets only the increase.
        if (partScore >= 0f)
        {
            stat.SetSliderIncrease(partScore);
            stat.SetSliderDecrease(0f);
        }
        else
        {
            stat.SetSliderIncrease(0f);
            stat.SetSliderDecrease(Mathf.Abs(partScore));
        }

        return true;
    }

    private bool SetContent(TutorialTooltipModifiersContext context)
    {
        if (context == null || context.modifiers == null)
        {
            return false;
        }

        // Create the header for the section.
        var header = dividers.Reuse();
        header.Set("Tutorial_Tooltip_Divider_Header");

        // Display only modifiers that are not zero.
        int modifierCount = 0;
        foreach (ValueModifier mod in context.modifiers)
        {
            // Modifiers whose absolute value is under Mathf.Epsilon count as zero and get no row.
            if (Math.Abs(mod.Modifier) < Mathf.Epsilon)
            {
                continue;
            }

            var element = stats.Reuse();
            string text = TooltipModifierUtility.GetModifierName(mod);
            string value = mod.GetValueAsString(context.showModifier, context.forcePercentage, context.invertPolarity) ?? "";
            Sprite icon = TooltipModifierUtility.GetModifierIcon(mod);

            element.Set(icon, text, value);

            ++modifierCount;
        }

        // Free the header if we found nothing to display.
        if (modifierCount == 0)
        {
            dividers.Free(header);
        }

        // Returns false when every modifier was skipped, so a list of only zero modifiers does not
        // keep the tooltip visible.
        return modifierCount > 0;
    }

    private bool SetContent(TutorialTooltipPayloadReliabilityContext context)
    {
        if (context == null || context.payload == null)
        {
            return false;
        }

        var reliabilityElement = reliability.Reuse();
        // The chances are read as percentages, with the neutral share being whatever the positive
        // and negative chances leave of 100.
        reliabilityElement.Set(context.PositiveChance, context.NegativeChance);

        // For example a positive chance of 10 and a negative chance of 25 leave 65 for plain
        // success.
        string neutralValue = $"{100f - context.NegativeChance - context.PositiveChance}%";
        string positiveValue = $"{context.PositiveChance}%";
        string negativeValue = $"{context.NegativeChance}%";

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        // Each outcome row appears only when its share is above zero; the reliability bar itself
        // is always added, so this overload returns true even with no rows.
        if (100f - context.NegativeChance - context.PositiveChance > 0f)
        {
            stats.Reuse().Set(ViewData.ReliabilitySuccessIcon, loc.Localise("Tooltip_PayloadReliability_Success"), neutralValue);
        }
        if (context.PositiveChance > 0f)
        {
            stats.Reuse().Set(ViewData.ReliabilityOutstandingSuccessIcon, loc.Localise("Tooltip_PayloadReliability_Positive"), positiveValue);
        }
        if (context.NegativeChance > 0f)
        {
            stats.Reuse().Set(ViewData.ReliabilityFailureIcon, loc.Localise("Tooltip_PayloadReliability_Negative"), negativeValue);
        }

        return true;
    }

    private bool SetContent(TutorialTooltipVehicleReliabilityContext context)
    {
        if (context == null || context.vehicle == null)
        {
            return false;
        }

        var reliabilityElement = reliability.Reuse();
        // Vehicle reliability passes four chances plus a rating to the bar, and rows follow in
        // order from critical failure through warning and neutral to positive, each skipped when
        // its chance is zero.
        reliabilityElement.Set(context.PositiveChance, context.NeutralChance, context.NegativeChance, context.CriticalChance, context.Rating);

        string criticalValue = $"{context.CriticalChance}%";
        string negativeValue = $"{context.NegativeChance}%";
        string neutralValue = $"{context.NeutralChance}%";
        string positiveValue = $"{context.PositiveChance}%";

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (context.CriticalChance > 0f)
        {
            stats.Reuse().Set(ViewData.ReliabilityFailureIcon, loc.Localise("Tooltip_LaunchReliability_Failure"), criticalValue);
        }
        if (context.NegativeChance > 0f)
        {
            stats.Reuse().Set(ViewData.ReliabilityWarningIcon, loc.Localise("Tooltip_LaunchReliability_Warning"), negativeValue);
        }
        if (context.NeutralChance > 0f)
        {
            stats.Reuse().Set(ViewData.ReliabilitySuccessIcon, loc.Localise("Tooltip_LaunchReliability_Neutral"), neutralValue);
        }
        if (context.PositiveChance > 0f)
        {
            stats.Reuse().Set(ViewData.ReliabilityOutstandingSuccessIcon, loc.Localise("Tooltip_LaunchReliability_Positive"), positiveValue);
        }

        return true;
    }

    private bool SetContent(TutorialTooltipAutoresolveContext context)
    {
        if (context == null || context.autoresolve == null)
        {
            return false;
        }

        var reliabilityElement = reliability.Reuse();
        reliabilityElement.Set(context.autoresolve);

        string successValue = $"{context.autoresolve.SuccessChance}%";
        string outstandingValue = $"{context.autoresolve.OutstandingChance}%";
        string negativeValue = $"{context.autoresolve.FailureChance}%";

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        // Success and failure rows are always shown, even at 0%, while the outstanding row appears
        // only when its chance is above zero.
        statDoubles.Reuse().Set(ViewData.ReliabilitySuccessIcon, loc.Localise("Tooltip_Autoresolve_Success"), loc.Localise("Tooltip_Autoresolve_Success_Subline"), successValue);
        if (context.autoresolve.OutstandingChance > 0)
        {
            statDoubles.Reuse().Set(ViewData.ReliabilityOutstandingSuccessIcon, loc.Localise("Tooltip_Autoresolve_Outstanding"), loc.Localise("Tooltip_Autoresolve_Outstanding_Subline"), outstandingValue);
        }
        statDoubles.Reuse().Set(ViewData.ReliabilityFailureIcon, loc.Localise("Tooltip_Autoresolve_Failure"), loc.Localise("Tooltip_Autoresolve_Failure_Subline"), negativeValue);

        return true;
    }

    private bool SetContent(TutorialTooltipMissionObjectiveListContext context)
    {
        if (context == null || context.gameplaySim == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (loc == null)
        {
            return false;
        }

        // One row per active target resource, except Heat, Radiation and Drift, which are matched
        // case-insensitively and left out.
        foreach (MissionResource resource in context.gameplaySim.GetActiveTargetResources())
        {
            if (string.Equals(resource.Name, "Heat", StringComparison.OrdinalIgnoreCase)
                || string.Equals(resource.Name, "Radiation", StringComparison.OrdinalIgnoreCase)
                || string.Equals(resource.Name, "Drift", StringComparison.OrdinalIgnoreCase)
                )
            {
                continue;
            }

            var element = stats.Reuse();
            // Bonus objectives are used only when requested and the mission is not the final Mars
            // mission; in that case the target comes from the bonus requirements instead of the
            // task requirements.
            bool bonus = context.bonusObjectives && !context.gameplaySim.Mission.template.IsFinalMarsMission;

            ViewData.TryGetResourceSprite(resource.Name, out Sprite icon);
            bool isComplete = context.gameplaySim.EvaluateCurrentResource(resource, bonus);

            // The target is found by name; when no requirement has that name, the row's value text
            // is left empty.
            MissionResource targetResource = bonus ? 
                Array.Find(context.gameplaySim.BonusRequirements, (MissionResource r) => r.Name == resource.Name)
                : Array.Find(context.gameplaySim.TaskRequirements, (MissionResource r) => r.Name == resource.Name);

            string title = loc.Localise("Tooltip_MissionGameplay_Resource_" + resource.name);
            string value = targetResource != null ? targetResource.amount.ToString() : string.Empty;

            // The completion flag sets the first and third flags passed to the row, and its
            // negation sets the second.
            element.Set(icon, title, value, isComplete, !isComplete, isComplete);
        }

        return true;
    }

    private bool SetContent(TutorialTooltipInstallationRequirementsList context)
    {
        if (context == null || context.agency == null || context.installation == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (loc == null)
        {
            return false;
        }

        if (TryGetSimulation(out Simulation sim) == false)
        {
            return false;
        }

        // One row per milestone the installation depends on, marked met when the agency has
        // completed that milestone; an installation with no dependencies adds nothing but still
        // returns true.
        foreach (string requirement in context.installation.milestoneDependencies)
        {
            var element = stats.Reuse();
            bool requirementMet = sim.HasAgencyCompletedMilestone(context.agency, requirement);

            element.Set(loc.Localise("Name_" + requirement), requirementMet, requirementMet);
        }

        return true;
    }

    /// <summary>
    /// Adds, in turn, an objective divider, the challenge summary, a reward divider, the reward
    /// text and the turns remaining, each through its own Reuse call.
    /// </summary>
    private bool SetContent(TutorialTooltipMilestoneChallengeContext context)
    {
        if (context == null || context.milestoneChallenge == null || context.agency == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (loc == null)
        {
            return false;
        }

        // Create an objective header.
        dividers.Reuse().Set("Tooltip_Divider_Objective");

        // Set the description of the objective.
        {
            // Gather variables.
            var vars = GetMilestoneChallengeVariables(context.milestoneChallenge);

            // Generate text.
            emphasis.Reuse().text = loc.Localise(context.milestoneChallenge.ChallengeSummaryLocalisationTag, vars);
        }

        // Create a reward header.
        dividers.Reuse().Set("Tooltip_Divider_Reward");

        // Set the description of the rewards.
        {
            // Gather variables.
            var vars = GetRewardVariables(context.milestoneChallenge);

            // Generate text.
            emphasis.Reuse().text = loc.Localise("Tooltip_MilestoneChallenge_Reward_" + context.milestoneChallenge.Reward, vars);
        }

        // Set the turns remaining.
        {
            int turnsRemaining = context.agency.ChallengeTurnsRemaining();
            string turnsRemainingText = loc.Localise("Tooltip_MilestoneChallenge_TurnsRemaining", new Dictionary<string, string>()
            {
                { "turnsRemaining", turnsRemaining.ToString() }
            });

            // The turns-remaining line is preceded by a line break and wrapped in the Emphasis
            // style, unlike the two texts above it.
            emphasis.Reuse().text = "<br><style=\"Emphasis\">" + turnsRemainingText + "</style>";
        }

        return true;
    }

    /// <summary>
    /// Builds the placeholder values for a challenge summary by challenge type; the two plain
    /// CompleteMilestones types, and any type not listed, get an empty dictionary.
    /// </summary>
    private static Dictionary<string, string> GetMilestoneChallengeVariables(Model.MilestoneChallenge.MilestoneChallenge milestoneChallenge)
    {
        var vars = new Dictionary<string, string>();

        switch (milestoneChallenge.Type)
        {
            case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestoneNamed:
            case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestoneNamedAtRank:
                // The mission value is the Name_ tag itself, not its localised text, whereas the
                // rival agency below is passed already localised.
                vars.Add("mission", "Name_" + milestoneChallenge.MissionID);
                break;
            case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestoneBeforeAgency:
                vars.Add("mission", "Name_" + milestoneChallenge.MissionID);
                vars.Add("agency", milestoneChallenge.rivalAgency.NameLocalised);
                break;
            case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestones:
            case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestonesAtRank:
                break;
        }

        return vars;
    }

    private bool SetContent(TutorialTooltipFundsIncomeContext context)
    {
        if (context == null || context.agency == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (loc == null)
        {
            return false;
        }

        if (TryGetSimulation(out Simulation sim) == false)
        {
            return false;
        }

        dividers.Reuse().Set("Tooltip_Divider_CurrentIncome");

        int income = sim.GetAgencyGovernmentIncome(context.agency);
        // Income is labelled with the current tier, not tier + 1 as in the funding slider, so tier
        // 2 is shown as II.
        string tier = MathUtility.ToRoman(context.agency.fundingTier);

        var element = stats.Reuse();
        element.Set(tier, loc.Localise("Tooltip_Funds_Income_Stat"), Data.instance.FormatCost(income, false, true));

        return true;
    }

    private bool SetContent(TutorialTooltipFundsUpkeepContext context)
    {
        if (context == null || context.agency == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (loc == null)
        {
            return false;
        }

        if (TryGetSimulation(out Simulation sim) == false)
        {
            return false;
        }

        // The Upkeep divider is created lazily by the first positive upkeep line, so it appears at
        // most once and only above at least one row.
        bool hasHeader = false;
        void CreateHeader()
        {
            if (hasHeader)
            {
                return;
            }

            dividers.Reuse().Set("Tooltip_Divider_Upkeep");
            hasHeader = true;
        }

        // Crew
        int crewUpkeep = Simulation.GetAgencyAstronautSalaries(context.agency);
        if (crewUpkeep > 0)
        {
            CreateHeader();

            var element = stats.Reuse();
            element.Set(ViewData.AstronautsIcon, loc.Localise("Tooltip_Funds_UpkeepCrew_Stat"), Data.instance.FormatCost(crewUpkeep, false, true));
        }

        // Buildings
        int buildingUpkeep = sim.GetAgencyBuildingsUpkeep(context.agency);
        if (buildingUpkeep > 0)
        {
            CreateHeader();

            var element = stats.Reuse();
            element.Set(ViewData.BuildingsIcon, loc.Localise("Tooltip_Funds_UpkeepBuildings_Stat"), Data.instance.FormatCost(buildingUpkeep, false, true));
        }

        // Installations
        int installationUpkeep = sim.GetAgencyInstallationUpkeep(context.agency);
        if (installationUpkeep > 0)
        {
            CreateHeader();

            var element = stats.Reuse();
            element.Set(ViewData.InstallationsIcon, loc.Localise("Tooltip_Funds_UpkeepInstallations_Stat"), Data.instance.FormatCost(installationUpkeep, false, true));
        }

        // Returns true however many upkeep rows were added, including none.
        return true;
    }

    private bool SetContent(TutorialTooltipScienceIncomeContext context)
    {
        if (context == null || context.agency == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (loc == null)
        {
            return false;
        }

        // Same lazy header as in the upkeep overload: the income divider appears once, before the
        // first positive science source; this overload does not need the simulation.
        bool hasHeader = false;
        void CreateHeader()
        {
            if (hasHeader)
            {
                return;
            }

            dividers.Reuse().Set("Tooltip_Divider_CurrentIncome");
            hasHeader = true;
        }

        // Buildings
        if (context.BuildingScience > 0)
        {
            CreateHeader();
            
            var element = stats.Reuse();
            element.Set(ViewData.BuildingsIcon, loc.Localise("Tooltip_Science_IncomeBuildings_Stat"), Data.instance.FormatScience(context.BuildingScience, false, false));
        }

        // Missions
        if (context.MissionScience > 0)
        {
            CreateHeader();

            var element = stats.Reuse();
            element.Set(ViewData.MissionsIcon, loc.Localise("Tooltip_Science_IncomeMissions_Stat"), Data.instance.FormatScience(context.MissionScience, false, false));
        }

        // Installations
        if (context.InstallationScience > 0)
        {
            CreateHeader();

            var element = stats.Reuse();
            element.Set(ViewData.InstallationsIcon, loc.Localise("Tooltip_Science_IncomeInstallations_Stat"), Data.instance.FormatScience(context.InstallationScience, false, false));
        }

        return true;
    }

    private bool SetContent(TutorialTooltipDiplomacyContext context)
    {
        if (context == null || context.diplomacy == null)
        {
            return false;
        }

        var diplomacyElement = diplomacy.Reuse();
        diplomacyElement.Set(context.diplomacy.statusPoints, context.increase);

        return true;
    }

    /// <summary>
    /// Builds the reward placeholders for a challenge by reward type; any other reward type gets an
    /// empty dictionary.
    /// </summary>
    private static Dictionary<string, string> GetRewardVariables(Model.MilestoneChallenge.MilestoneChallenge milestoneChallenge)
    {
        var vars = new Dictionary<string, string>();

        switch (milestoneChallenge.Reward)
        {
            case Model.MilestoneChallenge.MilestoneChallenge.RewardType.Funds:
                vars.Add("value", Data.instance.FormatCost(milestoneChallenge.FundsReward, false, true));
                break;
            case Model.MilestoneChallenge.MilestoneChallenge.RewardType.VehicleResearch:
            case Model.MilestoneChallenge.MilestoneChallenge.RewardType.BaseResearch:
            case Model.MilestoneChallenge.MilestoneChallenge.RewardType.MissionResearch:
                // The cost reduction is turned into a whole-number percentage: 0.25 becomes 25
                // with the N0 format. The months value comes from ScienceReward.
                vars.Add("value", (milestoneChallenge.ScienceCostReduction * 100f).ToString("N0"));
                vars.Add("months", milestoneChallenge.ScienceReward.ToString());
                break;
        }

        return vars;
    }

    private bool SetContent(TutorialTooltipContractorEffectsContext context)
    {
        if (context == null || context.contractor == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (loc == null)
        {
            return false;
        }

        // Set the contractor effects.
        foreach (var effect in context.contractor.effects)
        {
            // Each effect line is coloured by whether the effect is negative, using the serialized
            // colours as six-digit hex in a rich-text colour tag.
            string colour = ColorUtility.ToHtmlStringRGB(effect.IsEffectNegative() ? negativeColor : positiveColor);

            int modifier;
            // The simulation is looked up for every effect; when it is present, the value is
            // adjusted for the agency and for the construction traits of the context vehicle and
            // payload, either of which may be null.
            if (TryGetSimulation(out Simulation sim))
            {
                modifier = sim.GetAgencyContractorEffectValue(context.agency, effect, context.vehicle?.ConstructionTrait, context.payload?.ConstructionTrait);
            }
            else
            {
                // Return the raw value if the simulation is unavailable.
                modifier = effect.value;
            }

            string effectOneLine = loc.Localise($"Effect_Contractor_{effect.effectType}_OneLine", new Dictionary<string, string>()
            {
                { "modifier", modifier.ToString() }
            });
            emphasis.Reuse().text = "<color=#" + colour + ">" + effectOneLine + "</color>";
        }

        return true;
    }

    private bool SetContent(TutorialTooltipResourceObjectiveListContext context)
    {
        if (context == null || context.modifier == null || context.resources == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;

        // Builds one row per modifier rule and marks it met against the resource's current value,
        // which is read fresh for each row.
        void CreateItem(MissionResourceModifier.Modifier mod)
        {
            var element = stats.Reuse();
            int resourceValue = context.resources.GetCurrentResourceValue(context.modifier.resourceName);
            bool meetsCriteria;
            switch (mod.type)
            {
                // The critical rules count as met while the value stays on the safe side of the
                // limit: with an amount of 10, a value of 9 meets the greater-than-or-equal rule
                // and a value of 11 meets the less-than-or-equal rule.
                case MissionResourceModifier.Modifier.EType.Critical_GreaterThanOrEqualTo:
                    meetsCriteria = resourceValue < mod.amount;
                    break;
                case MissionResourceModifier.Modifier.EType.Critical_LessThanOrEqualTo:
                    meetsCriteria = resourceValue > mod.amount;
                    break;
                case MissionResourceModifier.Modifier.EType.Precision:
                    meetsCriteria = resourceValue == mod.amount;
                    break;
                // The range is inclusive at both ends: with min 3 and max 5, the values 3, 4 and 5
                // all meet it.
                case MissionResourceModifier.Modifier.EType.PrecisionRange:
                    meetsCriteria = resourceValue >= mod.min && resourceValue <= mod.max;
                    break;
                default:
                    meetsCriteria = false;
                    break;
            }

            // All three numbers are always supplied, and each rule's text picks the ones it needs.
            var locVars = new Dictionary<string, string>()
            {
                { "value", mod.amount.ToString() },
                { "min", mod.min.ToString() },
                { "max", mod.max.ToString() }
            };

            string text = loc.Localise($"Tooltip_Gameplay_Rule_{mod.type}", locVars);

            element.Set(text, meetsCriteria, meetsCriteria);
        }

        // This check runs before any row is built, because CreateItem is only called from the loop
        // below, which never runs once this returns.
        if (loc == null)
        {
            return false;
        }

        // Only the four rule types CreateItem can judge get rows; any other type is skipped rather
        // than shown as unmet.
        foreach (MissionResourceModifier.Modifier mod in context.modifier.modifiers)
        {
            // Only display supported modifiers.
            if (mod.type == MissionResourceModifier.Modifier.EType.Critical_GreaterThanOrEqualTo
                || mod.type == MissionResourceModifier.Modifier.EType.Critical_LessThanOrEqualTo
                || mod.type == MissionResourceModifier.Modifier.EType.Precision
                || mod.type == MissionResourceModifier.Modifier.EType.PrecisionRange)
            {
                CreateItem(mod);
            }
        }

        return true;
    }

    private bool SetContent(TutorialTooltipEmphasisContext context)
    {
        if (context == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (loc == null)
        {
            return false;
        }

        // Create emphasized text
        string tag = context.GetLocalisationTag(out var objects);
        string value = loc.Localise(tag, ConvertToStringDict(objects));
        // Request-effect contexts, and contexts that turn styling off, get the plain localised
        // text; all others are wrapped in the Emphasis style.
        emphasis.Reuse().text = context is TutorialTooltipRequestEffectContext || !context.useEmphasisStyling
            ? value
            : "<style=\"Emphasis\">" + value + "</style>";

        return true;
    }

    private bool SetContent(TutorialTooltipMarsReadinessContext context)
    {
        if (context == null || context.agency == null)
        {
            return false;
        }

        Localisation loc = ScriptableObjectSingleton<Localisation>.instance;
        if (loc == null)
        {
            return false;
        }

        string iconHash = GetColourHash(positiveColor);
        // An upward arrow at 80% size, tinted with the positive colour, shown in front of a value
        // whenever it is an increase.
        string valueIcon = $"<size=80%><sprite name=\"ArrowUp\" color={iconHash}></size>";

        if (TryGetSimulation(out Simulation sim) == false)
        {
            return false;
        }

        // Create a category progress element.
        if (context.TryGetCategoryPercentage(out int categoryProgress, out int categoryIncrease))
        {
            bool isCompleted = context.research != null && sim.HasAgencyCompletedResearch(context.agency, context.research.id);

            var categoryDetails = context.GetCategoryLoc();

            var categoryElement = statSliders.Reuse();
            categoryElement.Set(
                categoryDetails.Item1,
                loc.Localise(categoryDetails.Item2), 
                categoryIncrease > 0 ?
                    $"{valueIcon} {categoryIncrease}%" :
                    $"{categoryProgress}%",
                categoryProgress,
                100,
                isCompleted == false,
                isCompleted);
            // The increase segment is never negative: an increase of -3 is drawn as 0.
            categoryElement.SetSliderIncrease(categoryIncrease >= 0 ? categoryIncrease : 0);
        }

        // Create a total progress element.
        if (context.ShouldShowTotalMarsReadiness)
        {
            // The total row compares the returned percentage with the MarsReadiness instance's own
            // percentage. For example, 40 returned and 45 from the instance give an increase of 5,
            // shown as the arrow and 5%; with no instance the increase is 0 and 40% is shown.
            int maxProgress = context.GetPercentage(out MarsReadiness marsReadiness);
            int progressIncrease = marsReadiness != null ?
                marsReadiness.GetPercentage() - maxProgress :
                0;

            var totalElement = statSliders.Reuse();
            totalElement.Set(ViewData.GetMarsReadinessOverallSprite,
                loc.Localise("Tooltip_Reward_MarsReadiness_Header"),
                progressIncrease > 0 ?
                    $"{valueIcon} {progressIncrease}%" :
                    $"{maxProgress}%",
                maxProgress,
                100,
                true,
                false);
            totalElement.SetSliderIncrease(progressIncrease >= 0 ? progressIncrease : 0);
        }

        return true;
    }

    /// <summary>
    /// Formats a colour for rich-text tags as # plus six uppercase hex digits, so pure red becomes
    /// #FF0000; alpha is dropped.
    /// </summary>
    private static string GetColourHash(Color c)
    {
        return "#" + ColorUtility.ToHtmlStringRGB(c);
    }

    /// <summary>
    /// Converts the output of `GetLocalisationTag` into a dictionary for compatibility with <see cref="Localisation.Localise"/>.
    /// </summary>
    public static Dictionary<string, string> ConvertToStringDict(params object[] args)
    {
        // A null array, meaning no arguments, gives an empty dictionary.
        if (args == null)
        {
            return new Dictionary<string, string>();
        }
        // An odd count cannot form key and value pairs, so an error is logged and an empty
        // dictionary is returned, leaving every placeholder unfilled.
        if (args.Length % 2 != 0)
        {
            Debug.LogError($"[{nameof(TutorialTooltipContent)}] pairs of args are required.");
            return new Dictionary<string, string>();
        }

        Dictionary<string, string> dict = new();
        string key = string.Empty;

        // Even indices are keys and odd indices are the values for them, so ("value", 5, "name",
        // "X") gives value = "5" and name = "X". A repeated key makes Dictionary.Add throw, and a
        // null element throws on ToString.
        for (int i = 0, count = args.Length; i < count; ++i)
        {
            if ((i % 2) == 0)
            {
                // Setting key.
                key = args[i].ToString();
            }
            else
            {
                string value = args[i].ToString();
                dict.Add(key, value);
            }
        }

        return dict;
    }

    /// <summary>
    /// Reads the simulation from the global Controller and returns false when either the controller
    /// or its simulation is missing, leaving the out value null.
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
