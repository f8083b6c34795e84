/*
 * Drives a heat gauge whose needle runs between a frost floor and a heat ceiling, and feeds the
 * reading to the payload's animation and looping audio. Setup starts from a 0–10 scale with both
 * limit labels hidden. A Critical_GreaterThanOrEqualTo modifier fixes and shows the ceiling, and a
 * Critical_LessThanOrEqualTo modifier fixes and shows the floor. Each SetValue moves the needle
 * and sets the Heat and Frost animation floats and audio to 0.67 on a breach, 0.34 one step short
 * of a fixed limit, or 0 otherwise; any breach also shows the warning animation.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Elements.MissionGameplay
{
	public class MissionGameplayHeatBar : MonoBehaviour, Valrovel.Tutorial.Tooltips.IDataBinding<Agency>, Valrovel.Tutorial.Tooltips.IDataBinding<Data.MissionResource>, Valrovel.Tutorial.Tooltips.IDataBinding<Data.MissionResourceModifier>, Valrovel.Tutorial.Tooltips.IDataBinding<MissionGameplayResourcesBar>
	{
		[Header("Gauge")]
		[SerializeField] private TextSetter valueText;
		[SerializeField] private TextSetter min, max;
	    [SerializeField] private RectTransform dial;
		[SerializeField] private float minDialRot, maxDialRot;

	    [Header("Swoosh Target")]
	    [SerializeField] private RectTransform swooshTarget;

		[SerializeField] private float tweenTime = 0.25f;
		[SerializeField] private Ease tweenEase = Ease.Linear;
	    [Header("Tweening")]
	    [SerializeField] private DG.Tweening.DOTweenAnimation warningAnim;

	    private int minVal;
	    private int maxVal;

	    public Vector3 Target => swooshTarget.transform.position;

	    /// <summary>
	    /// Setting Max or Min also rewrites its label, so the label matches the scale even while
	    /// hidden.
	    /// </summary>
	    private int Max 
	    { 
	        get => maxVal;
	        set
	        {
				maxVal = value;
				max.text = maxVal.ToString();
			}
	    }
	    private int Min
	    {
	        get => minVal;
	        set
	        {
	            minVal = value;
				min.text = minVal.ToString();
	        }
	    }
	    private int Value { get; set; }

		private bool active = false;

	    /// <summary>
	    /// True while the limit is the 0–10 default rather than from a modifier; a default ceiling
	    /// grows with the value and never triggers a breach.
	    /// </summary>
	    private bool defaultMin;
	    private bool defaultMax;

	    private MissionGameplayScene scene;
	    private Data.MissionResource resource;
	    private Data.MissionResourceModifier modifier;
	    private MissionGameplayResourcesBar resources;

	    public void Setup(MissionGameplayResourcesBar resources, MissionGameplayScene scene, Data.MissionResource resource, Data.MissionResourceModifier modifier, int currentHeat)
	    {
	        this.scene = scene;
			this.resource = resource;
			this.modifier = modifier;
	        this.resources = resources;

			active = true;
			gameObject.SetActive(true);

	        min.gameObject.SetActive(false);
	        max.gameObject.SetActive(false);
	        defaultMin = true;
	        defaultMax = true;
	        Min = 0;
	        Max = 10;

	        if (modifier != null)
	        {
	            foreach (var modifier_ in modifier.modifiers)
	            {
	                switch (modifier_.type)
	                {
	                    case Data.MissionResourceModifier.Modifier.EType.Critical_GreaterThanOrEqualTo:
	                        Max = modifier_.amount;
	                        max.gameObject.SetActive(true);
	                        defaultMax = false;
	                        break;
	                    case Data.MissionResourceModifier.Modifier.EType.Critical_LessThanOrEqualTo:
	                        Min = modifier_.amount;
							min.gameObject.SetActive(true);
	                        defaultMin = false;
							break;
					}
				}
	        }

			SetValue(currentHeat, false);
	    }

	    public void SetValue(int value, bool tween = true)
	    {
	        if (!active) return;

			int oldValue = Value;
			Value = value;

	        // Without a fixed ceiling the scale stretches so the needle never passes its end; e.g.
	        // a value of 14 on the default scale makes Max 14.
	        if (defaultMax && Value > Max)
	            Max = Value;

	        if (tween)
			{
				float oldProg = Mathf.InverseLerp(Min, Max, oldValue);
				float newProg = Mathf.InverseLerp(Min, Max, Value);

				float middleProgress = Mathf.Lerp(oldProg, newProg, 0.5f);

				float middleValue = Mathf.Lerp(minDialRot, maxDialRot, middleProgress);
				float newValue = Mathf.Lerp(minDialRot, maxDialRot, newProg);

				float halfTime = tweenTime / 2f;

				var s = DOTween.Sequence();

				s.Join(dial.DOLocalRotate(new Vector3(0, 0, middleValue), halfTime).SetEase(tweenEase));
				s.Append(dial.DOLocalRotate(new Vector3(0, 0, newValue), halfTime).SetEase(tweenEase));
	        }
			else
			{
				var progress = Mathf.InverseLerp(Min, Max, Value);
				float value_ = Mathf.Lerp(minDialRot, maxDialRot, progress);
				dial.localEulerAngles = new Vector3(0, 0, value_);
			}

			valueText.text = Value.ToString();

	        bool warning = false;

	        //Breach Checker

	        if (Value >= Max && max.gameObject.activeSelf)
	        {
	            scene.SetPayloadAnimationFloat("Heat", 0.67f);
				UpdateAudio(AudioClipId.Payload_Heat, 0.67f, 6000f);
				warning = true;
			}
	        else
	        {
	            // The near-miss level comes at one below a fixed ceiling, e.g. 4 with Max 5 and
	            // Min 0. If both limits are fixed and 2 or less apart, no near-miss level is set.
	            var amt = !defaultMax && Value >= Max - 1 && (Mathf.Abs(Max - Min) > 2 || defaultMin) ? 0.34f : 0f;
				scene.SetPayloadAnimationFloat("Heat", amt);
				UpdateAudio(AudioClipId.Payload_Heat, amt, 3500f);
			}

			if (Value <= Min && min.gameObject.activeSelf)
			{
				scene.SetPayloadAnimationFloat("Frost", 0.67f);
				UpdateAudio(AudioClipId.Payload_Frost, 0.67f, 6000f);
				warning = true;
			}
			else
			{
				// Frost mirrors the heat check at one above a fixed floor.
				var amt = !defaultMin && Value <= Min + 1 && (Mathf.Abs(Max - Min) > 2 || defaultMax) ? 0.34f : 0f;
				scene.SetPayloadAnimationFloat("Frost", amt);
				UpdateAudio(AudioClipId.Payload_Frost, amt, 3500f);
			}

			warningAnim.gameObject.SetActive(warning);
		}

		public void IncrementValue()
	    {
	        SetValue(Value + 1);
	    }

		public void Hide()
		{
			active = false;
			gameObject.SetActive(false);
		}

		private static void UpdateAudio(AudioClipId clip, float animValue, float lowPassFreq)
		{
			// A zero level snaps the lowpass parameter to 3500 Hz and stops the clip over 2
			// seconds. Any other level tweens the parameter to lowPassFreq and starts the clip if
			// it is idle. Heat and frost write this same parameter, and frost runs second in
			// SetValue.
			if (Mathf.Approximately(animValue, 0f))
			{
				AudioManager.Instance.SetExposedParam("_Payload_Heat_Loops_Lowpass_Freq", 3500f); // Default
				AudioManager.Instance.Stop(clip, 2f);
			}
			else
			{
				AudioManager.Instance.DOSetExposedParam("_Payload_Heat_Loops_Lowpass_Freq", lowPassFreq, 2f);
				AudioManager.Instance.PlayIfNotPlaying(clip, 2f);
			}
		}

		#region Data Bindings

		Agency Valrovel.Tutorial.Tooltips.IDataBinding<Agency>.GetBinding() => scene.agency;

		Data.MissionResource Valrovel.Tutorial.Tooltips.IDataBinding<Data.MissionResource>.GetBinding() => resource;

		Data.MissionResourceModifier Valrovel.Tutorial.Tooltips.IDataBinding<Data.MissionResourceModifier>.GetBinding() => modifier;

		MissionGameplayResourcesBar Valrovel.Tutorial.Tooltips.IDataBinding<MissionGameplayResourcesBar>.GetBinding() => resources;

		#endregion

	}
}
