/*
 * Renders a tooltip reliability bar from outcome percentages. Each Set overload turns its inputs
 * into three boundaries between 0 and 1 and writes them to the _Range2, _Range3 and _Range4 floats
 * of the slider's material. It then hides all markers and queues a delayed callback through the
 * coroutine singleton, which reads the marker parent's width, places the markers at width times
 * boundary and shows them again. Last, each overload writes the percentage label with an inline
 * sprite tag.
 */
using Valrovel.Autoresolve;
using Valrovel.Common.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipReliabilityElement : MonoBehaviour
	{
		[Header("Reliability")]
		[SerializeField]
		private Image sliderImage;

		[SerializeField]
		private TextSetter reliabilityText;

		[Header("Markers")]
		[SerializeField]
		private RectTransform markerParent;

		[SerializeField]
		private RectTransform warningMarker;

		[SerializeField]
		private RectTransform successMarker;

		[SerializeField]
		private RectTransform outstandingMarker;

		/// <summary>
		/// Property ids are resolved once and shared by every instance, so SetFloat avoids string
		/// lookups.
		/// </summary>
		private static readonly int range2Prop = Shader.PropertyToID("_Range2");

		private static readonly int range3Prop = Shader.PropertyToID("_Range3");

		private static readonly int range4Prop = Shader.PropertyToID("_Range4");

		public void Set(AutoresolveMission autoresolve)
		{
			// An ImageInstancedMaterial exposes its own CustomMaterial, and any other Image falls
			// back to its material property. A null result skips the shader writes, but the
			// markers and label are still updated.
			Material material = ((sliderImage is ImageInstancedMaterial) ? ((ImageInstancedMaterial)sliderImage).CustomMaterial : sliderImage.material);
			// Warning and success share one boundary here, so the bar has no separate warning
			// band; e.g. FailureChance 20 and OutstandingChance 10 give 0.2, 0.2 and 0.9.
			float warningStart = (float)autoresolve.FailureChance / 100f;
			float successStart = (float)autoresolve.FailureChance / 100f;
			float outstandingStart = (float)(100 - autoresolve.OutstandingChance) / 100f;
			if (material != null)
			{
				material.SetFloat(range2Prop, warningStart);
				material.SetFloat(range3Prop, successStart);
				material.SetFloat(range4Prop, outstandingStart);
			}
			// Markers stay hidden until the delayed callback positions them, and this overload
			// never shows the warning marker again.
			warningMarker.gameObject.SetActive(false);
			successMarker.gameObject.SetActive(false);
			outstandingMarker.gameObject.SetActive(false);
			MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(2, delegate
			{
				// The width is read when the callback runs, not when Set is called. Only x
				// changes, so each marker keeps its authored y.
				float width = markerParent.rect.width;
				successMarker.anchoredPosition = new Vector2(width * successStart, successMarker.anchoredPosition.y);
				successMarker.gameObject.SetActive(true);
				outstandingMarker.anchoredPosition = new Vector2(width * outstandingStart, outstandingMarker.anchoredPosition.y);
				// With OutstandingChance 0 the boundary is 1.0 and the marker stays hidden.
				outstandingMarker.gameObject.SetActive(autoresolve.OutstandingChance > 0);
			});
			// Final Mars missions use the MarsReadiness sprite, and every other mission uses
			// PayloadReliability.
			if (autoresolve.Mission.template.IsFinalMarsMission)
			{
				reliabilityText.text = $"{autoresolve.Chance}% <size=28><sprite name=\"MarsReadiness\"></size>";
			}
			else
			{
				reliabilityText.text = $"{autoresolve.Chance}% <size=28><sprite name=\"PayloadReliability\"></size>";
			}
		}

		public void Set(float positive, float negative)
		{
			Material material = ((sliderImage is ImageInstancedMaterial) ? ((ImageInstancedMaterial)sliderImage).CustomMaterial : sliderImage.material);
			// Same layout as the mission overload, but the percentages are passed in directly;
			// e.g. positive 15 and negative 30 give 0.3, 0.3 and 0.85, and the label reads 70%.
			float warningStart = negative / 100f;
			float successStart = negative / 100f;
			float outstandingStart = (100f - positive) / 100f;
			if (material != null)
			{
				material.SetFloat(range2Prop, warningStart);
				material.SetFloat(range3Prop, successStart);
				material.SetFloat(range4Prop, outstandingStart);
			}
			warningMarker.gameObject.SetActive(false);
			successMarker.gameObject.SetActive(false);
			outstandingMarker.gameObject.SetActive(false);
			MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(2, delegate
			{
				float width = markerParent.rect.width;
				successMarker.anchoredPosition = new Vector2(width * successStart, successMarker.anchoredPosition.y);
				successMarker.gameObject.SetActive(true);
				outstandingMarker.anchoredPosition = new Vector2(width * outstandingStart, outstandingMarker.anchoredPosition.y);
				outstandingMarker.gameObject.SetActive(positive > 0f);
			});
			reliabilityText.text = $"{100f - negative}% <size=28><sprite name=\"PayloadReliability\"></size>";
		}

		public void Set(float positive, float neutral, float negative, float critical, float rating)
		{
			Material material = ((sliderImage is ImageInstancedMaterial) ? ((ImageInstancedMaterial)sliderImage).CustomMaterial : sliderImage.material);
			// The bar fills left to right: first whatever is left after positive, neutral and
			// negative, then the negative, neutral and positive bands; e.g. positive 20, neutral
			// 30 and negative 25 give 0.25, 0.5 and 0.8.
			float warningStart = (100f - positive - neutral - negative) / 100f;
			float successStart = (100f - positive - neutral) / 100f;
			float outstandingStart = (100f - positive) / 100f;
			if (material != null)
			{
				material.SetFloat(range2Prop, warningStart);
				material.SetFloat(range3Prop, successStart);
				material.SetFloat(range4Prop, outstandingStart);
			}
			warningMarker.gameObject.SetActive(false);
			successMarker.gameObject.SetActive(false);
			outstandingMarker.gameObject.SetActive(false);
			MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(2, delegate
			{
				float width = markerParent.rect.width;
				// Only this overload places and shows the warning marker.
				warningMarker.anchoredPosition = new Vector2(width * warningStart, warningMarker.anchoredPosition.y);
				warningMarker.gameObject.SetActive(true);
				successMarker.anchoredPosition = new Vector2(width * successStart, successMarker.anchoredPosition.y);
				successMarker.gameObject.SetActive(true);
				outstandingMarker.anchoredPosition = new Vector2(width * outstandingStart, outstandingMarker.anchoredPosition.y);
				outstandingMarker.gameObject.SetActive(positive > 0f);
			});
			// The label shows the rating rounded to an integer, independent of the band
			// boundaries.
			reliabilityText.text = $"{MathUtility.RoundToInt(rating)}% <size=28><sprite name=\"LaunchReliability\"></size>";
		}
	}
}
