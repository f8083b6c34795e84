/*
 * A TutorialTooltipStatItem subtype that adds no members of its own.
 */
using Valrovel.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipSliderStatItem : TutorialTooltipStatItem
	{
	}
}
