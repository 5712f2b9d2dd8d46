/*
 * Holds a snapshot of one solver iteration as settable properties: counts of variables and
 * equations, feasibility and convergence scalars, per-variable and per-equation arrays, ID lists
 * and three message lists. Nothing is computed here. Each setter stores its value and each getter
 * returns it. The array properties keep the caller's array by reference, while the three message
 * properties copy strings into and out of private lists. The scalar and message properties share
 * names with those read by XLPIterationWrapper, and the wrapper's Get methods yield arrays of the
 * shapes stored in the array properties.
 */
using System.Collections.Generic;

namespace XLRDataLib
{
    public class XLPIteration
    {
        private int nIteration = 0;               // current Iteration Number
        /// <summary>
        /// Not assigned in the constructor, so this stays 0 until NumOfVariables is set. Nothing
        /// here ties the lengths of the per-variable arrays to this count.
        /// </summary>
        private int nVars;                         // number of variables
        /// <summary>
        /// Stays 0 until NumOfEquations is set. Like nVars, it is not checked against the lengths
        /// of the per-equation arrays.
        /// </summary>
        private int nEqns;                         // number of equations
        private int nNonLinVar = 0;                // number of non-linear variables
        private int nNonLinEqn = 0;                // number of non-linear equations
        private bool bFeasStatus = false;          // Feasibility status
        private double dObjVal = 0;                 // Objective
        private double dObjConvFunc = 0;              // Objective convergence measure
        private double dResConvFunc = 0;        // Residual convergence measure
        private double dVarConvFunc = 0;      // Variable convergence measure
        private double dFunction = 0;                // Penalty function
        private double dNonLinRatio = 0;             // Non-linear ratio
        private double dFeasVal = 0;                // Current feasibility value
        private double dUserObj = 0;                // Value of the user specified objective
        /// <summary>
        /// Starts non-null, but the setter accepts null without checking, so FeasRowName can return
        /// null after assignment.
        /// </summary>
        private string strFeasRowName = "";           // Name of equation causing infeasibility
        /// <summary>
        /// These six arrays have no initializer and are not created by the constructor, so their
        /// properties return null until assigned.
        /// </summary>
        private double[] dVarValues;               // Array of Variable values
        private double[] dVarShadowPrices;         // Array of Variable shadow prices
        private double[] dVarStepBnds;             // Array for distance of variables to step bound
        private double[] dEqnValues;               // Array of equation values
        private double[] dEqnShadowPrices;          // Array of equation shadow prices
        private double[] dEqnInfeasSums;           // Array of equation infeasibility sums
        /// <summary>
        /// The three message lists are created in the constructor and never replaced. The message
        /// getters and setters therefore always work on a non-null list.
        /// </summary>
        private List<string> strErrorMessages;        // Error Messages
        private List<string> strWarningMessages;      // Warning Messages
        private List<string> strInfoMessages;         // Info Messages
        /// <summary>
        /// Like the double arrays, these four ID arrays stay null until set and are stored by
        /// reference.
        /// </summary>
        private int[] nEqnIDsLargestInfeas;        // List of equations with largest infeasibilities
        private int[] nEqnIDsLargestResiduals;   // List of equations with largest residuals
        private int[] nEqnIDsLargestShadowPrices;  // List of equation with largest shadow prices
        private int[] nVarIDsLargestChanges;       // List of variables with largest changes in value

        /// <summary>
        /// Re-applies the scalar defaults and creates the message lists. nVars, nEqns and every
        /// array field are left at their language defaults of 0 and null.
        /// </summary>
        public XLPIteration()
        {
            nIteration = 0;
            nNonLinVar = 0;
            nNonLinEqn = 0;
            bFeasStatus = false;
            dObjVal = 0;
            dObjConvFunc = 0;
            dResConvFunc = 0;
            dVarConvFunc = 0;
            dFunction = 0;
            dNonLinRatio = 0;
            dFeasVal = 0;
            dUserObj = 0;
            strFeasRowName = "";
            strErrorMessages = new List<string>();
            strWarningMessages = new List<string>();
            strInfoMessages = new List<string>();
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

        public int NumOfVariables
        {
            get
            {
                return nVars;
            }
            set
            {
                nVars = value;
            }
        }

        public int NumOfEquations
        {
            get
            {
                return nEqns;
            }
            set
            {
                nEqns = value;
            }
        }

        public int NumNLVariables
        {
            get
            {
                return nNonLinVar;
            }
            set
            {
                nNonLinVar = value;
            }
        }

        public int NumNLEquations
        {
            get
            {
                return nNonLinEqn;
            }
            set
            {
                nNonLinEqn = value;
            }
        }

        public bool FeasStatus
        {
            get
            {
                return bFeasStatus;
            }
            set
            {
                bFeasStatus = value;
            }
        }

        public double ObjValue
        {
            get
            {
                return dObjVal;
            }
            set
            {
                dObjVal = value;
            }
        }

        public double ObjConvFunc
        {
            get
            {
                return dObjConvFunc;
            }
            set
            {
                dObjConvFunc = value;
            }
        }

        public double ResConvFunc
        {
            get
            {
                return dResConvFunc;
            }
            set
            {
                dResConvFunc = value;
            }
        }

        public double VarConvFunc
        {
            get
            {
                return dVarConvFunc;
            }
            set
            {
                dVarConvFunc = value;
            }
        }

        public double FunctionValue
        {
            get
            {
                return dFunction;
            }
            set
            {
                dFunction = value;
            }
        }

        public double NonLinRatio
        {
            get
            {
                return dNonLinRatio;
            }
            set
            {
                dNonLinRatio = value;
            }
        }

        public double FeasVal
        {
            get
            {
                return dFeasVal;
            }
            set
            {
                dFeasVal = value;
            }
        }

        public double UserObj
        {
            get
            {
                return dUserObj;
            }
            set
            {
                dUserObj = value;
            }
        }

        public string FeasRowName
        {
            get
            {
                return strFeasRowName;
            }
            set
            {
                strFeasRowName = value;
            }
        }

        /// <summary>
        /// The getter and setter share one array instance with the caller, so writing into the
        /// returned array changes the stored data without going through the setter. The other array
        /// properties below behave the same way.
        /// </summary>
        public double[] VarValues
        {
            get
            {
                return dVarValues;
            }
            set
            {
                dVarValues = value;
            }
        }

        public double[] VarShadowPrices
        {
            get
            {
                return dVarShadowPrices;
            }
            set
            {
                dVarShadowPrices = value;
            }
        }

        public double[] VarStepBnds
        {
            get
            {
                return dVarStepBnds;
            }
            set
            {
                dVarStepBnds = value;
            }
        }

        public double[] EqnValues
        {
            get
            {
                return dEqnValues;
            }
            set
            {
                dEqnValues = value;
            }
        }

        public double[] EqnShadowPrices
        {
            get
            {
                return dEqnShadowPrices;
            }
            set
            {
                dEqnShadowPrices = value;
            }
        }

        public double[] EqnInfeasSum
        {
            get
            {
                return dEqnInfeasSums;
            }
            set
            {
                dEqnInfeasSums = value;
            }
        }

        /// <summary>
        /// Each read builds a new array from the list, so changes to the returned array leave the
        /// stored messages untouched. With no messages the result is an empty array, not null.
        /// </summary>
        public string[] ErrorMessages
        {
            get
            {
                return strErrorMessages.ToArray();
            }
            // A null value is ignored and the old messages stay. Otherwise the list is cleared and
            // then refilled, so assignment replaces the messages rather than appending to them.
            // XLPIterationWrapper returns null when there are no messages, so assigning its result
            // keeps the previous contents instead of clearing them.
            set
            {
                if (value != null)
                {
                    strErrorMessages.Clear();
                    strErrorMessages.AddRange(value);
                }
            }
        }

        /// <summary>
        /// Same copy-out and replace-on-set behaviour as ErrorMessages, including ignoring a null
        /// assignment.
        /// </summary>
        public string[] WarningMessages
        {
            get
            {
                return strWarningMessages.ToArray();
            }
            set
            {
                if (value != null)
                {
                    strWarningMessages.Clear();
                    strWarningMessages.AddRange(value);
                }
            }
        }

        /// <summary>
        /// Same copy-out and replace-on-set behaviour as ErrorMessages, including ignoring a null
        /// assignment.
        /// </summary>
        public string[] InfoMessages
        {
            get
            {
                return strInfoMessages.ToArray();
            }
            set
            {
                if (value != null)
                {
                    strInfoMessages.Clear();
                    strInfoMessages.AddRange(value);
                }
            }
        }

        /// <summary>
        /// Stored by reference and null if never set. Its length is not related to NumOfEquations
        /// here. The residual and shadow-price ID properties below behave the same way.
        /// </summary>
        public int[] EquationIDsLargestInfeas
        {
            get
            {
                return nEqnIDsLargestInfeas;
            }
            set
            {
                nEqnIDsLargestInfeas = value;
            }
        }

        public int[] EquationIDsLargestResiduals
        {
            get
            {
                return nEqnIDsLargestResiduals;
            }
            set
            {
                nEqnIDsLargestResiduals = value;
            }
        }

        public int[] EquationIDsLargestShadowPrices
        {
            get
            {
                return nEqnIDsLargestShadowPrices;
            }
            set
            {
                nEqnIDsLargestShadowPrices = value;
            }
        }

        /// <summary>
        /// Same reference semantics as the equation ID arrays, here for variable IDs.
        /// </summary>
        public int[] VariableIDsLargestChanges
        {
            get
            {
                return nVarIDsLargestChanges;
            }
            set
            {
                nVarIDsLargestChanges = value;
            }
        }
    }
}
