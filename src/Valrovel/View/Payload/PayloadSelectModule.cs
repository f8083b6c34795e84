/*
 * Fills one module row in the payload view: an icon chosen by module category, a localised name, a
 * rating against the base module, and a dimmed look when the module is unused in the phase shown.
 */
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Payload
{
    public class PayloadSelectModule : MonoBehaviour
    {
        [Header("Elements")]

        [SerializeField] private Image background;
        [SerializeField] private Image moduleIcon;
        [SerializeField] private AutoLocalise moduleName;
        [SerializeField] private Elements.RatingSetter rating;

        [SerializeField] private CanvasGroup canvasGroup;

        public void Set(PayloadSelectState.ModuleData data, Data.Payload.Module baseModule, bool used)
        {
            moduleIcon.sprite = ModuleIcon(data.module.type);
            moduleName.tag = "Module_" + data.module.id;
            rating.Set(data.module.rating, baseModule.rating);

            // Unused modules stay visible at 20 percent opacity rather than being hidden.
            canvasGroup.alpha = used ? 1f : 0.2f;
        }

        public void SetBackgroundColor(Color c)
        {
            background.color = c;
        }

        private Sprite ModuleIcon(Data.Payload.Module.EType type)
        {
            // Module types map in pairs onto four resource-sprite categories; a type not listed
            // leaves the category empty.
            var category = string.Empty;

            switch (type)
            {
                case Data.Payload.Module.EType.ShortRangeComms:
                case Data.Payload.Module.EType.LongRangeComms: { category = "Communication"; break; }

                case Data.Payload.Module.EType.OrbitalNavigation:
                case Data.Payload.Module.EType.TransferNavigation: { category = "Navigation"; break; }

                case Data.Payload.Module.EType.PlanetaryObservation:
                case Data.Payload.Module.EType.StellarObservation: { category = "Data"; break; }

                case Data.Payload.Module.EType.Crew:
                case Data.Payload.Module.EType.MarsFinal: { category = "Crew"; break; }
            }

            // The lookup's bool result is ignored, so the caller receives whatever sprite the
            // lookup writes to icon.
            ViewData.TryGetResourceSprite(category, out Sprite icon);
            return icon;
        }
    }
}
