namespace Valrovel.Model.PayloadVariation
{
    /// <summary>
    /// A choice of payload: the standard payload or one of its variants.
    /// </summary>
    public interface IPayloadVariation
    {
        string LocalisationTag();
    }
}
