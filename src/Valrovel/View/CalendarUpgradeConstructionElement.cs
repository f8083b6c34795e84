/*
 * Fills a calendar-screen panel with pooled effect rows for the updated mission's vehicle: one row
 * per construction-trait effect, then one for its vehicle upgrade, with an empty-state row for
 * either section that has nothing. AstroInitialise builds the pool from a scene template and
 * subscribes to the static CalendarScreen.onPlayerMissionUpdated event, which OnDestroy
 * unsubscribes. Each event frees every row and rebuilds them, then hides the panel if no row is
 * active.
 */
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    public class CalendarUpgradeConstructionElement : ScreenElement<CalendarScreen>
    {
        [SerializeField]
        private LaunchUpgradeConstructionEffectElement effectTemplate;
        private SimplePooler<LaunchUpgradeConstructionEffectElement> effectPooler;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // The pool starts with no preallocated rows and creates rows under the template's own
            // parent; the template is then hidden so it never shows as a row itself.
            effectPooler = new SimplePooler<LaunchUpgradeConstructionEffectElement>(effectTemplate, effectTemplate.transform.parent, 0, null);
            effectTemplate.gameObject.SetActive(false);

            CalendarScreen.onPlayerMissionUpdated += OnPlayerMissionUpdated;
        }

        private void OnDestroy()
        {
            // The event is static, so without this a destroyed element would still be called on
            // later mission updates.
            CalendarScreen.onPlayerMissionUpdated -= OnPlayerMissionUpdated;
        }

        private void OnPlayerMissionUpdated(Mission mission)
        {
            // Rows from the previous mission are released first, so rows never pile up across
            // updates.
            effectPooler.FreeAll();

            // vehicleConstructionTrait
            bool anyEffects = false;
            if (mission.vehicle != null
                && mission.vehicle.ConstructionTrait != null)
            {
                foreach (var effect in mission.vehicle.ConstructionTrait.Effects)
                {
                    // A pooled row is taken even when Setup returns false; only a true result
                    // counts towards anyEffects.
                    bool setupSuccess = effectPooler.Get().Setup(client, mission, mission.vehicle.ConstructionTrait, effect);
                    if (setupSuccess)
                        anyEffects = true;
                }
            }

            // This covers no vehicle, no construction trait, an empty effect list, or every Setup
            // failing.
            if (!anyEffects)
                effectPooler.Get().SetEmpty(UpgradeConstructionEffectElement.EType.ConstructionTrait);

            // vechicleUpgrade
            // after so when value is displayed, it is the correct value after the upgrade
            bool hasUpgrade = false;
            // The && short-circuits, so a row is only taken from the pool once both the vehicle
            // and its upgrade exist.
            if (mission.vehicle != null
                && mission.vehicle.vehicleUpgrade != null
                && effectPooler.Get().Setup(client, mission, mission.vehicle.vehicleUpgrade.effect))
                hasUpgrade = true;

            if (!hasUpgrade)
                effectPooler.Get().SetEmpty(UpgradeConstructionEffectElement.EType.VehicleUpgrade);

            gameObject.SetActive(effectPooler.Count(x => x.gameObject.activeSelf) > 0);
        }
    }
}
