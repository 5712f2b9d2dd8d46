namespace XLRDataLib
{
    /// <summary>
    /// Represents all of the quantities wanted when solving a nonlinear
    /// model for a given iteration.  All values are treated as strings
    /// because they are displayed on the user interface as strings and
    /// because the iteration values are reported by the solver as strings.
    /// </summary>
    public class IterationDatum
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IterationDatum() { }

        /// <summary>
        /// Iteration number reported by solver
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// Sum of nonlinear variable convergence residuals
        /// </summary>
        public string ValueVarConv { get; set; }
        /// <summary>
        /// Sum of nonlinear equation convergence residuals
        /// </summary>
        public string ValueResConv { get; set; }
        /// <summary>
        /// Weighted sum of variable convergence and nonlinear 
        /// convergence residuals
        /// </summary>
        public string ValueObjConv { get; set; }
        /// <summary>
        /// LP objective function of linearized solution
        /// </summary>
        public string ValueObjFunc { get; set; }
        /// <summary>
        /// Ratio of nonlinear to linear infeasibilities
        /// </summary>
        public string NonLinearRatio { get; set; }
        /// <summary>
        /// Name of the equation with the most linearized infeasibility
        /// </summary>
        public string MostLInfeasEq { get; set; }
        /// <summary>
        /// The sum of all linear infeasibilities from a linearized solution
        /// </summary>
        public string TotalLInfeasVal { get; set; }
        /// <summary>
        /// Warning/infeasibility messages for this iteration, if any
        /// </summary>
        public string Messages { get; set; }

        /// <summary>
        /// Derived property that is true when this iteration has messages
        /// </summary>
        public bool IsExpanded 
        {
            // Computed on every read from Messages, so it follows any later change to Messages.
            get 
            {
                // Null and empty both count as no messages. GetIterations stores an empty string
                // for an iteration that has none, so such rows report false.
                if (!string.IsNullOrEmpty(Messages))
                    return true;
                else
                    return false;
            } 
        }
    }
}
