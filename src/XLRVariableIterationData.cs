using System.Linq;

namespace XLRDataLib
{
    /// <summary>
    /// Holds one variable's value, shadow price, bounds and step bound data for a single iteration.
    /// Its position in XLRVariable's list is the index that the Iteration* properties use.
    /// </summary>
    public class XLRVariableIterationData
    {
        private int nIteration;
        private int nVariableID;

        private double dVarValue;                   // Current value
        private double dVarShadowPrice;             // Current shadow price
        /// <summary>
        /// Distance to the step bound. XLRVariable shows this only when HasStepBound is true.
        /// </summary>
        private double dVarStepBnd;                 // Current distance to step bound
        private double dLowerBnd;                   // The lower bound of the Variable for the current iteration
        private double dUpperBnd;                   // The upper bound of the Variable for the current iteration
        /// <summary>
        /// When true, XLRVariable appends " S" to its bound strings and shows StepBound.
        /// </summary>
        private bool bHasStepBnd;                  // The variable has a step bound in the current iteration
        private XLRVariableBound nActiveBnd;            // Which bound of the variable is active in the current iteration
        /// <summary>
        /// This is never computed here and stays false until a caller sets it.
        /// </summary>
        private bool bLargeChange;                 // Flag for whether this had a large change from previous iteration

        public XLRVariableIterationData()
        { }

        public int VariableID
        {
            get
            {
                return nVariableID;
            }
            set
            {
                nVariableID = value;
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
                return dVarValue;
            }
            set
            {
                dVarValue = value;
            }
        }

        public double ShadowPrice
        {
            get
            {
                return dVarShadowPrice;
            }
            set
            {
                dVarShadowPrice = value;
            }
        }

        public double StepBound
        {
            get
            {
                return dVarStepBnd;
            }
            set
            {
                dVarStepBnd = value;
            }
        }

        public bool LargeChange
        {
            get
            {
                return bLargeChange;
            }
            set
            {
                bLargeChange = value;
            }
        }

        public double LowerBound
        {
            get
            {
                return dLowerBnd;
            }
            set
            {
                dLowerBnd = value;
            }
        }

        public double UpperBound
        {
            get
            {
                return dUpperBnd;
            }
            set
            {
                dUpperBnd = value;
            }
        }

        public bool HasStepBound
        {
            get
            {
                return bHasStepBnd;
            }
            set
            {
                bHasStepBnd = value;
            }
        }

        public XLRVariableBound ActiveBound
        {
            get
            {
                return nActiveBnd;
            }
            set
            {
                nActiveBnd = value;
            }
        }
    }
}
