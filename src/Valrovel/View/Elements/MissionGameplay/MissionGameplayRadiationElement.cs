/*
 * Shows a percentage that drops as stability is lost, flashing on each loss and tweening the text
 * from the shown value to a running target. Setup must run first, since AnimateStability does
 * nothing while inactive; Hide clears that, and PlayOut only fires the Out trigger.
 */
using UnityEngine;
using DG.Tweening;

namespace Valrovel.View.Elements.MissionGameplay
{
	public class MissionGameplayRadiationElement : MonoBehaviour
	{
		[SerializeField] private Animator animator;

		[SerializeField] private TextSetter valueText;

		private bool active;

	    private float current;

	    private float targetValue;

	    private Tween stabilityTween;
	    public void Setup(float currentReliability)
		{
			active = true;
			gameObject.SetActive(true);
	        current = currentReliability;
	        targetValue = currentReliability;
			valueText.text = string.Format("{0:0%}", currentReliability);
		}

		public void AnimateStability(float reduction)
		{
			if (!active) return;

			// The target stays within 0..1; e.g. 0.8 with a reduction of 0.3 gives 0.5, and a
			// reduction of 1 or more gives 0.
			float target = Mathf.Clamp(targetValue - reduction, 0, 1);
			targetValue = target;

			animator.SetTrigger("Flash");
			// Repeated calls before a tween ends reduce from the previous target, so
			// reductions add up.
			if (stabilityTween.IsActive()) stabilityTween.Kill();
			stabilityTween = DOTween.To(() => current, x =>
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
