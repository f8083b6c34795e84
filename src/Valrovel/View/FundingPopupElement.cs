/*
 * Shows a funding-review popup: the agency's support change since the previous review, a two-layer
 * slider for progress through funding tiers, and the current and next tier budgets. SetupContent
 * fills the texts, sets the slider to its state at the previous review, and queues paused tweens
 * in tweenAnimations, one fill tween per tier crossed plus the tier-up and budget effects.
 * OnFocused then lays those tweens back to back in one DOTween sequence and empties the queue, so
 * SetupContent has to run before focus for any slider animation to play. When the sequence
 * completes, early or through Skip, its callback reapplies the cached fill amounts and colours. It
 * also swaps the skip button for the accept button.
 */
using System.Collections.Generic;
using Valrovel.Common.Utilities;
using static Valrovel.Data;
using static Valrovel.View.Utility.TweenAnimations;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Valrovel.View.Utility;

namespace Valrovel.View
{
    public class FundingPopupElement : AstroPopupElement
    {
        [Header("Icon")]
        [SerializeField] private Sprite fallbackSprite;
        [SerializeField] private Image iconEvent;
        [Header("Tweens")]
        [SerializeField] private TweenGroupFadeScale fundingPanel;
        [SerializeField] private TweenGroupFadeMove publicSupport;
        [SerializeField] private TweenGroupFadeScale tierUp;
        [SerializeField] private TweenGroupFadeMoveText currentTierTween;
        [SerializeField] private TweenGroupFadeMoveText nextTierTween;
        [SerializeField] private TweenGroupFadeScale budgetIn;
        [Header("Slider")]
        [SerializeField] private Color originalColor;
        [SerializeField] private Color increaseColor;
        [SerializeField] private Color decreaseColor;
        [SerializeField] private Image sliderBackground;
        [SerializeField] private Image sliderForeground;
        [Header("Content")]
        [SerializeField] private TextSetter supportChangeValue;
        [SerializeField] private TextSetter currentTierValue;
        [SerializeField] private TextSetter nextTierValue;
        [Header("Buttons")]
        [SerializeField] private Button skipButton;
        [SerializeField] private Button acceptButton;
        [Header("Glyphs")]
        [SerializeField] private AstroActionGlyph skipGlyph;
        [SerializeField] private AstroActionGlyph acceptGlyph;
        
        private Vector2 currentTierValuePosCache;
        private Vector2 nextTierValuePosCache;
        private Sequence tweenSeq;
        /// <summary>
        /// Paused tweens queued by PrepareSliderAnimations, PrepareLevelUpTween and
        /// UpdateTierBudgets. The order they are added is the order they play in OnFocused.
        /// </summary>
        private readonly List<Tween> tweenAnimations = new List<Tween>();
        /// <summary>
        /// Agency's tier after the review. It is set in PrepareSliderAnimations and read by the
        /// sequence's completion callback to choose between the full-bar state and the cached
        /// state.
        /// </summary>
        private int reachedTier;
        
        /// <summary>
        /// Final fill amounts and colours the slider should show. They are written while the bar
        /// and tweens are prepared and reapplied when the sequence completes, so skipping lands on
        /// the same picture as a full playback.
        /// </summary>
        private float sliderBackgroundCache;
        private float sliderForegroundCache;
        private Color sliderBackgroundColorCache;
        private Color sliderForegroundColorCache;
        
        private Simulation Sim => client.simulation;

        public override void AstroInitialise(Controller ac)
        {
            base.AstroInitialise(ac);

            // The anchored positions read here are the rest positions that UpdateTierBudgets later
            // moves the tier texts to. Each start position sits 108 units lower on y.
            currentTierValuePosCache = currentTierTween.rect.anchoredPosition;
            currentTierTween.startPos = currentTierValuePosCache - new Vector2(0, 108.0f);
            
            nextTierValuePosCache = nextTierTween.rect.anchoredPosition;
            nextTierTween.startPos = nextTierValuePosCache - new Vector2(0, 108.0f);
            
            skipButton.onClick.AddListener(Skip);
            acceptButton.onClick.AddListener(ExitContext);

            skipGlyph.SetUIStateController(controller);
            acceptGlyph.SetUIStateController(controller);
            // Both glyphs show the same action because only one of the two buttons is active at a
            // time, and ConfirmAction picks whichever one is.
            skipGlyph.action = UIAction.Navigate_Additional_Action_1.ToString();
            acceptGlyph.action = UIAction.Navigate_Additional_Action_1.ToString();
            skipGlyph.Refresh();
            acceptGlyph.Refresh();
            SetAction(UIAction.Navigate_Additional_Action_1, ConfirmAction);
        }

        public override void Initialise(UIStateController controller)
        {
            base.Initialise(controller);

            Priority = ViewData.GetFundingReviewQueuePriority;
        }

        /// <summary>
        /// Routes the bound input action to the visible button. While the sequence runs, the input
        /// skips it. After the sequence completes, the input closes the popup.
        /// </summary>
        private void ConfirmAction()
        {
            AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
            if (skipButton.isActiveAndEnabled && skipButton.interactable)
            {
                Skip();
            }
            else if (acceptButton.isActiveAndEnabled && acceptButton.interactable)
            {
                ExitContext();
            }
        }

        private void Skip()
        {
            // Completing jumps the sequence to its end, which runs its OnComplete callback and
            // sets the final slider and text state. The null check covers a call made before any
            // focus has built a sequence.
            tweenSeq?.Complete();
        }
        
        protected override void OnFocused()
        {
            base.OnFocused();

            AudioManager.Instance.Play(AudioClipId.SFX_EventOpen);
            
            // Resets the panel tween group before the new sequence animates it in.
            fundingPanel.SetDefault();
            tweenSeq = DOTween.Sequence();
            
            tweenSeq.Insert(1.5f, TweenAnimations.ScaleAndFade(fundingPanel));
            tweenSeq.Insert(2.5f, TweenAnimations.MoveAndFade(publicSupport, new Vector2(0, -70.0f)));
            
            // Queued tweens start at 3.5 seconds, after the panel (1.5 s) and public-support (2.5
            // s) entries. Each tween begins when the previous one ends. For example, two
            // one-second fill tweens start at 3.5 and 4.5, and the budget tween then starts at
            // 5.5.
            float totalTime = 3.5f;
            foreach (var tween in tweenAnimations)
            {
                tweenSeq.Insert(totalTime, tween);
                totalTime += tween.Duration();
            }

            // The queued tweens now belong to this sequence. Clearing the list stops a later focus
            // from inserting them again.
            tweenAnimations.Clear();
            
            tweenSeq.Insert(totalTime, TweenAnimations.ScaleAndFade(budgetIn));
            
            tweenSeq.OnStart(() =>
            {
                skipButton.gameObject.SetActive(true);
                acceptButton.gameObject.SetActive(false);
            });
            
            tweenSeq.OnComplete(() =>
            {
                skipButton.gameObject.SetActive(false);
                acceptButton.gameObject.SetActive(true);
                
                // Builds the final state from the simulation's current tier rather than from the
                // interpolated text values left by the tweens.
                FundingTier reachedTierTemp = Sim.GetAgencyFundingTier(agency);
                
                int monthlyIncome = MathUtility.RoundToInt(reachedTierTemp.monthlyIncome * agency.monthlyIncomeMultiplier);
                // At the top tier there is no next tier, so the foreground is shown full and both
                // budget values show the same income.
                if (Sim.IsAgencyTopFundingTier(agency, reachedTier)) // Bar has reached end tier
                {
                    sliderForeground.fillAmount = 1.0f;
                    sliderForeground.color = originalColor;
                    
                    SetMaxTierTexts(reachedTierTemp);
                    
                    variables.Set("currentTierBudget",
                                    Sim.GetAgencyGovernmentIncome(agency, monthlyIncome).ToString("#,##K"),
                                    "nextTierBudget", 
                                    Sim.GetAgencyGovernmentIncome(agency, monthlyIncome).ToString("#,##K"));
                    return;
                }
                
                FundingTier reachedNextTierTemp = Sim.GetAgencyFundingTier(agency, reachedTier + 1);
                
                int reachedMaxSupport = Sim.GetAgencyFundingTierRequiredSupport(agency, reachedNextTierTemp);
                int nextMonthlyIncome = MathUtility.RoundToInt(reachedNextTierTemp.monthlyIncome * agency.monthlyIncomeMultiplier);
                
                // Restores the fills and colours recorded during setup. After a tier-up, the
                // foreground cache is 0, so only the background fill remains in the new tier.
                sliderForeground.fillAmount = sliderForegroundCache;
                sliderBackground.fillAmount = sliderBackgroundCache;
                
                sliderForeground.color = sliderForegroundColorCache;
                sliderBackground.color = sliderBackgroundColorCache;
                
                SetTierTexts(reachedTierTemp, reachedNextTierTemp, reachedMaxSupport, agency.support);
                
                variables.Set("currentTierBudget",
                                Sim.GetAgencyGovernmentIncome(agency, monthlyIncome).ToString("#,##K"),
                                "nextTierBudget", 
                                Sim.GetAgencyGovernmentIncome(agency, nextMonthlyIncome).ToString("#,##K"));
            });
        }
        
        protected override void PlayClose()
        {
            base.PlayClose();
            
            AudioManager.Instance.Play(AudioClipId.SFX_EventClose);

            // Closing the popup hands control back to the client viewer's default context.
            astroController.clientViewer.EnterDefaultContext();
        }
        
        public void SetupContent()
        {
            PopulateIcon();
            
            // The previous review is taken to be exactly one funding interval earlier. For
            // example, at turn 12 with an interval of 3, support is compared with turn 9; support
            // of 540 against 500 gives a change of +40.
            int turn = Sim.universe.turn;
            int fundingInterval = Sim.gamedata.rules.fundingReviewInterval;
            Date currentDate = Sim.gamedata.GetDate(turn);
            Date nextDate = Sim.gamedata.GetDate(turn + fundingInterval);
            
            int agencyLastSupport = Sim.GetAgencySupportAtTurn(agency, turn - fundingInterval);
            int agencySupportChange = agency.support - agencyLastSupport;
            
            variables.Set(new object[]
                          {
                              "currentMonth", currentDate.month.ToString(),
                              "currentYear", currentDate.year,
                              "funding_interval", fundingInterval,
                              "month", ScriptableObjectSingleton<Localisation>.instance.Localise($"Month_{nextDate.month}"),
                              "year", nextDate.year
                          });
            
            SetSupportChange(agencySupportChange);
            // The initial bar state must be set before the animations are prepared, because
            // PrepareSliderAnimations may overwrite the fill and colour caches that this step
            // fills.
            SetupInitialBarState(turn, fundingInterval, agencyLastSupport);
            PrepareSliderAnimations(turn, fundingInterval, agencyLastSupport, agencySupportChange);
        }

        /// <summary>
        /// Draws the slider as it stood at the previous review. Both layers get the same fill here,
        /// so the difference between them only appears once a fill tween runs.
        /// </summary>
        private void SetupInitialBarState(int turn, int fundingInterval, int supportLastReview)
        {
            FundingTier reachedTierTemp = Sim.GetAgencyFundingTierAtTurn(agency, turn - fundingInterval);
            FundingTier currentTierTemp = Sim.GetAgencyFundingTier(agency);
            sliderBackgroundColorCache = increaseColor;
            sliderForegroundColorCache = originalColor;
            // The check uses the tier held at the previous review. If that tier was already the
            // top one, the bar is simply full.
            if (Sim.IsAgencyTopFundingTier(agency, reachedTierTemp.tier))	// We have reached the highest funding tier
			{
                sliderForeground.fillAmount = sliderForegroundCache = 1.0f;
                sliderForeground.color = sliderForegroundColorCache = originalColor;
                SetMaxTierTexts(currentTierTemp);
                string monthlyIncome = Sim.GetAgencyGovernmentIncome(agency, MathUtility.RoundToInt(currentTierTemp.monthlyIncome * agency.monthlyIncomeMultiplier)).ToString("#,##K");
                variables.Set("currentTierBudget", monthlyIncome, "nextTierBudget", monthlyIncome);
            }
            else // We are currently not at the highest funding tier
            {
                FundingTier nextTierTemp = Sim.GetAgencyFundingTier(agency, reachedTierTemp.tier + 1);

                int reachedMin = Sim.GetAgencyFundingTierRequiredSupport(agency, reachedTierTemp);
                int reachedMax = Sim.GetAgencyFundingTierRequiredSupport(agency, nextTierTemp);

                SetTierTexts(reachedTierTemp, nextTierTemp, reachedMax, supportLastReview);
                string reachedIncome = Sim.GetAgencyGovernmentIncome(agency, MathUtility.RoundToInt(reachedTierTemp.monthlyIncome * agency.monthlyIncomeMultiplier)).ToString("#,##K");
                string nextIncome = Sim.GetAgencyGovernmentIncome(agency, MathUtility.RoundToInt(nextTierTemp.monthlyIncome * agency.monthlyIncomeMultiplier)).ToString("#,##K");
                variables.Set("currentTierPublicSupport", reachedMin.ToString("N0"), "currentPublicSupport", supportLastReview.ToString("N0"), "requiredPublicSupport", reachedMax.ToString("N0"), "currentTierBudget", reachedIncome, "nextTierBudget", nextIncome);
                
                // For example, with a tier range of 1,000 to 2,000 and 1,250 support at the last
                // review, both layers are set to 0.25.
                float percent = GetPercentage(reachedMin, reachedMax, supportLastReview);
                
                sliderBackground.fillAmount = sliderBackgroundCache = percent;
                sliderForeground.fillAmount = sliderForegroundCache = percent;
            }
        }
        
        /// <summary>
        /// Queues one fill tween for each tier from the previous-review tier up to the current
        /// tier, stopping before the top tier because it has no next tier to measure against. If
        /// the tier went down, the start index is above the end index and the loop body never runs,
        /// so no fill tween is queued.
        /// </summary>
        private void PrepareSliderAnimations(int turn, int fundingInterval, int supportLastReview, int supportChange)
        {
            // The tier-up graphic is enabled but fully transparent, so its later scale-and-fade
            // tween can reveal it.
            tierUp.rect.gameObject.SetActive(true);
            tierUp.canvas.alpha = 0;
            
            FundingTier reachedTierTemp = Sim.GetAgencyFundingTierAtTurn(agency, turn - fundingInterval);
            FundingTier currentTierTemp = Sim.GetAgencyFundingTier(agency);
            reachedTier = currentTierTemp.tier;

            if (Sim.IsAgencyTopFundingTier(agency, reachedTierTemp.tier)) { return; }
            
            bool showTierUp = false;
            for (int screenTierIndex = reachedTierTemp.tier; screenTierIndex <= currentTierTemp.tier; screenTierIndex++)
            {
                if (screenTierIndex >= Sim.GetAgencyTopTier(agency)) { break; }
                
                FundingTier screenTier = Sim.GetAgencyFundingTier(agency, screenTierIndex);
                FundingTier nextTier = Sim.GetAgencyFundingTier(agency, screenTierIndex + 1);
				
                int screenMin = Sim.GetAgencyFundingTierRequiredSupport(agency, screenTier);
                int screenMax = Sim.GetAgencyFundingTierRequiredSupport(agency, nextTier);
                int supportUntilNextTier = screenMax - agency.support;
                // Support is clamped to this tier's range, so a tier that was passed fills to
                // exactly 1. For example, with a range of 1,000 to 2,000 and support of 2,300, the
                // fill is 1.
                float finalFill = GetPercentage(screenMin, screenMax, agency.support);
				
                // For a drop, the foreground shrinks and uncovers the background, shown in the
                // decrease colour, behind it. For a rise, the background grows ahead of the
                // foreground in the increase colour.
                if (supportChange < 0)
                {
                    sliderBackground.color = sliderBackgroundColorCache = decreaseColor;
                    sliderForeground.color = sliderForegroundColorCache = originalColor;
					
                    // The assignment inside the call stores the target fill in the cache. On each
                    // loop iteration it is overwritten, so the last tier shown decides the fill
                    // restored at completion.
                    Tweener decreaseSupportTween = sliderForeground
                                                   .DOFillAmount(sliderForegroundCache = finalFill, 1)
                                                   .OnStart(() =>
                                                    {
                                                        // The fill starts at last-review support clamped to
                                                        // this tier's minimum. The first tier therefore
                                                        // starts where the bar was, and later tiers start
                                                        // empty.
                                                        sliderForeground.fillAmount = GetPercentage(screenMin, screenMax, Mathf.Max(supportLastReview, screenMin));
                                                    })
                                                   .Pause()
                                                   .OnUpdate(() =>
                                                    {
                                                        // Converts the animated fill back to a support
                                                        // figure for the texts. For example, a fill of 0.4
                                                        // in a 1,000 to 2,000 range shows 1,400.
                                                        int currentSupportRounded = Mathf.RoundToInt(Mathf.Lerp(screenMin, screenMax,
                                                                                                                sliderForeground.fillAmount));
                                                        SetTierTexts(screenTier, nextTier, screenMax, currentSupportRounded);
                                                    })
                                                   .OnComplete(() =>
                                                    {
                                                        SetTierTexts(screenTier, nextTier, screenMax, agency.support);
                                                    });
					
                    tweenAnimations.Add(decreaseSupportTween);
                }
                else if (supportChange > 0)
                {
                    sliderBackground.color = sliderBackgroundColorCache = increaseColor;
                    sliderForeground.color = sliderForegroundColorCache = originalColor;
					
                    Tweener increaseSupportTween = sliderBackground
                                                   .DOFillAmount(sliderBackgroundCache = finalFill, 1)
                                                   .OnStart(() =>
                                                    {
                                                        sliderBackground.fillAmount = GetPercentage(screenMin, screenMax, Mathf.Max(supportLastReview, screenMin));
                                                    })
                                                   .Pause()
                                                   .OnUpdate(() =>
                                                    {
                                                        int currentSupportRounded = Mathf.RoundToInt(Mathf.Lerp(screenMin, screenMax,
                                                                                                                sliderBackground.fillAmount));
                                                        SetTierTexts(screenTier, nextTier, screenMax, currentSupportRounded);
                                                    });

                    // If support reached the next tier's requirement, this tween ends by resetting
                    // the tier-up graphic for the level-up tween that follows it in the queue.
                    if (supportUntilNextTier <= 0)
                    {
                        increaseSupportTween.OnComplete(tierUp.SetDefault);
                    }
                    else
                    {
                        increaseSupportTween.OnComplete(() =>
                        {
                            SetTierTexts(screenTier, nextTier, screenMax, agency.support);
                        });
                    }
					
                    tweenAnimations.Add(increaseSupportTween);
                }
				
                // The level-up tween is queued after this tier's fill tween, so it plays once the
                // bar has filled.
                if (supportUntilNextTier <= 0)
                {
                    showTierUp = true;
                    PrepareLevelUpTween(screenTierIndex + 1, currentTierTemp, supportLastReview);
                }
            }
            
            if (showTierUp)
            {
                // After a tier-up, the final foreground fill is reset to 0. The budget tween is
                // queued last, so the budget texts change after every tier animation.
                sliderForegroundCache = 0;
                if (Sim.IsAgencyTopFundingTier(agency, currentTierTemp.tier))
                {
                    // At the top tier there is no following tier, so the current tier is shown in
                    // both budget slots.
                    UpdateTierBudgets(currentTierTemp, currentTierTemp);
                }
                else
                {
                    FundingTier next = Sim.GetAgencyFundingTier(agency, currentTierTemp.tier + 1);
                    UpdateTierBudgets(currentTierTemp, next);
                }
            }
        }
        
        // New funding tier reached
        private void PrepareLevelUpTween(int currentScreenTier, FundingTier newTier, int supportLastReview)
        {
            // Queues the tier-up effect. Its start callback redraws the bar for the newly reached
            // tier.
            if (Sim.IsAgencyTopFundingTier(agency, currentScreenTier)) // New max funding tier and new text values
            {
                tweenAnimations.Add(TweenAnimations.ScaleAndFade(tierUp.rect, tierUp.canvas, 1.5f, 0, 0.25f, Ease.OutQuad)
                                              .Pause()
                                              .OnStart(() =>
                                               {
                                                   SetMaxTierTexts(newTier);
                                                   // Reaching the top tier shows a full foreground with
                                                   // no background progress, matching the full-bar
                                                   // state used elsewhere for the top tier.
                                                   sliderBackground.fillAmount = 0;
                                                   sliderForeground.fillAmount = 1;
                                               }));
            }
            else // Level up animation, new text values for next tier
            {
                FundingTier tempTier = Sim.GetAgencyFundingTier(agency, currentScreenTier);
                FundingTier tempNextTier = Sim.GetAgencyFundingTier(agency, currentScreenTier + 1);
                int tempMin = Sim.GetAgencyFundingTierRequiredSupport(agency, tempTier);
                int tempMax = Sim.GetAgencyFundingTierRequiredSupport(agency, tempNextTier);
                // The new tier is first shown at its own required support, so the background
                // starts at that point. The foreground uses last-review support, which clamps to 0
                // when last-review support is below the new tier's minimum.
                int support = tempTier.requiredSupport;
                
                tweenAnimations.Add(TweenAnimations.ScaleAndFade(tierUp.rect, tierUp.canvas, 1.5f, 0, 0.25f, Ease.OutQuad)
                                              .Pause()
                                              .OnStart(() =>
                                               {
                                                   SetTierTexts(tempTier, tempNextTier, tempMax, support);
                                                   sliderBackground.fillAmount = GetPercentage(tempMin, tempMax, support);
                                                   sliderForeground.fillAmount = GetPercentage(tempMin, tempMax, supportLastReview);
                                               }));
            }
        }

        private void UpdateTierBudgets(FundingTier currentTier, FundingTier nextTier)
        {
            // The two budget texts move and fade together. The sequence stays paused so that the
            // outer sequence drives its timing.
            Sequence tierBudgetTween = DOTween.Sequence();
            
            tierBudgetTween.Join(TweenAnimations.MoveAndFade(currentTierTween, currentTierValuePosCache, 1, 0.45f, false));
            tierBudgetTween.Join(TweenAnimations.MoveAndFade(nextTierTween, nextTierValuePosCache, 1, 0.45f, false));
            
            tierBudgetTween.Pause().OnStart(() =>
            {
                // Resets both texts to their defaults just before they animate to the cached rest
                // positions. The budget values are swapped at that same moment.
                currentTierTween.SetDefault();
                nextTierTween.SetDefault();

                // With this custom numeric format, 12345 renders as 12,345K.
                string currentTierBudgetValue = Sim.GetAgencyGovernmentIncome(agency, MathUtility.RoundToInt(currentTier.monthlyIncome * agency.monthlyIncomeMultiplier)).ToString("#,##K");
                string nextTierBudgetValue = Sim.GetAgencyGovernmentIncome(agency, MathUtility.RoundToInt(nextTier.monthlyIncome * agency.monthlyIncomeMultiplier)).ToString("#,##K");
                
                variables.Set("currentTierBudget", currentTierBudgetValue, "nextTierBudget", nextTierBudgetValue);
            });
            
            tweenAnimations.Add(tierBudgetTween);
        }

        /// <summary>
        /// For the top tier, the next-tier label shows "-". The current-tier and required support
        /// both show this tier's own requirement, while current support shows the agency's actual
        /// support.
        /// </summary>
        private void SetMaxTierTexts(FundingTier newTier)
        {
            currentTierValue.text = newTier.tier.ToString();
            nextTierValue.text = "-";
            variables.Set("currentTierPublicSupport", Sim.GetAgencyFundingTierRequiredSupport(agency, newTier).ToString("N0"), "currentPublicSupport", agency.support.ToString("N0"), "requiredPublicSupport", Sim.GetAgencyFundingTierRequiredSupport(agency, newTier).ToString("N0"));
        }
        
        /// <summary>
        /// The support argument may be an interpolated value during a tween, so the current-support
        /// text can differ from the agency's real support until the tween completes.
        /// </summary>
        private void SetTierTexts(FundingTier screenTier, FundingTier nextTier, int max, int support)
        {
            currentTierValue.text = screenTier.tier.ToString();
            nextTierValue.text = nextTier.tier.ToString();
            
            variables.Set("currentTierPublicSupport", Sim.GetAgencyFundingTierRequiredSupport(agency, screenTier).ToString("N0"), "currentPublicSupport", support.ToString("N0"), "requiredPublicSupport", max.ToString("N0"));
        }

        private void SetSupportChange(int supportChange)
        {
            // Zero counts as a gain and renders "+0"; -25 renders "-25".
            string sign = supportChange >= 0 ? "+" : "-";
            supportChangeValue.text = $"{sign}{Mathf.Abs(supportChange)}";
        }
        
        private void PopulateIcon() 						
        {
            // The fallback sprite is used whenever the agency has no sprite to return.
            iconEvent.sprite = client.agency.TryGetSprite(out var sprite, false, false) ? sprite : fallbackSprite;
        }
        
        private void ExitContext()
        {
            Close();
        }
        
        /// <summary>
        /// Maps input to 0 to 1 within the range, after clamping. For example, a range of 1,000 to
        /// 2,000 with input 1,500 gives 0.5, and input 2,500 gives 1.
        /// </summary>
        private static float GetPercentage(float min, float max, float input) => (Mathf.Clamp(input, min, max) - min) / (max - min);
    }
}
