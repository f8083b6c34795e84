/*
 * Builds and animates the end-of-game summary. Setup wires the continue and end-game buttons,
 * colours the banner by whether the player's agency is among the winners, fills the historical
 * comparison rows and plays the intro sequence. A carousel switches between four stat pages, and
 * each switch goes through SetStatPage. SetStatPage rebuilds that page's rows from the agency's
 * missions, crew or resources and slides the page in. Rows come from two pools, and each refresh
 * records the rows it made in animationTargetCache, which the intro tween reads. AstroInitialise
 * must run before Setup, because it creates the pools and sets up the carousel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Valrovel.Data;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;


namespace Valrovel.View{
    public class GameSummaryScreen : AstroViewElement{
        #region Serialized Variables
        [Header("Header Agency Icons")]
        [SerializeField] private Image agencyIcon01;
        [SerializeField] private Image agencyIcon02;
        
        [Header("Banner")]
        [SerializeField] private Color playerVictoryColor;
        [SerializeField] private Color playerDefeatColor;
        [Space]
        [SerializeField] private Image coloredBackground;
        [SerializeField] private Image coloredBackgroundAdd;
        
        [Space]
        [SerializeField] private AutoLocalise textEndMessage;
        [SerializeField] private TextSetter textEndDate;

        [Header("Stats")]
        [SerializeField] private OptionsScreenCarousel statPageCarousel;

        [Space]
        [SerializeField] private GameObject genericStatPage;
        [SerializeField] private LayoutGroup genericStatLayout;
        [SerializeField] private Transform genericStatsParent;
        [SerializeField] private GameSummaryStatGeneric genericStat;

        [Space]
        [SerializeField] private GameObject historicStatsPage;
        [SerializeField] private LayoutGroup historicalComparisonLayout;
        [SerializeField] private Transform historicalComparisonsParent;
        [SerializeField] private GameSummaryStatHistory historicalComparisonStat;

        [Header("Buttons")]
        [SerializeField] private Button continueButton;
        [SerializeField] private Button endGameButton;
        
        [Header("Animation Properties")]
        [SerializeField] private RectTransform panelRt;
        [SerializeField] private CanvasGroup panelCg;

        [Space]
        [SerializeField] private RectTransform agencyIconsRt;
        [SerializeField] private CanvasGroup agencyIconsCg;

        [Space]
        [SerializeField] private RectTransform bannerRt;
        [SerializeField] private CanvasGroup bannerCg;
        
        [Space]
        [SerializeField] private RectTransform historicHeaderRT;
        [SerializeField] private CanvasGroup historicHeaderCg;

        [Space]
        [SerializeField] private RectTransform statSelectorRt;
        [SerializeField] private CanvasGroup statSelectorCg;

        [Space]
        [SerializeField] private RectTransform statPageRt;
        [SerializeField] private CanvasGroup statPageCg;

        [Space]
        [SerializeField] private RectTransform statsContainerRt;
        [SerializeField] private CanvasGroup statsContainerCg;

        [Space]
        [SerializeField] private RectTransform footerRt;
        [SerializeField] private CanvasGroup footerCg;

        [Header("Animation Timings")]
        [SerializeField] private float genericStatAnimationStaggerTime = 0.1f;
        [SerializeField] private float historicStatAnimationStaggerTime = 0.1f;
        #endregion


        /// <summary>
        /// Pool for the rows of the Missions, Astronauts and Resources pages. The three pages share
        /// it, so each of their refreshes frees all rows before adding its own.
        /// </summary>
        private SimplePooler<GameSummaryStatGeneric> genericStatPooler;

        private SimplePooler<GameSummaryStatHistory> historicStatPooler;
        
        /// <summary>
        /// Intro sequence from TweenIn, kept so a repeated Setup can kill the running one before
        /// building a new one.
        /// </summary>
        private Sequence activeTween;
        /// <summary>
        /// Page slide from TweenStatPage, killed at the start of the next switch so an earlier
        /// slide stops before new anchors are set.
        /// </summary>
        private Sequence activePageTween;

        /// <summary>
        /// Rows made by the latest refresh, in creation order. TweenStats uses each row's index for
        /// its stagger, and every refresh clears the list first so rows from an earlier page are
        /// not animated again.
        /// </summary>
        private readonly List<GameSummaryStatBase> animationTargetCache = new List<GameSummaryStatBase>();

        /// <summary>
        /// Page shown now. It starts as Missions, the enum's zero value, until SetStatPage changes
        /// it.
        /// </summary>
        private EStatPageType currentStatPage;
        /// <summary>
        /// Page shown before the latest switch, read only to pick the slide direction.
        /// </summary>
        private EStatPageType previousStatPage;

        /// <summary>
        /// Ordinal values double as carousel option indices. The carousel callback casts its int
        /// straight to this enum and the labels are built from member names, so reordering members
        /// reorders the pages.
        /// </summary>
        private enum EStatPageType{
            Missions,
            HistoricalComparisons,
            Astronauts,
            Resources
        }
        
        public override void AstroInitialise(Controller astroController){
            base.AstroInitialise(astroController);
            
            // The pools are created here, so Setup and every refresh depend on AstroInitialise
            // having run first.
            genericStatPooler = new SimplePooler<GameSummaryStatGeneric>(genericStat, genericStatsParent, 6);

            historicStatPooler = new SimplePooler<GameSummaryStatHistory>(historicalComparisonStat, historicalComparisonsParent, 5);

            statPageCarousel.Initialise("", "", null);

            // The option count comes from the enum's member count. Each label is localised from a
            // key such as GameSummary_StatPage_Resources, and picking an option forwards its index
            // to SetStatPage.
            statPageCarousel.Setup(Enum.GetNames(typeof(EStatPageType)).Length, 1, 
                value => ScriptableObjectSingleton<Localisation>.instance.Localise("GameSummary_StatPage_" + ((EStatPageType)value).ToString()), 
                value =>{
                    SetStatPage((EStatPageType)value);
                });
            
            // Input actions reuse the two buttons through InvokeIfEnabled, and the tab actions
            // step the carousel left and right.
            SetAction((int)UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled(endGameButton));
            
            SetAction((int)UIAction.Navigate_Cancel, () => InvokeIfEnabled(continueButton));
            
            SetAction((int)UIAction.Navigate_Tab_Prev, () => statPageCarousel.NavigateLeft());
            
            SetAction((int)UIAction.Navigate_Tab_Next, () => statPageCarousel.NavigateRight());
        }

        public void Setup(Agency[] winningAgencies, Action onContinue = null){
            // Stops current audio and starts the credits music. Both continue paths and the
            // end-game path later stop that track.
            AudioManager.Instance.StopAll(2);
            AudioManager.Instance.PlayIfNotPlaying(AudioClipId.Music_Credits, 2);
            
            // Listeners are cleared first so a repeated Setup does not stack handlers.
            continueButton.onClick.RemoveAllListeners();
            {
                // With a callback, continuing returns to the solar system: the universe is marked
                // Continued, the era music for the player's agency replaces the credits track, the
                // solar screen enters its navigate state, and only then does onContinue run.
                // Without a callback, the viewer goes to its default context instead.
                if (onContinue != null){
                    continueButton.onClick.AddListener(() => {
                        client.simulation.universe.state = Universe.EState.Continued;
                        AudioManager.Instance.Stop(AudioClipId.Music_Credits, 2);
                        astroController.scenes.GetController<SolarSystemScene>().SolarSystemMusic.Play(ResumableAudioClip.GetEraMusic(agency.era));
                        ClientViewer.GetViewElement<SolarScreen>().EnterNavigateState();
                        onContinue();
                    });
                } else{
                    continueButton.onClick.AddListener(() => {
                        client.simulation.universe.state = Universe.EState.Continued;
                        AudioManager.Instance.Stop(AudioClipId.Music_Credits, 2);
                        clientViewer.EnterDefaultContext();
                    });
                }
            }

            // Victory means the player's own agency appears anywhere in the winners list, so a
            // shared win counts too.
            bool isPlayerVictory = winningAgencies.Contains(agency);
            
            endGameButton.onClick.RemoveAllListeners();
            // The victory flag is captured at Setup time and passed to the credits. When the
            // credits finish, the music stops and the title context opens.
            endGameButton.onClick.AddListener(() => clientViewer.EnterEndgameCreditsContext(isPlayerVictory, null, () => {
                AudioManager.Instance.Stop(AudioClipId.Music_Credits, 2);
                clientViewer.EnterTitleContext();
            }));
            
            // Both buttons stay disabled until the intro finishes, when TweenIn's onComplete
            // enables them.
            continueButton.interactable = false;
            endGameButton.interactable = false;
            
            // Icons and texts start hidden and are shown only for winners that exist. An empty
            // winners array therefore leaves the header blank on the defeat colour.
            agencyIcon01.gameObject.SetActive(false);
            agencyIcon02.gameObject.SetActive(false);
            
            Color backgroundColor = isPlayerVictory ? playerVictoryColor : playerDefeatColor;
            coloredBackground.color = backgroundColor;
            coloredBackgroundAdd.color = backgroundColor;

            textEndMessage.gameObject.SetActive(false);
            textEndDate.gameObject.SetActive(false);
            // The message and date use only the first winner. The date is the universe's current
            // turn, formatted through gamedata.
            if (winningAgencies.Length > 0){
                if (winningAgencies[0].TryGetSprite(out Sprite agencySprite, false)){
                    agencyIcon01.sprite = agencySprite;
                    agencyIcon01.gameObject.SetActive(true);
                }
                
                textEndMessage.gameObject.SetActive(true);
                textEndMessage.variables.Set("agencyName1", winningAgencies[0].NameLocalised);
                
                textEndDate.gameObject.SetActive(true);
                textEndDate.text = client.simulation.gamedata.FormatDate(client.simulation.gamedata.GetDate(client.simulation.universe.turn));
            }

            // The second icon appears only for a second winner that has a sprite. Winners past the
            // second get no icon.
            if (winningAgencies.Length > 1 && winningAgencies[1].TryGetSprite(out Sprite agencySprite2, false)){
                agencyIcon02.sprite = agencySprite2;
                agencyIcon02.gameObject.SetActive(true);
            }

            // Rows are built directly here because SetStatPage returns early when the requested
            // page is already current. This way the historical rows exist, and sit in
            // animationTargetCache for TweenIn, even when the selection below changes nothing.
            RefreshHistoricalComparisonsStats();
            
            // Puts the carousel on the historical page so its label matches the rows just built.
            statPageCarousel.SelectOption((int)EStatPageType.HistoricalComparisons);

            TweenIn();
        }

        private void SetStatPage(EStatPageType statPage){
            // Re-selecting the shown page is ignored, so neither the rows nor the slide restart.
            if (statPage == currentStatPage){
                return;
            }
            
            previousStatPage = currentStatPage;
            currentStatPage = statPage;
            
            RefreshStatPage();
            
            // The refresh runs before the slide, so the page moves in already holding its new
            // rows.
            TweenStatPage((int)currentStatPage, (int)previousStatPage);
        }

        private void RefreshStatPage(){
            // Only the historical page has its own container. The other three share the generic
            // container and pool.
            bool isGenericStatPage = currentStatPage != EStatPageType.HistoricalComparisons;
            
            genericStatPage.SetActive(isGenericStatPage);
            historicStatsPage.SetActive(!isGenericStatPage);

            switch (currentStatPage){
                case EStatPageType.Missions:
                    RefreshMissionStats();
                    break;
                case EStatPageType.HistoricalComparisons:
                    RefreshHistoricalComparisonsStats();
                    break;
                case EStatPageType.Astronauts:
                    RefreshAstronautsStats();
                    break;
                case EStatPageType.Resources:
                    RefreshResourcesStats();
                    break;
            }
        }

        private void RefreshMissionStats(){
            genericStatPooler.FreeAll();
            animationTargetCache.Clear();
            
            // Milestones are successful non-request missions, while the total counts every
            // success. With 7 milestones and 3 successful requests, the two rows read 7 and 10.
            GetGenericStat("GameSummary_Missions_MilestonesCompleted", agency.missions.Count(x => !x.IsRequestMission && x.IsSuccess));
            GetGenericStat("GameSummary_Missions_TotalMissionsCompleted", agency.missions.Count(x => x.IsSuccess));
            // First-place milestones also need MissionProgress to rank this agency 1 for that
            // mission.
            GetGenericStat("GameSummary_Missions_MilestonesFinished1st", agency.missions.Count(x => x.IsSuccess && !x.IsRequestMission && MissionProgress.GetAgencyRank(agency, x) == 1));
            // Failures are read from mission state and explosions from launch result, two separate
            // fields, so one mission can add to both rows.
            GetGenericStat("GameSummary_Missions_MissionsFailed", agency.missions.Count(x =>x.missionState == Mission.EState.Failed));
            GetGenericStat("GameSummary_Missions_RocketsExploded", agency.missions.Count(x => x.launchResult.state == Mission.LaunchResult.State.Failure));
        }

        private void RefreshHistoricalComparisonsStats(){
            historicStatPooler.FreeAll();
            
            animationTargetCache.Clear();
            
            // The five rows are added in this fixed order, which is also their stagger order in
            // TweenStats.
            RefreshHistoricalStat(HistoricalEvent.EType.ArtificialSatellite);
            RefreshHistoricalStat(HistoricalEvent.EType.HumanInSpace);
            RefreshHistoricalStat(HistoricalEvent.EType.HumanEva);
            RefreshHistoricalStat(HistoricalEvent.EType.HumanMoonLanding);
            RefreshHistoricalStat(HistoricalEvent.EType.SpaceStation);
        }

        private void RefreshAstronautsStats(){
            // Each crew member's missions list is rebuilt from the agency's missions, for serving
            // and lost crew alike, because the oldest and most-missions queries below read
            // crew.missions.
            foreach (var crew in agency.astronauts){
                crew.missions = agency.missions.FindAll(x => x.astronauts.Contains(crew));
            }
            foreach (var crew in agency.lostCrew){
                crew.missions = agency.missions.FindAll(x => x.astronauts.Contains(crew));
            }
            
            genericStatPooler.FreeAll();
            animationTargetCache.Clear();
            
            
            // Crew are gathered from mission rosters and passed through Distinct before counting
            // by state. These rows therefore only cover crew who appear on at least one mission.
            GetGenericStat("GameSummary_Astronauts_AstronautsLost", agency.missions.SelectMany(x => x.astronauts).Distinct().Where(a => a.state == CrewMember.State.Dead).Count());
            GetGenericStat("GameSummary_Astronauts_AstronautsFired",
                agency.missions.SelectMany(x => x.astronauts).Distinct().Where(a => a.state == CrewMember.State.Fired).Count());
            GetGenericStat("GameSummary_Astronauts_AstronautsRetired",
                agency.missions.SelectMany(x => x.astronauts).Distinct().Where(a => a.state == CrewMember.State.Retired).Count());
            
            string oldestAstroString = null;
            // Age at a launch is launchTurn minus birth turn, and the crew member with the largest
            // such gap wins. Because OrderByDescending is stable, ties keep roster order. Crew
            // with no missions are filtered out so Max never runs on an empty list.
            CrewMember oldestAstronaut = agency.missions.SelectMany(x => x.astronauts)
                .Distinct()
                .Where(x => x.missions.Count > 0)
                .OrderByDescending(x => x.missions.Max(m => m.launchTurn - x.birthDate.turn))
                .FirstOrDefault();
            if (oldestAstronaut != null){
                // The shown value divides the gap by 12 and floors it; for example, 455 turns
                // gives floor(37.9) = 37.
                oldestAstroString = ScriptableObjectSingleton<Localisation>.instance.Localise("GameSummary_AstronautAndValue", 
                    "crew", oldestAstronaut.Name, 
                    "value", oldestAstronaut.missions.Max(m => Mathf.Floor((m.launchTurn - oldestAstronaut.birthDate.turn) / 12f)));
            }
            
            // When no crew has flown, the string is null and the string overload shows --.
            GetGenericStat("GameSummary_Astronauts_OldestAstronaut", oldestAstroString);

            string mostMissionsString = null;
            // Ranks crew by mission count. On equal counts, the first in roster order is shown.
            CrewMember mostMissionsAstro = agency.missions.SelectMany(x => x.astronauts)
                .Distinct()
                .OrderByDescending(x => x.missions.Count)
                .FirstOrDefault();
            if (mostMissionsAstro != null){
                mostMissionsString = ScriptableObjectSingleton<Localisation>.instance.Localise("GameSummary_AstronautAndValue", 
                    "crew", mostMissionsAstro.Name, 
                    "value", mostMissionsAstro.missions.Count);
            }
            
            GetGenericStat("GameSummary_Astronauts_AstronautMostMissions", mostMissionsString);
        }

        private void RefreshResourcesStats(){
            genericStatPooler.FreeAll();
            animationTargetCache.Clear();

            // The tier is shown through a localised template rather than as the raw number.
            GetGenericStat("GameSummary_Resources_TierReached", 
                ScriptableObjectSingleton<Localisation>.instance.Localise("GameSummary_Resources_TierReached_Value", "value", agency.fundingTier));
            
            // Total science adds every research progress value to the unspent science. For
            // example, progress of 40 and 25 with 10 on hand gives 75.
            int totalScience = agency.researchProgress.Values.Sum() + agency.science;
            GetGenericStat("GameSummary_Resources_TotalScience", Data.instance.FormatScience(totalScience, false));
            GetGenericStat("GameSummary_Resources_TotalSupport", Data.instance.FormatSupport(agency.support, false));
            // Ints go through the object overload and ToString, so zero shows as 0, not --.
            GetGenericStat("GameSummary_Resources_MissionTechs", agency.missionResearchCompletedCount);
            GetGenericStat("GameSummary_Resources_VehicleTechs", agency.vehicleResearchCompletedCount);
            GetGenericStat("GameSummary_Resources_BuildingTechs", agency.baseResearchCompletedCount);
        }

        private void RefreshHistoricalStat(HistoricalEvent.EType historicalDateType){
            // The historical side supplies the event date and, when the event belongs to an
            // agency, that agency's sprite.
            Date historicalDate = GetHistoricalDate(historicalDateType, out Sprite agencySprite);
            
            string playerValueString = null;
            // Player text is built only when a qualifying mission exists. Otherwise it stays null
            // and the row shows --.
            if (TryGetPlayerDateAnPayloadName(historicalDateType, out Date playerDate, out string payloadName)){
                playerValueString = ScriptableObjectSingleton<Localisation>.instance.Localise("GameSummary_History_PlayerValue",
                    "date", client.simulation.gamedata.FormatDate(playerDate),
                    "payloadName", payloadName);
            }

            // The row key comes from the enum name, for example GameSummary_History_HumanEva. The
            // beat flag is computed even when no mission qualified, using the date that
            // TryGetPlayerDateAnPayloadName returns in that case.
            GetHistoricalStat("GameSummary_History_" + historicalDateType, playerValueString, agencySprite, CheckPlayerBeatHistoryDate(playerDate, historicalDate));
        }

        private bool TryGetPlayerDateAnPayloadName(HistoricalEvent.EType historicalDateType, out Date date, out string payloadName){
            string milestoneName = string.Empty;
            // Each comparison maps to one mission template id. HumanEva is compared against the
            // multi-crew EVA milestone.
            switch (historicalDateType){
                case HistoricalEvent.EType.ArtificialSatellite:
                    milestoneName = "milestone_artificial_satellite";
                    break;
                case HistoricalEvent.EType.HumanInSpace:
                    milestoneName = "milestone_human_in_space";
                    break;
                case HistoricalEvent.EType.HumanEva:
                    milestoneName = "milestone_multicrew_eva";
                    break;
                case HistoricalEvent.EType.HumanMoonLanding:
                    milestoneName = "milestone_human_moon";
                    break;
                case HistoricalEvent.EType.SpaceStation:
                    milestoneName = "milestone_space_station";
                    break;
            }

            // Uses the first successful non-request mission with that template id in the agency's
            // list, and its completion turn gives the date.
            Mission mission = agency.missions.Find(x => x.template.id == milestoneName && x.IsSuccess && !x.IsRequestMission);
            if (mission != null){
                date = client.simulation.gamedata.GetDate(mission.completionTurn);
                payloadName = ScriptableObjectSingleton<Localisation>.instance.Localise(mission.PayloadLocalisationNameTag());
                return true;
            }

            // With no such mission, the out date is built from turn int.MaxValue and payloadName
            // is null.
            date = client.simulation.gamedata.GetDate(int.MaxValue);
            payloadName = null;
            return false;
        }

        private Date GetHistoricalDate(HistoricalEvent.EType historicalDateType, out Sprite agencySprite){
            agencySprite = null;
            
            // If historicalEvents is null, the null-conditional yields no event, as does a list
            // without this type. Both cases fall through to the turn-0 date.
            var historicalEvent = client.simulation.gamedata.historicalEvents?.FirstOrDefault(x => x.type == historicalDateType);
            if (historicalEvent != null){
                // A sprite is looked up only for events tied to an agency. HasSovietUnionFallen is
                // evaluated at the event's own turn, not the current turn.
                if (historicalEvent.agency != Agency.Type.None){
                    ViewData.TryGetAgencyTypeSprite(historicalEvent.agency, Simulation.HasSovietUnionFallen(historicalEvent.date.turn), out agencySprite, false);
                }
                
                return historicalEvent.date;
            }
            
            return client.simulation.gamedata.GetDate(0);
        }

        private bool CheckPlayerBeatHistoryDate(Date playerDate, Date historicalDate){
            // Equal turns count as beating history: player turn 120 against historical 120 returns
            // true, and 121 returns false.
            return playerDate.turn <= historicalDate.turn;
        }

        private GameSummaryStatGeneric GetGenericStat(string nameTag, object value){
            // Null becomes an empty string, which the string overload shows as --.
            return GetGenericStat(nameTag, value != null ? value.ToString() : string.Empty);
        }
        
        private GameSummaryStatGeneric GetGenericStat(string nameTag, string valueString){
            GameSummaryStatGeneric newGenericStat = genericStatPooler.Get();
            // Null or empty values are replaced by --, so a row never appears blank.
            newGenericStat.Set(nameTag, string.IsNullOrEmpty(valueString) ? "--" : valueString);
            // Adding the row to the cache is what includes it in the next stagger animation.
            animationTargetCache.Add(newGenericStat);
            return newGenericStat;
        }

        public GameSummaryStatHistory GetHistoricalStat(string nameTag, object value, Sprite agencySprite, bool playerBeatHistory){
            // Same null handling as the generic overload: null turns into an empty string and then
            // into --.
            return GetHistoricalStat(nameTag, value != null ? value.ToString() : string.Empty, agencySprite, playerBeatHistory);            
        }
        
        private GameSummaryStatHistory GetHistoricalStat(string nameTag, string playerValueString, Sprite agencySprite, bool playerBeatHistory){
            GameSummaryStatHistory newHistoricStat = historicStatPooler.Get();
            // The third argument is a second key, made by appending _Value to the row key, for
            // example GameSummary_History_SpaceStation_Value.
            newHistoricStat.Set(nameTag, string.IsNullOrEmpty(playerValueString) ? "--" : playerValueString, nameTag + "_Value", agencySprite, playerBeatHistory);
            animationTargetCache.Add(newHistoricStat);
            return newHistoricStat;
        }
        
        private void TweenIn(){
            // Any running intro is killed first. The start values below take effect immediately,
            // not when the sequence reaches them.
            activeTween?.Kill();
            Sequence tween = DOTween.Sequence();
            
            // The panel and agency icons start at double size and transparent so they shrink into
            // place.
            panelRt.localScale = new Vector3(2,2,2);
            panelCg.alpha = 0;
            
            agencyIconsRt.localScale = new Vector3(2,2,2);
            agencyIconsCg.alpha = 0;
            
            bannerCg.alpha = 0;
            statSelectorCg.alpha = 0;
            historicHeaderCg.alpha = 0;
            statsContainerCg.alpha = 0;
            footerCg.alpha = 0;
            footerCg.interactable = false;

            // Timeline: panel scale and fade together for 0.5 s, a 0.25 s gap, icons for 0.5 s,
            // another 0.25 s gap, then the banner, historic header and stats container for 0.5 s
            // each. The rows therefore start at 3.0 s, and the footer follows after the last row.
            tween.Join(panelRt.DOScale(Vector3.one, 0.5f));
            tween.Join(panelCg.DOFade(1, 0.5f));
            
            tween.AppendInterval(0.25f);
            tween.Append(agencyIconsRt.DOScale(Vector3.one, 0.5f));
            tween.Join(agencyIconsCg.DOFade(1, 0.5f));
            
            tween.AppendInterval(0.25f);
            // FadeFromBottom sets the banner's anchors one parent height down as soon as it is
            // called during building. The banner is therefore out of place from the start, hidden
            // by its zero alpha.
            tween.Append(FadeFromBottom(bannerRt, bannerCg, 1, 0, 0.5f));
            
            tween.Append(historicHeaderCg.DOFade(1, 0.5f));
            
            tween.Append(statsContainerCg.DOFade(1, 0.5f));
            {
                // Animates whatever rows animationTargetCache holds now, which after Setup are the
                // historical rows.
                tween.Append(TweenStats(animationTargetCache));
            }
            tween.Append(footerCg.DOFade(1, 0.25f));
            
            // After the intro, the historic header gives way to the page selector and the buttons
            // become usable. These fades are separate tweens outside activeTween.
            tween.onComplete += () => {
                historicHeaderCg.DOFade(0, 0.25f);
                statSelectorCg.DOFade(1, 0.25f);
                footerCg.interactable = true;
                continueButton.interactable = true;
                endGameButton.interactable = true;
            };

            activeTween = tween;
        }

        private Tween TweenStats(List<GameSummaryStatBase> stats){
            Sequence tween = DOTween.Sequence();
            
            // Each row's AnimateIn receives its index times historicStatAnimationStaggerTime, so
            // with 0.1 the fifth row gets 0.4. All are joined at the sequence start.
            for (int i = 0; i < stats.Count; i++){
                GameSummaryStatBase stat = stats[i];
                tween.Join(stat.AnimateIn(i * historicStatAnimationStaggerTime));
            }

            return tween;
        }
        
        private void TweenStatPage(int nextPage, int previousPage){
            activePageTween?.Kill();
            Sequence tween = DOTween.Sequence();

            // A higher index slides in from the right and a lower one from the left, so Missions
            // (0) to Astronauts (2) enters from the right. The first two branches handle jumps
            // between page 0 and MaxValue explicitly, and an unchanged index snaps in with zero
            // duration.
            int lastPage = statPageCarousel.MaxValue;
            if (nextPage == lastPage && previousPage == 0){
                tween.Join(FadeFromRight(statPageRt, statPageCg, 1, 0, 0.3f));
            } else if (nextPage == 0 && previousPage == lastPage){
                tween.Join(FadeFromLeft(statPageRt, statPageCg, 1, 0, 0.3f));
            } else if (nextPage < previousPage){
                tween.Join(FadeFromLeft(statPageRt, statPageCg, 1, 0, 0.3f));
            } else if (nextPage > previousPage){
                tween.Join(FadeFromRight(statPageRt, statPageCg, 1, 0, 0.3f));
            } else{
                tween.Join(FadeFromRight(statPageRt, statPageCg, 1, 0, 0));
            }
            
            activePageTween = tween;
        }
        
        /// <summary>
        /// Alpha is reset to 0 before fading up, so the fade always starts from transparent.
        /// </summary>
        private Tween FadeIn(CanvasGroup cg, float time = 0.3f){
            cg.alpha = 0;
            return cg.DOFade(1, time);
        }
        
        private Tween FadeFromTop(RectTransform rt, CanvasGroup cg, float toAlpha = 1, float fromAlpha = 0, float time = 0.3f){
            // Starts one parent height above, at anchors (0,1)-(1,2), and moves to fill the
            // parent.
            return FadeDirection(rt, cg, new Vector2(0,1), new Vector2(1,2), new Vector2(0,0), new Vector2(1,1), toAlpha, fromAlpha, time);
        }
        
        private Tween FadeToTop(RectTransform rt, CanvasGroup cg, float toAlpha = 0, float fromAlpha = 1, float time = 0.3f){
            // Reverse of FadeFromTop: moves from the full-parent anchors to the slot above, fading
            // to 0 by default.
            return FadeDirection(rt, cg, new Vector2(0,0), new Vector2(1,1), new Vector2(0,1), new Vector2(1,2), toAlpha, fromAlpha, time);
        }
        
        private Tween FadeFromBottom(RectTransform rt, CanvasGroup cg, float toAlpha = 1, float fromAlpha = 0, float time = 0.3f){
            // Starts one parent height below, at (0,-1)-(1,0).
            return FadeDirection(rt, cg, new Vector2(0,-1), new Vector2(1,0), new Vector2(0,0), new Vector2(1,1), toAlpha, fromAlpha, time);
        }
        
        private Tween FadeFromLeft(RectTransform rt, CanvasGroup cg, float toAlpha = 1, float fromAlpha = 0, float time = 0.3f){
            // Starts one parent width to the left, at (-1,0)-(0,1).
            return FadeDirection(rt, cg, new Vector2(-1,0), new Vector2(0,1), new Vector2(0,0), new Vector2(1,1), toAlpha, fromAlpha, time);
        }
        
        private Tween FadeFromRight(RectTransform rt, CanvasGroup cg, float toAlpha = 1, float fromAlpha = 0, float time = 0.3f){
            // Starts one parent width to the right, at (1,0)-(2,1).
            return FadeDirection(rt, cg, new Vector2(1,0), new Vector2(2,1), new Vector2(0,0), new Vector2(1,1), toAlpha, fromAlpha, time);
        }

        /// <summary>
        /// Anchors are fractions of the parent, so a start of (1,0)-(2,1) places the rect one
        /// parent width to the right, and moving to (0,0)-(1,1) fills the parent. Start anchors and
        /// alpha apply at once, and the min, max and fade tweens run together for the same time.
        /// </summary>
        private Tween FadeDirection(RectTransform rt, CanvasGroup cg, Vector2 anchorMinStart, Vector2 anchorMaxStart, Vector2 anchorMinEnd, Vector2 anchorMaxEnd, float toAlpha = 1, float fromAlpha = 0, float time = 0.3f){
            rt.anchorMin = anchorMinStart;
            rt.anchorMax = anchorMaxStart;
            cg.alpha = fromAlpha;
            Sequence tween = DOTween.Sequence();
            tween.Join(rt.DOAnchorMin(anchorMinEnd, time));
            tween.Join(rt.DOAnchorMax(anchorMaxEnd, time));
            tween.Join(cg.DOFade(toAlpha, time));
            return tween;
        }
    }
}
