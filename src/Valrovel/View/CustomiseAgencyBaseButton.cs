/*
 * Overview entry for the agency's base. It shows the base texture and a name field whose edits go
 * straight into CustomAgencyData, with BaseNameTEMP kept alongside; a clear event resets the
 * pending name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CustomiseAgencyBaseButton : CustomiseAgencyButton
    {
        [SerializeField]
        private RawImage baseTexture;
        [SerializeField]
        private TMP_InputField textInput;
        [SerializeField]
        private UIOnClicks onClicks;

        public string BaseNameTEMP { get; private set; }

        public override CustomiseAgency.EState State => CustomiseAgency.EState.Base;

        public override void Initialise(CustomiseAgency customiseAgency)
        {
            base.Initialise(customiseAgency);

            textInput.onValueChanged.AddListener(this.OnTextInput);
            // This keeps the pending name in step when CustomiseAgency clears its data.
            CustomiseAgency.onClearData += delegate { BaseNameTEMP = null; };
        }

        public override void Refresh()
        {
            base.Refresh();

            if (ViewData.TryGetBaseTexture(this.CustomiseAgency.AgencyType, out Texture2D texture))
                this.baseTexture.texture = texture;

            this.BaseNameTEMP = this.CustomiseAgency.CustomAgencyData.customBaseName;
            // With no saved name, the localised default base name fills the field.
            this.OnTextInput(this.BaseNameTEMP ?? ScriptableObjectSingleton<Localisation>.instance.Localise($"Base_{this.CustomiseAgency.AgencyType}"));
        }

        private void OnTextInput(string text)
        {
            string defaultTitle = ScriptableObjectSingleton<Localisation>.instance.Localise($"Base_{this.CustomiseAgency.AgencyType}");
            // Blank text or text equal to the localised default stores null, so the default base
            // name applies.
            if (string.IsNullOrWhiteSpace(text) || text == defaultTitle)
            {
                this.textInput.text = text;
                this.CustomiseAgency.CustomAgencyData.customBaseName = this.BaseNameTEMP = null;
                return;
            }

            // Unlike the appearance screen, each edit is committed at once to CustomAgencyData as
            // well as kept in the TEMP property.
            this.CustomiseAgency.CustomAgencyData.customBaseName = this.BaseNameTEMP = this.textInput.text = text;
        }
    }
}
