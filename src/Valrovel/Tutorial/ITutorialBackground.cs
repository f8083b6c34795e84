using UnityEngine;

namespace Valrovel.Tutorial
{
	/// <summary>
	/// A screen that tells tutorial popups and tooltips shown over it which background colour to
	/// use.
	/// </summary>
	public interface ITutorialBackground
	{
		Color GetBackgroundColor();
	}
}
