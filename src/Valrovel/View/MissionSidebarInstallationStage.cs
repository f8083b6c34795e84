/*
 * Draws one numbered stage of an installation's milestone chain. A complete stage swaps its number
 * for the complete icon and colours the frame and connector with positiveColor; an incomplete
 * stage uses neutralColor. The connector to the next stage is hidden on the last stage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class MissionSidebarInstallationStage : MonoBehaviour
	{
		[SerializeField] private TextSetter textSetter;
		[SerializeField] private TextSetter indexSetter;
		[SerializeField] private Image frameIcon;
		[SerializeField] private Image completeIcon;
		[SerializeField] private Image nextLine;
		[Header("Colours")]
		[SerializeField] private Color neutralColor;
		[SerializeField] private Color positiveColor;

        public void Setup(string name, bool isComplete, int index, bool isSelected, bool isLast)
		{
			textSetter.text = name;
			indexSetter.text = "" + index;

			if (isComplete)
			{
				completeIcon.gameObject.SetActive(true);
				indexSetter.gameObject.SetActive(false);
				frameIcon.color = positiveColor;
				nextLine.color = positiveColor;
			}
			else
			{
				completeIcon.gameObject.SetActive(false);
				indexSetter.gameObject.SetActive(true);
				frameIcon.color = neutralColor;
				nextLine.color = neutralColor;
			}

			nextLine.gameObject.SetActive(!isLast);
		}
	}
}
