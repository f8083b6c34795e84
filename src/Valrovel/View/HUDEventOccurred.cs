/*
 * Shows a banner for an event that has happened, with its completed-event text, icon and colours.
 * It fades the banner in and, when a lifetime is given, fades it out again. Important events and
 * those tied to the player's milestone mission also get a shine and a double pulse ring, driven by
 * one shader progress value. Every tween runs independent of Time.timeScale. LateUpdate pauses the
 * running tween while popups, pending notifications or a blackout tween are active.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIExtensions;
using System.Linq;
using Valrovel.Control;

namespace Valrovel.View
{
    public class HUDEventOccurred : MonoBehaviour
    {
		[Header("Objects")]
        [SerializeField]
        private CanvasGroup cg;
        [SerializeField]
        private AutoLocalise eventText;
        [SerializeField]
        private Image importantBg;
        [SerializeField]
        private UIShiny shine;
        [SerializeField]
        private Image icon;

        [Header("Colors")]
        [SerializeField]
        private Color baseTextColor;
        [SerializeField]
        private Color importantTextColor;
        [SerializeField]
        private Color activeMilestoneTextColor;

        [Space]
        [SerializeField]
        private Color baseBgColor;
        [SerializeField]
        private Color importantBgColor;
        [SerializeField]
        private Color activeMilestoneBgColor;
		
        [Header("Animation")]
        [SerializeField]
        private float fadeTime = 0.35f;
        [SerializeField]
        private Ease fadeEase = Ease.Linear;

        /// <summary>
        /// Shader property IDs are looked up once per instance and reused on every write.
        /// </summary>
        int m_pulseAnimationID = Shader.PropertyToID("_AnimationProgress");
        int m_pulseOffset = Shader.PropertyToID("_AnimationOffset");
		
        [Header("Pulse")]
        [SerializeField]
        private GameObject pulseParent;
        [SerializeField]
        private ImageInstancedMaterial pulseRing1;
		[SerializeField]
        private ImageInstancedMaterial pulseRing2;

        [Space]
        [SerializeField]
        private float pulseTime;
		[SerializeField]
		private float pulseRing2TimeOffset;
		[SerializeField]
		private float pulseLoopDelay;
		

        /// <summary>
        /// Set true only when a fade-out finishes, so it stays false for a banner shown without a
        /// lifetime.
        /// </summary>
        public bool Complete { get; private set; }
		public GameEventLog.GameEvent GameEvent { get; private set; }
		
        float m_pulseProgress;
        /// <summary>
        /// Writes the same value to both ring materials; ring 2 is staggered through its own
        /// _AnimationOffset instead.
        /// </summary>
        private float PulseAnimationProgress
        {
            get { return m_pulseProgress; }
            set
            {
                m_pulseProgress = value;
                m_matPulse1.SetFloat(m_pulseAnimationID, m_pulseProgress);
                m_matPulse2.SetFloat(m_pulseAnimationID, m_pulseProgress);

            }
        }

		/// <summary>
		/// Filled lazily by CacheMaterialReferences on the first pulse.
		/// </summary>
		Material m_matPulse1;
        Material m_matPulse2;

        Tween tween;

        public void Set(GameEventLog.GameEvent @event, float? lifetime = null, bool affectsPlayerMilestoneMission = false)
        {
			GameEvent = @event;

			// Kill(true) completes the previous tween before dropping it, so its completion
			// callback runs. Complete is then reset below for the new banner.
			if (tween != null)
            {
                tween.Kill(true);
            }

            eventText.tag = @event.Tag + "_Complete";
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

            icon.sprite = @event.Icon;
            // These colours remain only on the shiny path, because PlayTween overwrites text and
            // background with the base colours.
            if (affectsPlayerMilestoneMission)
            {
                eventText.color = activeMilestoneTextColor;
                importantBg.color = activeMilestoneBgColor;
            }
            else // Standard important event coloring
            {
                eventText.color = importantTextColor;
                importantBg.color = importantBgColor;
            }
            
			var isImportant = @event.Important || affectsPlayerMilestoneMission;
			importantBg.gameObject.SetActive(isImportant);
			
            gameObject.SetActive(true);

            Complete = false;
			tween = isImportant ? PlayTweenImportantShiny(lifetime) : PlayTween(lifetime);
		}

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

		/// <summary>
		/// Plain banner that fades in over half of fadeTime. With a lifetime, the fade-out is
		/// placed to end exactly at lifetime; for example, lifetime 3 and fadeTime 0.35 fade from
		/// 2.65 to 3.0.
		/// </summary>
		Tween PlayTween(float? lifetime)
        {
            Sequence seq = DOTween.Sequence();

            cg.alpha = 0f;
            eventText.color = baseTextColor;
            importantBg.color = baseBgColor;

			pulseParent.SetActive(false);

            seq.Join(cg.DOFade(1f, fadeTime * .5f).SetEase(fadeEase));
            if (lifetime != null)
            {
                seq.Insert(lifetime.Value - fadeTime, cg.DOFade(0f, fadeTime).SetEase(fadeEase));
                seq.onComplete += () =>
                {
                    tween = null;
                    Complete = true;
                };
            }

            // Runs independent of Time.timeScale, so the banner keeps normal speed while time is
            // sped up.
            seq.SetUpdate(true);

            return seq;
        }

		/// <summary>
		/// Important banner: it stretches the background over the whole element and shows the icon
		/// at full opacity at once. It then fades in over fadeTime and afterwards starts the shine
		/// and the pulse together.
		/// </summary>
		Tween PlayTweenImportantShiny(float? lifetime)
        {
            Sequence seq = DOTween.Sequence();

            cg.alpha = 0f;
            importantBg.rectTransform.anchorMin = new Vector2(0f, 0f);
            importantBg.rectTransform.anchorMax = new Vector2(1f, 1f);
            icon.DOFade(1f, 0f);
            
					seq.Append(cg.DOFade(1f, fadeTime)).SetEase(fadeEase)
                        .AppendCallback(() =>
                        {
                            shine.effectFactor = 0;
							shine.Play(true);
						})
						.Join(TweenPulse(pulseTime))
                        	;

            // The same lifetime placement as in PlayTween, ending the fade-out at lifetime.
            if (lifetime != null)
            {
                seq.Insert(lifetime.Value - fadeTime, cg.DOFade(0f, fadeTime).SetEase(fadeEase));
                seq.onComplete += () =>
                {
                    tween = null;
                    Complete = true;
                };
            }

            seq.SetUpdate(true);

            return seq;
        }
		
		/// <summary>
		/// Resets progress both now and when the sequence starts, so a replayed pulse begins at 0.
		/// The ring parent is shown only while progress runs from 0 to 1 over time.
		/// </summary>
		public Tween TweenPulse(float time)
		{
			if (!m_matPulse1 || !m_matPulse2)
			{
				CacheMaterialReferences();
			}

			Sequence seq = DOTween.Sequence();
			PulseAnimationProgress = 0.0f;
			seq.PrependCallback(() =>
			{
				PulseAnimationProgress = 0.0f;
					pulseParent.SetActive(true);
			});
			seq.Join(DOTween.To( () => PulseAnimationProgress, x => PulseAnimationProgress = x, 1.0f, time));
			seq.AppendCallback(() =>
			{
				pulseParent.SetActive(false);
			});
			return seq;
		}
		
		/// <summary>
		/// Ring 1 starts at offset 0 and ring 2 at pulseRing2TimeOffset, which staggers the two
		/// rings while they share one progress value.
		/// </summary>
		public void CacheMaterialReferences()
		{
			// do this once, instead of once per pulse set.
			m_matPulse1 = pulseRing1.CustomMaterial;
			m_matPulse2 = pulseRing2.CustomMaterial;
			m_matPulse1.SetFloat(m_pulseOffset, 0.0f);
			m_matPulse2.SetFloat(m_pulseOffset, pulseRing2TimeOffset);
			
		}
		
        void LateUpdate()
        {
            // Checked every frame, but only a tween that is still running is paused or resumed.
            if(tween != null && tween.active && tween.IsComplete() == false)
            {
                if (Controller.Instance.gameUI.popupsActive 
					|| HasPendingNotifications() 
					|| Blackout.instance.TweenIsActive)
                {
                    tween.Pause();
                }
				else
				{
					tween.Play();
				}			
			}
        }

		/// <summary>
		/// Pending means the agency has unresolved notifications for the current turn or the client
		/// viewer has mission notifications. A missing controller, client, agency, simulation or
		/// viewer counts as none.
		/// </summary>
		private bool HasPendingNotifications()
		{
			if (Controller.Instance == null || Controller.Instance.activeClient == null)
			{
				return false;
			}

			Agency agency = Controller.Instance.activeClient.agency;
			Simulation simulation = Controller.Instance.simulation;
			ClientViewer clientViewer = Controller.Instance.clientViewer;

			if (agency == null || simulation == null || clientViewer == null)
			{
				return false;
			}

			bool hasSimulationNotifications = agency.notifications.Any(
				n => n.turn == simulation.universe.turn && !n.resolved
			);

			bool hasMissionNotifications = clientViewer.HasMissionNotifications();

			return hasSimulationNotifications || hasMissionNotifications;
		}
	}
}
