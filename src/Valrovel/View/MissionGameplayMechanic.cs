/*
 * Shows the resource that a mission mechanic modifies, as an icon and an emphasised localised
 * name. Set hides the whole object for a null modifier and hides only the image when no sprite
 * matches the resource name. Otherwise, it activates the object after the text and image are
 * filled.
 */
namespace Valrovel.View
{
    using static Valrovel.Data;
    using UnityEngine;
    using UnityEngine.UI;

    using System.Linq;
    using System.Text;


    public class MissionGameplayMechanic : MonoBehaviour
    {
        [SerializeField] private Image mechanicResourceImage;
        [SerializeField] private TextSetter mechanicResourceText;

        public void Set(MissionResourceModifier resourceModifier)
        {
            if (resourceModifier == null)
            {
                gameObject.SetActive(false);
                return;
            }

            if (ViewData.TryGetResourceSprite(resourceModifier.resourceName, out Sprite sprite))
            {
                mechanicResourceImage.sprite = sprite;
                mechanicResourceImage.enabled = true;
            }
            else
            {
                mechanicResourceImage.enabled = false;
            }

            mechanicResourceText.text = CompileResourceText(resourceModifier);

            gameObject.SetActive(true);
        }

        private string CompileResourceText(MissionResourceModifier resourceModifier)
        {
            StringBuilder sb = new StringBuilder();
            
            // The name is localised under Mission_Gameplay_Resource_ plus the resource name, then
            // wrapped in a TextMeshPro Emphasis style tag.
            sb.Append("<style=Emphasis>").Append(ScriptableObjectSingleton<Localisation>.instance.Localise("Mission_Gameplay_Resource_" + resourceModifier.resourceName)).Append("</style>");

            return sb.ToString();
        }
    }
}
