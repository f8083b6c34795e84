/*
 * Drives a needle gauge for a resource that must land on an exact value or inside a range. Setup
 * reads the Precision or PrecisionRange modifier to centre a 16-unit window on the target, sizes
 * and rotates the fill arc that marks the target zone, and writes the target label. SetValue then
 * moves the needle, updates the value text and recolours the target parts by whether the objective
 * is met. Hide makes SetValue do nothing until the next Setup. The interface members expose the
 * screen's agency, the resource, its modifier and the resources bar to tutorial tooltips.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Elements.MissionGameplay
{
	public class MissionGameplayDriftDial : MonoBehaviour, Valrovel.Tutorial.Tooltips.IDataBinding<Agency>, Valrovel.Tutorial.Tooltips.IDataBinding<Data.MissionResource>, Valrovel.Tutorial.Tooltips.IDataBinding<Data.MissionResourceModifier>, Valrovel.Tutorial.Tooltips.IDataBinding<MissionGameplayResourcesBar>
	{
		[Header("Gauge")]
		[SerializeField] private TextSetter valueText;
		[SerializeField] private TextSetter targetText;
		[SerializeField] private Image targetBox;
		[SerializeField] private Image targetTick;
		[SerializeField] private RectTransform dial;
		[SerializeField] private float minDialRot, maxDialRot;
		[SerializeField] private float minFill = 0.02f;

		[Header("Dial")]
		[SerializeField] private Image dialFill;

		[Header("Colours")]
		[SerializeField] private Color objectiveMetColour;
		[SerializeField] private Color objectiveNotMetColour;

		[Header("Swoosh Target")]
		[SerializeField] private RectTransform swooshTarget;

		[Header("Tweening")]
		[SerializeField] private float tweenTime = 0.25f;
		[SerializeField] private Ease tweenEase = Ease.Linear;

		private int Max { get; set; }
		private int Min { get; set; }
		private int Value { get; set; }

		public Vector3 Target => swooshTarget.transform.position;

		private Data.MissionResourceModifier modifier;
		private MissionGameplayScreen screen;
		private Data.MissionResource resource;

		private bool active = false;
		public void Setup(MissionGameplayScreen screen, Data.MissionResource resource, Data.MissionResourceModifier modifier, int currentHeat)
		{
			this.modifier = modifier;
			this.screen = screen;
			this.resource = resource;

			active = true;
			gameObject.SetActive(true);

			// Fraction of a full turn the needle sweeps; e.g. rotations of -120 and 120 give
			// 240/360 ≈ 0.667.
			var rotRange = Mathf.Abs(minDialRot - maxDialRot) / 360f;

			if (modifier != null)
			{
				foreach (var modifier_ in modifier.modifiers)
				{
					switch (modifier_.type)
					{
						case Data.MissionResourceModifier.Modifier.EType.Precision:

							// The gauge spans 8 either side of the target, so a target of 20 shows
							// 12 to 28 and a value of 20 sits at mid-sweep.
							Min = modifier_.amount - 8;
							Max = modifier_.amount + 8;
							dialFill.fillAmount = minFill;
							float angle = Mathf.Abs(minDialRot - maxDialRot) * (minFill * rotRange);
							dialFill.transform.localEulerAngles = new Vector3(0, 0, angle);

							targetText.text = modifier_.amount.ToString();
							break;

						case Data.MissionResourceModifier.Modifier.EType.PrecisionRange:

							// Centre is the floored midpoint of the range; e.g. min 18 and max 23
							// give 20, so the gauge shows 12 to 28.
							var v = Mathf.FloorToInt(Mathf.Lerp(modifier_.min, modifier_.max, 0.5f));

							Min = v - 8;
							Max = v + 8;

							// Range width as a share of the 16-unit window; with 18–23 this is
							// 5/16 = 0.3125, then scaled by the sweep fraction for the fill.
							float res = (float)Mathf.Abs(modifier_.min - modifier_.max) / (float)Mathf.Abs(Min - Max);

							dialFill.fillAmount = res * rotRange;

							// Offsets the fill by how far the floored centre sits from the range's
							// true middle. With 18–23 this is (5 - (-2 + 3)) / 16 = 0.25, so the
							// fill turns by 0.125 of the sweep, 30 degrees for a 240-degree sweep.
							float res2 = (float)(Mathf.Abs(modifier_.min - modifier_.max) - ((modifier_.min - v) + (modifier_.max - v))) / (float)Mathf.Abs(Min - Max);
							float angle2 = Mathf.Abs(minDialRot - maxDialRot) * (res2 / 2f);
							dialFill.transform.localEulerAngles = new Vector3(0, 0, angle2);

							targetText.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Mission_Gameplay_Drift_Dial_Range", new System.Collections.Generic.Dictionary<string, string> { { "min", modifier_.min.ToString() }, { "max", modifier_.max.ToString() } });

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

			if (tween)
			{
				// Mathf.InverseLerp clamps to 0..1, so values outside Min..Max pin the needle to
				// the gauge ends.
				float oldProg = Mathf.InverseLerp(Min, Max, oldValue);
				float newProg = Mathf.InverseLerp(Min, Max, Value);

				// Rotating in two halves through the midpoint keeps each leg to half the arc, so
				// DOTween's shortest-way rotation follows the gauge rather than cutting across.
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
				var progress = Mathf.Clamp01(Mathf.InverseLerp(Min, Max, Value));
				float value_ = Mathf.Lerp(minDialRot, maxDialRot, progress);
				dial.localEulerAngles = new Vector3(0, 0, value_);
			}

			valueText.text = Value.ToString();

			SetObjectiveTick();
		}

		private void SetObjectiveTick()
		{
			// With a null modifier there is no objective to show.
			if (modifier == null) return;

			// A Precision objective is met only at the exact amount, and a PrecisionRange one at
			// any value from min to max inclusive. With several entries, the last one handled sets
			// the tick and colours.
			foreach (var m in modifier.modifiers)
			{
				switch (m.type)
				{
					case Data.MissionResourceModifier.Modifier.EType.Precision:
						var met = m.amount == Value;
						targetTick.DOFade(met ? 1 : 0, 0.1f);
						SetObjectiveColours(met);
						break;

					case Data.MissionResourceModifier.Modifier.EType.PrecisionRange:
						var met2 = Value >= m.min && Value <= m.max;
						targetTick.DOFade(met2 ? 1 : 0, 0.1f);
						SetObjectiveColours(met2);
						break;
				}
			}
		}

		private void SetObjectiveColours(bool complete)
		{
			Color c = complete ? objectiveMetColour : objectiveNotMetColour;

			targetText.color = c;
			targetBox.color = c;
			dialFill.color = c;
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

		#region Data Bindings

		Agency Valrovel.Tutorial.Tooltips.IDataBinding<Agency>.GetBinding() => screen.agency;

		Data.MissionResource Valrovel.Tutorial.Tooltips.IDataBinding<Data.MissionResource>.GetBinding() => resource;

		Data.MissionResourceModifier Valrovel.Tutorial.Tooltips.IDataBinding<Data.MissionResourceModifier>.GetBinding() => modifier;

		MissionGameplayResourcesBar Valrovel.Tutorial.Tooltips.IDataBinding<MissionGameplayResourcesBar>.GetBinding() => screen.ResourcesBar;

		#endregion
	}
}
