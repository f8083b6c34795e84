/*
 * Shows one milestone pip by recolouring its image to the filled colour or the default colour,
 * both set in the inspector.
 */
using UnityEngine.UI;
using UnityEngine;


namespace Valrovel.View
{
    public class MilestoneChallengeCounter : MonoBehaviour
    {
        [SerializeField] Image image;
        [SerializeField] Color defaultColor;
        [SerializeField] Color filledColor;

        public void SetFilled(bool isFilled)
        {
            image.color = isFilled ? filledColor : defaultColor;
        }
    }
}
