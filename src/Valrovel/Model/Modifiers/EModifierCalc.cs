namespace Valrovel.Model.Modifiers
{
    /// <summary>
    /// How a value modifier is applied to its base value.
    /// </summary>
    public enum EModifierCalc
    {
        Add,
        Constant,
        Flat,
        Percentage,
        Zero,
    }
}
