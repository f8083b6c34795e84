/*
 * Shows a reliability fraction as one or two filled images with a threshold colour and a percent
 * label. It also holds the agency, mission, modifier list and payload or vehicle that its
 * data-binding getters return. The single-value Set draws both fills at the same level and hides
 * the modifier badge. The four-argument Set draws the modified value on the positive fill and the
 * unmodified one on the half-transparent negative fill, then shows a penalty badge with the
 * mission type's icon.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Valrovel.Tutorial.Tooltips;

using static Valrovel.Data;

using Valrovel.Model.Modifiers;

namespace Valrovel.View.VehicleDesigner
{
	public class VehicleStatsReliabilitySlider : MonoBehaviour, IDataBinding<Agency>, IDataBinding<Data.Payload>, IDataBinding<List<ValueModifier>>, IDataBinding<Mission>, IDataBinding<Vehicle>
	{
		#region Fields

		[Header("Fill")]
        [SerializeField]
        private Image positiveFill;
		[SerializeField]
		private Image negativeFill;

		[Header("Modifier")]
		[SerializeField]
		private GameObject modifierObject;
		[SerializeField]
		private TextSetter modifierValue;
		[SerializeField]
		private Image modifierIcon;

		[Header("Variables")]
		[SerializeField]
        private LocalisationVariables variables;

		private Agency agency;
		private Data.Payload payload;
		private List<ValueModifier> modifiers;
		private Mission mission;
		private Vehicle vehicle;

		#endregion

		public void Set(float val)
        {
            // The value is clamped to 0..1, and the colour lookup takes a 0..100 rating, so 0.72
            // is looked up as 72.
            val = Mathf.Clamp01(val);
            var color = ViewData.GetRatingThresholdColour(val * 100f);

			if (positiveFill != null)
			{
	            positiveFill.fillAmount = val;
	            positiveFill.color = color;
			}
			if (negativeFill != null)
			{
				negativeFill.fillAmount = val;
				// Same colour at half alpha.
				negativeFill.color = new Color(color.r, color.g, color.b, color.a * 0.5f);
			}

            if (variables != null)
                variables.Set("value", string.Format("{0:0%}", val));
			
			if(modifierObject != null)
			{
				modifierObject.gameObject.SetActive(false);
			}
        }

		public void Set(float val, float unmodifiedValue, float modifier, Data.MissionTemplate.RequestMissionType.EType type)
		{
			val = Mathf.Clamp01(val);
			var color = ViewData.GetRatingThresholdColour(val * 100f);
			unmodifiedValue = Mathf.Clamp01(unmodifiedValue);
			// The modifier is always shown as a negative percent whatever its sign, so 0.1 and
			// -0.1 both become "-10%".
			modifier = Mathf.Abs(modifier);

			if (positiveFill != null)
			{
				positiveFill.fillAmount = val;
				positiveFill.color = color;
			}
			if (negativeFill != null)
			{
				negativeFill.fillAmount = unmodifiedValue;
				negativeFill.color = new Color(color.r, color.g, color.b, color.a * 0.5f);
			}

			if (variables != null)
				variables.Set("value", string.Format("{0:0%}", val));

			if (modifierObject != null)
			{
				modifierObject.gameObject.SetActive(true);
				modifierValue.text = string.Format("-{0:0%}", modifier);
				modifierIcon.sprite = ViewData.GetMissionModifierSprite(type);
			}
		}

		/// <summary>
		/// Payload and vehicle bindings exclude each other: each setter nulls the other, so the
		/// bindings expose only the current subject.
		/// </summary>
		public void SetPayloadDataBindings(Agency agency, Mission mission, List<ValueModifier> modifiers, Data.Payload payload)
		{
			this.vehicle = null;
			this.agency = agency;
			this.mission = mission;
			this.modifiers = modifiers;
			this.payload = payload;
		}

		public void SetVehicleDataBindings(Agency agency, Mission mission, List<ValueModifier> modifiers, Vehicle vehicle)
		{
			this.payload = null;
			this.agency = agency;
			this.mission = mission;
			this.modifiers = modifiers;
			this.vehicle = vehicle;
		}

		/// <summary>
		/// These return whatever the last SetPayloadDataBindings or SetVehicleDataBindings call
		/// stored, and null before either has run.
		/// </summary>
		Agency IDataBinding<Agency>.GetBinding()
		{
			return agency;
		}

		Data.Payload IDataBinding<Data.Payload>.GetBinding()
		{
			return payload;
		}

		List<ValueModifier> IDataBinding<List<ValueModifier>>.GetBinding()
		{
			return modifiers;
		}

		Mission IDataBinding<Mission>.GetBinding()
		{
			return mission;
		}

		Vehicle IDataBinding<Vehicle>.GetBinding()
		{
			return vehicle;
		}
	}
}
