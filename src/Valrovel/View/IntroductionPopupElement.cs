/*
 * Shows an agency introduction message that closes on its cancel button or the
 * Navigate_Additional_Action_1 input. SetIntroText builds the title and content localisation keys
 * from the agency enum's name and fills the icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class IntroductionPopupElement : AstroPopupElement
    {
        [Header("Text")]
        public AutoLocalise title;
        public AutoLocalise content;

        [Header("Icon")]
        [SerializeField] private Image iconAgency;
        [SerializeField] private Sprite fallbackSprite;

        [Header("Buttons")]
        [SerializeField] private Button cancelButton;

        public override void Initialise(UIStateController controller)
        {
            base.Initialise(controller);
            cancelButton.onClick.AddListener(() => Close(true));
            SetAction(UIAction.Navigate_Additional_Action_1, () => Close(true));
            // Set after the base setup, with a fixed value one below the generic popup's -99.
            Priority = -100;
        }

        protected override void OnFocused()
        {
            base.OnFocused();

            AudioManager.Instance.Play(AudioClipId.SFX_EventOpen);
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(false);
        }

        protected override void PlayClose()
        {
            base.PlayClose();

            AudioManager.Instance.Play(AudioClipId.SFX_EventClose);
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(true);
        }

        public void SetIntroText(Agency.Type agency)
        {
            // The enum value's name is inserted between a fixed prefix and suffix, so each agency
            // needs its own pair of keys.
            title.tag = $"IntroMessage_{agency}_Title";
            content.tag = $"IntroMessage_{agency}_Content";
            PopulateIcon();
        }

        private void PopulateIcon()
        {
            // The icon comes from the client's own agency, not the agency argument, and falls back
            // to fallbackSprite when no sprite is found; SetNativeSize then sizes it to the
            // sprite.
            iconAgency.sprite = client.agency.TryGetSprite(out Sprite sprite) ? sprite : fallbackSprite;
            iconAgency.SetNativeSize();
        }
    }
}
