/*
 * Shows the current universe turn as a formatted date, refreshing on turn advance, universe start
 * and language change, and dims while the events log history is open.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class HUDTimelineElement : AstroViewElement
    {
        public TextSetter dateText;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            astroController.clientStream.Listen<NetMessages.UniverseAdvanceTurn>(_ => Refresh());
            astroController.clientStream.Listen<NetMessages.UniverseStart>(_ => Refresh());

            ScriptableObjectSingleton<Localisation>.instance.localisationChanged += Refresh;

            // HUDEventsLog raises this as a static event, so OnDestroy removes this instance's
            // handler.
            HUDEventsLog.OnEventHistoryToggled += OnEventHistoryToggled;
        }

        private void OnDestroy()
        {
            HUDEventsLog.OnEventHistoryToggled -= OnEventHistoryToggled;
        }

        private void OnEventHistoryToggled(bool isOn)
        {
            var canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup)
            {
                // Half opacity while the history is on, full otherwise; nothing changes if no
                // CanvasGroup is attached.
                canvasGroup.alpha = isOn ? 0.5f : 1f;
            }
        }

        protected override void _Refresh()
        {
            dateText.text = Data.instance.FormatDate(client.simulation.universe.turn);

            // The tick sound plays only if the HUDAdvanceTime element exists and reports time
            // advancing.
            if (ClientViewer.GetViewElement<HUDAdvanceTime>() && ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing)
            {
                AudioManager.Instance.Play(AudioClipId.SFX_NextEvent_TurnTick);
            }
        }

    }
}
