/*
 * Thirteen variable categories. With no explicit values, they number from Purchase = 0 through
 * Other = 12.
 */
namespace XLRDataLib
{
    /// <summary>
    /// Variable type enum
    /// </summary>
    public enum XLRVariableType
    {
        Purchase,
        Sales,
        Capacities, 
        Qualities,
        BlendingTerm,
        SubmodelTerm,
        Flow, 
        Inventory, 
        Penalty, 
        Infeasibility, 
        ProcessLimit, 
        Transfer, 
        Other
    }
}
