using System;
using System.Collections.Generic;


namespace XLRDataLib
{
    /// <summary>
    /// Comparer that compares the the relative delta, used with the 
    /// List.Sort method
    /// </summary>
    class VariableDeltaCompareRelativeDelta : IComparer<XLRVariableDelta>
    {
        public int Compare(XLRVariableDelta x, XLRVariableDelta y)
        {
            // Largest absolute relative delta first, because negating CompareTo turns ascending
            // order into descending.
            return -1 * Math.Abs(x.RelativeDelta).CompareTo(
                Math.Abs(y.RelativeDelta));
        }
    }
     
}
