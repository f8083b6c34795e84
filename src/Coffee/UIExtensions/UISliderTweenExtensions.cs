using DG.Tweening;

namespace Coffee.UIExtensions
{
	public static class UISliderTweenExtensions
	{
		/// <summary>
		/// Tweens the slider's gain (IncreaseValue) to endValue over duration.
		/// </summary>
		public static Tweener DOIncrease(this UISlider slider, float endValue, float duration)
		{
			return DOTween.To(() => slider.IncreaseValue, x => slider.IncreaseValue = x, endValue, duration);
		}
	}
}
