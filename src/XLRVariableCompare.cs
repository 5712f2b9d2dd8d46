using System.Collections.Generic;


namespace XLRDataLib
{
     /// <summary>
    /// Comparer that compares the variable name, used with the 
    /// List.Sort method
    /// </summary>
    class VariableCompareName : IComparer<XLRVariable>
    {
        public int Compare(XLRVariable x, XLRVariable y)
        {
            // Culture-sensitive string ordering; a null VariableName on x throws.
            return x.VariableName.CompareTo(y.VariableName);
        }
    }
    
}
