/*
 * Plays the launch-condition scenery for a weather state and points the outro camera to match it.
 * OnConditionsSet first stops and hides every director in every StateMapper. Then, for each mapper
 * whose state matches, it picks one director by index, either at random or forced by agency
 * cheats. It plays that director and stores the matching time of day in the static TimeOfDay,
 * which SetOutroAimTargetForLaunchCondition reads afterwards to choose the camera's look-at
 * target.
 */
using UnityEngine;
using UnityEngine.Playables;
using Cinemachine;
using Valrovel.View.Launch;
using Valrovel.Model.LaunchConditions;

namespace Valrovel.View
{
    public class LaunchConditionsObject : LaunchConditionListener
    {
        public enum ETimeOfDay
        {
            HeavyRain,
            LightRain,
            Dawn,
            Day,
            Night,
        }

        /// <summary>
        /// When false, OnConditionsSet returns before resetting anything, so whatever was playing
        /// keeps playing; Debug_SetLaunchConditions ignores this flag.
        /// </summary>
        [SerializeField]
        private bool isEnabled = true;
        [SerializeField]
        private StateMapper[] stateMapper;

        [Header("Outro Camera Settings")]
        [SerializeField]
        private CinemachineVirtualCamera vcamIdleOutro;

        [Space]
        [SerializeField]
        private Transform rainAimTarget;
        [SerializeField]
        private Transform clearDawnAimTarget;
        [SerializeField]
        private Transform clearDayAimTarget;
        [SerializeField]
        private Transform clearNightAimTarget;
        [SerializeField]
        private Transform fallBackAimTarget;

        /// <summary>
        /// Static, so all instances share one value, and before any assignment it holds HeavyRain,
        /// the enum's first member. If several mappers match in one call, the last one's choice
        /// stands.
        /// </summary>
        public static ETimeOfDay TimeOfDay { get; private set; }

        public override void OnConditionsSet(LaunchConditions.State state)
        {
            if (!isEnabled)
            {
                return;
            }

            ResetConditions();

            foreach (StateMapper mapper in stateMapper)
            {
                // Mappers with no directors are skipped, so the index below is never used on an
                // empty array.
                if (EnumUtility.HasFlag(state, mapper.state, EnumUtility.EnumType.Default) && mapper.playableDirectors.Length > 0)
                {
                    // The upper bound is exclusive, so three directors yield 0, 1 or 2.
                    int indexWeather = UnityEngine.Random.Range(0, mapper.playableDirectors.Length);

                    // The cheat checks run in order and each overwrites the index, so with several
                    // cheats active Night beats Day, which beats Dawn.
                    if (Controller.Instance != null && (Controller.Instance.activeClient != null))
                    {
                        if (Controller.Instance.activeClient.agency.HasCheat(Simulation.Cheat.AlwaysDawnLaunches))
                        {
                            indexWeather = 0;
                        }

                        if (Controller.Instance.activeClient.agency.HasCheat(Simulation.Cheat.AlwaysDayLaunches))
                        {
                            indexWeather = 1;
                        }

                        if (Controller.Instance.activeClient.agency.HasCheat(Simulation.Cheat.AlwaysNightLaunches))
                        {
                            indexWeather = 2;
                        }
                    }

                    // Terrible and Bad set a rain TimeOfDay whatever the index, while the director
                    // is still picked by indexWeather. Any other state takes its time of day from
                    // the index; for example, index 1 gives Day.
                    switch (state)
                    {
                        case LaunchConditions.State.Terrible:
                            TimeOfDay = ETimeOfDay.HeavyRain;
                            break;

                        case LaunchConditions.State.Bad:
                            TimeOfDay = ETimeOfDay.LightRain;
                            break;

                        default:
                            switch (indexWeather)
                            {
                                case 0:
                                    TimeOfDay = ETimeOfDay.Dawn;
                                    break;

                                case 1:
                                    TimeOfDay = ETimeOfDay.Day;
                                    break;

                                default:
                                    TimeOfDay = ETimeOfDay.Night;
                                    break;
                            }
                            break;
                    }

                    PlayableDirector cond = mapper.playableDirectors[indexWeather];

                    cond.gameObject.SetActive(true);
                    cond.Play();

                }
            }

            // Runs even when no mapper matched, in which case the target follows the TimeOfDay
            // left by an earlier call.
            SetOutroAimTargetForLaunchCondition();
        }

        /// <summary>
        /// Rain states force index 0, so they always use the first director of each matching
        /// mapper; the method always returns true.
        /// </summary>
        public bool Debug_SetLaunchConditions(LaunchConditions.State state, int indexTimeOfDay)
        {
            ResetConditions();

            if (state == LaunchConditions.State.Terrible)
            {
                TimeOfDay = ETimeOfDay.HeavyRain;
                indexTimeOfDay = 0;
            }
            else if (state == LaunchConditions.State.Bad)
            {
                TimeOfDay = ETimeOfDay.LightRain;
                indexTimeOfDay = 0;
            }
            else
            {
                switch (indexTimeOfDay)
                {
                    case 0:
                        TimeOfDay = ETimeOfDay.Dawn;
                        break;

                    case 1:
                        TimeOfDay = ETimeOfDay.Day;
                        break;

                    default:
                        TimeOfDay = ETimeOfDay.Night;
                        break;
                }
            }

            foreach (StateMapper mapper in stateMapper)
            {
                if (EnumUtility.HasFlag(state, mapper.state, EnumUtility.EnumType.Default) && mapper.playableDirectors.Length > 0)
                {
                    PlayableDirector cond = mapper.playableDirectors[indexTimeOfDay];

                    cond.gameObject.SetActive(true);
                    cond.Play();
                }
            }

            SetOutroAimTargetForLaunchCondition();

            return true;
        }

        /// <summary>
        /// Stops and hides all directors so that only those chosen by the next call are visible.
        /// </summary>
        private void ResetConditions()
        {
            foreach (StateMapper mapper in stateMapper)
            {
                foreach (PlayableDirector condition in mapper.playableDirectors)
                {
                    condition.Stop();
                    condition.gameObject.SetActive(false);
                }
            }
        }

        public void SetOutroAimTargetForLaunchCondition()
        {
            Transform target;

            // The fallback is only reached for a TimeOfDay outside the five named members, since
            // all five are handled above.
            if (TimeOfDay == ETimeOfDay.Dawn)
            {
                target = clearDawnAimTarget;
            }
            else if (TimeOfDay == ETimeOfDay.Day)
            {
                target = clearDayAimTarget;
            }
            else if (TimeOfDay == ETimeOfDay.Night)
            {
                target = clearNightAimTarget;
            }
            else if (TimeOfDay == ETimeOfDay.HeavyRain || TimeOfDay == ETimeOfDay.LightRain)
            {
                target = rainAimTarget;
            }
            else
            {
                target = fallBackAimTarget;
            }

            vcamIdleOutro.m_LookAt = target;
        }

        /// <summary>
        /// Pairs a state with the directors that can play for it, and index order must line up with
        /// the 0 Dawn, 1 Day, higher Night mapping.
        /// </summary>
        [System.Serializable]
        private struct StateMapper
        {
            [EnumFlag]
            public LaunchConditions.State state;
            public PlayableDirector[] playableDirectors;
        }
    }
}
