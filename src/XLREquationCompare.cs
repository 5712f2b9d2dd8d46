using System;
using System.Collections.Generic;


namespace XLRDataLib
{
    /// <summary>
    /// Comparer that compares the iteration inf slack, used with the 
    /// List.Sort method
    /// </summary>
    class EquationCompareIterationInfSlack : IComparer<XLREquation>
    {
        /// <summary>
        /// Sorts by descending magnitude: negating CompareTo puts the largest absolute value first,
        /// so -5 comes before 3. An out-of-range iteration yields -1 and sorts as magnitude 1.
        /// </summary>
        public int Compare(XLREquation x, XLREquation y)
        {
            return -1 * Math.Abs(x.IterationInfSlack).CompareTo(
                Math.Abs(y.IterationInfSlack));
        }
    }

    /// <summary>
    /// Comparer that compares either linear or non-linear residual 
    /// depending on whether the model is linear or non-linear
    /// </summary>
    class EquationCompareInfeasibility : IComparer<XLREquation>
    {
        /// <summary>
        /// Same descending order on Infeasibility, which throws for a non-linear equation that has
        /// no iteration records.
        /// </summary>
        public int Compare(XLREquation x, XLREquation y)
        {
            return -1 * Math.Abs(x.Infeasibility).CompareTo(
                Math.Abs(y.Infeasibility));
        }
    }

    /// <summary>
    /// Comparer that compares the iteration residual, used with the 
    /// List.Sort method
    /// </summary>
    class EquationCompareResidual : IComparer<XLREquation>
    {
        public int Compare(XLREquation x, XLREquation y)
        {
            return -1 * Math.Abs(x.IterationResidual).CompareTo(
                Math.Abs(y.IterationResidual));
        }
    }

    /// <summary>
    /// Comparer that compares the iteration shadow price, used with the 
    /// List.Sort method
    /// </summary>
    class EquationCompareShadowPrice : IComparer<XLREquation>
    {
        public int Compare(XLREquation x, XLREquation y)
        {
            return -1 * Math.Abs(x.IterationShadowPrice).CompareTo(
                Math.Abs(y.IterationShadowPrice));
        }
    }

    /// <summary>
    /// Comparer that compares the equation name, used with the 
    /// List.Sort method
    /// </summary>
    class EquationCompareName : IComparer<XLREquation>
    {
        public int Compare(XLREquation x, XLREquation y)
        {
            // Culture-sensitive ordering; a null EquationName on x throws.
            return x.EquationName.CompareTo(y.EquationName);
        }
    }
}
