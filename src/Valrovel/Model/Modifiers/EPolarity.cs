namespace Valrovel.Model.Modifiers
{
    /// <summary>
    /// Whether a modifier is good, bad or neither for the agency it applies to.
    /// </summary>
    public enum EPolarity
    {
        Positive,
        Neutral,
        Negative,
    }
}
