/*
 * Standard payload variant, giving only its fixed localisation tag.
 */
namespace Valrovel.Model.PayloadVariation
{
    public class PayloadStandard : IPayloadVariation
    {
        public string LocalisationTag()
        {
            return "Payload_Variant_Standard";
        }
    }
}
