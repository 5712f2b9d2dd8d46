/*
 * Holds one equation's values for one iteration: its value, shadow price and infeasibility sum,
 * plus three flags marking a large infeasibility, residual or shadow price. The class only stores
 * what callers set and computes none of the flags itself. LargeFeasibilitySlack reads and writes
 * the bLargeInfeasSum field.
 */
using System.Linq;

namespace XLRDataLib
{
    public class XLREquationIterationData
    {
        /// <summary>
        /// EquationID and IterationID label the record. Nothing here checks them against any other
        /// data.
        /// </summary>
        private int nEquationID;
        private int nIteration;                       // Iteration
        private double dEqnValue;                      // Equation value
        private double dEqnShadowPrice;                // Shadow price
        private double dEqnInfeasSum;                  // Infeasibility (i.e. violation from bounds)

        /// <summary>
        /// All three flags are false until a caller sets them.
        /// </summary>
        private bool bLargeInfeasSum;                  // Has a large change in infeasibilities
        private bool bLargeResidual;                   // Convergence measured by residuals is above threshold
        private bool bLargeShadowPrice;                // Has a large change in shadow prices

        public XLREquationIterationData()
        { }

        public int EquationID
        {
            get
            {
                return nEquationID;
            }
            set
            {
                nEquationID = value;
            }
        }

        public int IterationID
        {
            get
            {
                return nIteration;
            }
            set
            {
                nIteration = value;
            }
        }

        public double Value
        {
            get
            {
                return dEqnValue;
            }
            set
            {
                dEqnValue = value;
            }
        }

        public double ShadowPrice
        {
            get
            {
                return dEqnShadowPrice;
            }
            set
            {
                dEqnShadowPrice = value;
            }
        }

        public double InfeasSum
        {
            get
            {
                return dEqnInfeasSum;
            }
            set
            {
                dEqnInfeasSum = value;
            }
        }

        public bool LargeFeasibilitySlack
        {
            get
            {
                return bLargeInfeasSum;
            }
            set
            {
                bLargeInfeasSum = value;
            }
        }

        public bool LargeResidual
        {
            get
            {
                return bLargeResidual;
            }
            set
            {
                bLargeResidual = value;
            }
        }

        public bool LargeShadowPrice
        {
            get
            {
                return bLargeShadowPrice;
            }
            set
            {
                bLargeShadowPrice = value;
            }
        }
    }
}
