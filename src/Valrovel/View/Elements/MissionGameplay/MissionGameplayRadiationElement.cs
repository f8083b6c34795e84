using UnityEngine;
using DG.Tweening;

namespace Valrovel.View.Elements.MissionGameplay
{
	/// <summary>
	/// Stability readout as a percentage. Values are fractions clamped to 0 to 1, so 0.8 minus 0.25
	/// shows "55%".
	/// </summary>
	public class MissionGameplayRadiationElement : MonoBehaviour
	{
		[SerializeField] private Animator animator;

		[SerializeField] private TextSetter valueText;

		private bool active;

	    private float current;
	    public void Setup(float currentReliability)
		{
			active = true;
			gameObject.SetActive(true);
	        current = currentReliability;
			valueText.text = string.Format("{0:0%}", currentReliability);
		}

		public void AnimateStability(float reduction)
		{
			if (!active) return;

			float target = Mathf.Clamp(current - reduction, 0, 1);

			animator.SetTrigger("Flash");
			// Repeated calls before a tween ends start from the partly animated value, so
			// reductions add up.
			DOTween.To(() => current, x =>
			{
				current = x;
				valueText.text = string.Format("{0:0%}", current);
			}, target, 0.5f);
		}

		public void PlayOut()
	    {
			animator.SetTrigger("Out");
		}

		public void Hide()
		{
			active = false;
			gameObject.SetActive(false);
		}
	}
}
