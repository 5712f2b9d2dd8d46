/*
 * The categories that XLREquation.DetermineXLREquType picks from an equation name's prefix and
 * length.
 */
namespace XLRDataLib
{
    /// <summary>
    /// Equation type enum
    /// </summary>
    public enum XLREquationType
    {
        MaterialBalance,
        UtilityBalance,
        Capacity,
        Equality,
        Control,
        RecursionBalance,
        SpecificationEquation,
        Other
    }
}
