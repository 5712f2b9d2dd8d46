/*
 * Loads a solver solution report saved in a file through native functions in xslp.dll and
 * xlpxmps.dll, and turns it into managed lists of solver options, iteration summaries,
 * per-iteration raw data, variables and equations. The calls must come in order:
 * CreateXSLPSolutionReport makes the native report handle, LoadXLRFile restores the file into it
 * and builds every list, and DestroyXSLPSolutionReport releases it. Inside LoadXLRFile the steps
 * share instance state: GetInfEqnVarList sets the variable and equation counts and infeasible ID
 * arrays, and GetIterationList fills the raw iteration list and, when the model is infeasible, the
 * final value arrays. The collection builders read all of this by position and sort the results by
 * name. The public properties then filter or sort those lists and hand back array copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace XLRDataLib
{
    public class XLRDataService
    {
        /// <summary>
        /// Step bounds at or above this size count as absent when HasStepBound is computed in
        /// CreateXLRVariableCollection.
        /// </summary>
        private const double INF = 1e20;
        /// <summary>
        /// A variable whose upper bound minus lower bound is below this width is treated as fixed
        /// when its active bound is classified.
        /// </summary>
        private const double kEPSILON = 1E-6;
        /// <summary>
        /// A variable's shadow price must exceed this magnitude before its value is checked against
        /// the iteration bounds.
        /// </summary>
        private const double kSOLEPS = 1E-6;
        #region Variables

        /// <summary>
        /// Manager handle set by GetXLRXLPMgrObject in LoadXLRFile. Both collection interface
        /// getters pass it to native code, so it must be set by a successful load first.
        /// </summary>
        IntPtr xlpMgrPtr;
        /// <summary>
        /// Native report handle. CreateXSLPSolutionReport sets it, and DestroyXSLPSolutionReport
        /// resets it to zero only when the native destroy returns 0.
        /// </summary>
        IntPtr xslpRptPtr = IntPtr.Zero;

        /// <summary>
        /// These five strings are filled by position from GetModelDetails and reset to empty by
        /// Cleanup.
        /// </summary>
        string _ModelName;
        string _CaseNumber;
        string _CaseName;
        string _RunDate;
        string _SolutionStatus;
        /// <summary>
        /// Counts read from the collection interfaces in GetInfEqnVarList. They size the ID buffers
        /// and the value arrays, and bound the loops that build the variable and equation lists.
        /// </summary>
        int nNumOfVars;
        int nNumOfEqns;

        /// <summary>
        /// Option name/value pairs copied from native memory by GetOptions, split into LP and XSLP
        /// lists.
        /// </summary>
        private List<SolverOption> xlrLpOptionColl = new List<SolverOption>();
        private List<SolverOption> xlrXslpOptionColl = new List<SolverOption>();
        /// <summary>
        /// Formatted per-iteration summary rows built by GetIterations from the raw entries in
        /// xlrIterationData.
        /// </summary>
        private List<IterationDatum> xlrIterationColl = new List<IterationDatum>();
        /// <summary>
        /// Raw per-iteration data in native order, filled by GetIterationList; the variable and
        /// equation builders index its arrays by position.
        /// </summary>
        private List<XLPIteration> xlrIterationData = new List<XLPIteration>();
        private List<XLRVariable> xlrVarColl = new List<XLRVariable>();
        private List<XLREquation> xlrEqnColl = new List<XLREquation>();
        /// <summary>
        /// Infeasible equation and variable IDs, cut at the first negative entry once the native
        /// call succeeds.
        /// </summary>
        private int[] narrInfeasEqnIDs;
        private int[] narrInfeasVarIDs;

        /// <summary>
        /// Caps how many diagnostic IDs GetIterationList requests per iteration; it is read only
        /// while loading, so a change takes effect on the next load.
        /// </summary>
        private int nNumDiagnosticsToDisplay = 10;
        /// <summary>
        /// Final values and residuals, allocated only when the model reports infeasibility. They
        /// are set to null again after the collections copy them.
        /// </summary>
        private double[] darrVarValues;
        private double[] darrEqnValues;
        private double[] darrEqnResiduals;

        #endregion

        #region DLL Functions

        /// <summary>
        /// Creates a native report object and returns its handle through the out parameter.
        /// </summary>
        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int XSLPSolutionReportCreate(out IntPtr xslpRptPtr);

        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int XSLPSolutionReportDestroy(IntPtr xslpRptPtr);

        /// <summary>
        /// On failure errMsg points to a native ANSI string that the caller must copy and then free
        /// with ReleaseString.
        /// </summary>
        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int RestoreSolutionReportFile(IntPtr xslpRptPtr, string strXLRFile, out IntPtr errMsg);

        /// <summary>
        /// nOptionType is 2 for LP options and 1 for XSLP options, as the callers below use it. The
        /// two returned arrays hold nOptions native string pointers each.
        /// </summary>
        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int RetrieveSolverOptions( IntPtr xslpRptPtr, int nOptionType, out int nOptions, out IntPtr strarrOptNames, out IntPtr strarrOptValues );


        /// <summary>
        /// Must receive the same option type and the same two array pointers that
        /// RetrieveSolverOptions returned.
        /// </summary>
        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int ReleaseSolverOptions(IntPtr xslpRptPtr, int nOptionType, IntPtr strarrOptNames, IntPtr strarrOptValues);


        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetXLRXLPMgrObject(IntPtr xslpRptPtr, out IntPtr xlpMgrObject);

        /// <summary>
        /// Returns the iteration count and a native list pointer that XLPIterationCollection wraps.
        /// </summary>
        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetIterationList(IntPtr xslpRptPtr, out int nIters, out IntPtr lstIterations);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetVariableCollectionIntf(IntPtr pXLPMgr, out IntPtr pVarColl);//XLPVariableCollection,

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetEquationCollectionIntf(IntPtr pXLPMgr, out IntPtr pEqnColl);//XLPEquationCollection, 

        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetModelDetails(IntPtr xslpRptPtr, out int nDetails, out IntPtr strarrDetails );

        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int ReleaseStringArray(int nMsgs, IntPtr strarrMessages);

        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int ReleaseString(IntPtr strMessage);

        /// <summary>
        /// The caller supplies ID buffers with their capacities. The code comments treat a -1 entry
        /// as the end of each list.
        /// </summary>
        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetInfEqnVarList(IntPtr xslpRptPtr, int[] narrEqnIDs, int nNumOfEqns, int[] narrVarIDs, int nNumOfVars, out int nInfeasibilityProblem, out bool bLPSolverBased );

        /// <summary>
        /// Fills narrVarIDs up to nNumOfVars entries, with a negative value ending the list, as
        /// with GetInfEqnVarList.
        /// </summary>
        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetEqnRelatedVariables(IntPtr xslpRptPtr,int nEqnID, int[] narrVarIDs, int nNumOfVars);

        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetVarRelatedEquations(IntPtr xslpRptPtr, int nVarID, int[] narrEqnIDs, int nNumOfEqns);

        /// <summary>
        /// Fills a caller-allocated array that must hold nNumOfVars values.
        /// </summary>
        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetVariableData(IntPtr xslpRptPtr, double[] darrVarValues);

        /// <summary>
        /// Fills two caller-allocated arrays that must each hold nNumOfEqns values.
        /// </summary>
        [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetEquationData( IntPtr xslpRptPtr,  double[] darrEqnValues,  double[] darrResidualValues );

        #endregion

        #region Public Properties

        public static int CurrentIteration { get; set; }

        /// <summary>
        /// Lets a caller swap in another report handle. DestroyXSLPSolutionReport and every native
        /// call act on whatever handle is stored here.
        /// </summary>
        public IntPtr XSLPReportPtr
        {
            get { return xslpRptPtr; }
            set
            {
                xslpRptPtr = value;
            }
        }

        public string ModelName { get { return _ModelName; } }
        public string CaseNumber { get { return _CaseNumber; } }
        public string CaseName { get { return _CaseName; } }
        public string RunDateTime { get { return _RunDate; } }
        public string SolutionStatus { get { return _SolutionStatus; } }


        /// <summary>
        /// Sets how many diagnostic IDs are requested per iteration. GetIterationList further
        /// limits the count to the number of equations or variables.
        /// </summary>
        public int NumDiagnosticsToDisplay
        {
            get {
                return nNumDiagnosticsToDisplay;
            }
            set
            {
                nNumDiagnosticsToDisplay = value;
            }
        }

        /// <summary>
        /// Array of all Iterations
        /// </summary>
        public XLPIteration[] XLRIterations
        { 
            // Each call copies the list into a new array, so callers can't reorder the stored
            // list, but the XLPIteration elements are shared.
            get { return xlrIterationData.ToArray(); } 
        }

        /// <summary>
        /// Array of all variables - see XLRVariable class for Iteration information Note: Sorted by VariableName by default
        /// </summary>
        public XLRVariable[] XLRVariables
        {
            // Order follows the list as CreateXLRVariableCollection left it, which is after
            // sorting with VariableCompareName.
            get { return xlrVarColl.ToArray(); }
        }

        public XLRVariable FindVariable(string varName)
        {
            // Exact string equality on VariableName. Returns the first match, or the default value
            // when none matches.
            return xlrVarColl.Find(v => v.VariableName == varName);
        }


        /// <summary>
        /// Array of purchase variables - see XLRVariable class for Iteration information Note: Sorted by VariableName by default
        /// </summary>
        public XLRVariable[] XLRPurchaseVariables
        {
            // FindAll keeps list order, so this and the other type filters keep the name-sorted
            // order of the full list.
            get { return xlrVarColl.FindAll( v => v.XLRVariableType == XLRVariableType.Purchase).ToArray(); }
        }

        /// <summary>
        /// Array of sales variables - see XLRVariable class for Iteration information Note: Sorted by VariableName by default
        /// </summary>
        public XLRVariable[] XLRSalesVariables
        {
            get { return xlrVarColl.FindAll( v => v.XLRVariableType == XLRVariableType.Sales).ToArray(); }
        }


        /// <summary>
        /// Array of capacity variables - see XLRVariable class for Iteration information Note: Sorted by VariableName by default
        /// </summary>
        public XLRVariable[] XLRCapacityVariables
        {
            get { return xlrVarColl.FindAll( v => v.XLRVariableType == XLRVariableType.Capacities).ToArray(); }
        }

        /// <summary>
        /// Array of quality variables - see XLRVariable class for Iteration information Note: Sorted by VariableName by default
        /// </summary>
        public XLRVariable[] XLRQualityVariables
        {
            get { return xlrVarColl.FindAll(v => v.XLRVariableType == XLRVariableType.Qualities).ToArray(); }
        }

        /// <summary>
        /// Array of process limit variables - see XLRVariable class for Iteration information Note: Sorted by VariableName by default
        /// </summary>
        public XLRVariable[] XLRProcessLimitVariables
        {
            get { return xlrVarColl.FindAll(v => v.XLRVariableType == XLRVariableType.ProcessLimit).ToArray(); }
        }


        /// <summary>
        /// Array of all equations - see XLREquation class for Iteration information 
        /// Note: Sorted by EquationName by default
        /// </summary>
        public XLREquation[] XLREquations
        {
            get { return xlrEqnColl.ToArray(); }
        }

        /// <summary>
        /// Array of material balance equations - see XLREquation class for Iteration information
        /// Note: Sorted by EquationName by default
        /// </summary>
        public XLREquation[] XLRMaterialBalanceEquations
        {
            get { return xlrEqnColl.FindAll(e => e.XLREquationType == XLREquationType.MaterialBalance).ToArray(); }
        }

        /// <summary>
        /// Array of utility balance equations - see XLREquation class for Iteration information
        /// Note: Sorted by EquationName by default
        /// </summary>
        public XLREquation[] XLRUtilityBalanceEquations
        {
            get { return xlrEqnColl.FindAll(e => e.XLREquationType == XLREquationType.UtilityBalance).ToArray(); }
        }

        /// <summary>
        /// Array of capacity utilization equations - see XLREquation class for Iteration information
        /// Note: Sorted by EquationName by default
        /// </summary>
        public XLREquation[] XLRCapacityEquations
        {
            get { return xlrEqnColl.FindAll(e => e.XLREquationType == XLREquationType.Capacity).ToArray(); }
        }

        /// <summary>
        /// Array of equality equations - see XLREquation class for Iteration information
        /// Note: Sorted by EquationName by default
        /// </summary>
        public XLREquation[] XLREqualityEquations
        {
            get { return xlrEqnColl.FindAll(e => e.XLREquationType == XLREquationType.Equality).ToArray(); }
        }

        /// <summary>
        /// Array of control equations - see XLREquation class for Iteration information
        /// Note: Sorted by EquationName by default
        /// </summary>
        public XLREquation[] XLRControlEquations
        {
            get { return xlrEqnColl.FindAll(e => e.XLREquationType == XLREquationType.Control).ToArray(); }
        }

        /// <summary>
        /// Array of recursion balance equations - see XLREquation class for Iteration information
        /// Note: Sorted by EquationName by default
        /// </summary>
        public XLREquation[] XLRRecursionBalanceEquations
        {
            get { return xlrEqnColl.FindAll(e => e.XLREquationType == XLREquationType.RecursionBalance).ToArray(); }
        }

        /// <summary>
        /// Array of specification equations - see XLREquation class for Iteration information
        /// Note: Sorted by EquationName by default
        /// </summary>
        public XLREquation[] XLRSpecificationEquations
        {
            get { return xlrEqnColl.FindAll(e => e.XLREquationType == XLREquationType.SpecificationEquation).ToArray(); }
        }

        /// <summary>
        /// Array of other (uncategorized by XLREquationType) equations - see XLREquation class for Iteration information
        /// Note: Sorted by EquationName by default
        /// </summary>
        public XLREquation[] XLROtherEquations
        {
            get { return xlrEqnColl.FindAll(e => e.XLREquationType == XLREquationType.Other).ToArray(); }
        }

        /// <summary>
        /// Array of equations with largest feasibility slacks - see XLREquation class for Iteration information
        /// </summary>
        public XLREquation[] XLRLargestFeasibilitySlackEquations
        {
            get
            {
                // Which iteration IterationLargeInfSlack refers to is decided inside XLREquation.
                // This property only filters on that flag and sorts with EquationCompareInfSlack's
                // ordering.
                IComparer<XLREquation> compEqnInfSlack = new EquationCompareIterationInfSlack();

                List<XLREquation> eqns = xlrEqnColl.FindAll(e => e.IterationLargeInfSlack);
 
                eqns.Sort(compEqnInfSlack);

                return eqns.ToArray(); 
            }
        }

        /// <summary>
        /// Array of equations with largest residuals - see XLREquation class for Iteration information
        /// </summary>
        public XLREquation[] XLRLargestResidualEquations
        {
            get
            {
                IComparer<XLREquation> compEquResidual = new EquationCompareResidual();

                // Same filter-then-sort pattern, using the residual flag and the residual
                // comparer.
                List<XLREquation> eqns = xlrEqnColl.FindAll(e => e.IterationLargeResidual);

                eqns.Sort(compEquResidual);

                return eqns.ToArray();
            }
        }

        /// <summary>
        /// Array of equations with largest shadow prices - see XLREquation class for Iteration information
        /// </summary>
        public XLREquation[] XLRLargestShadowPriceEquations
        {
            get
            {
                IComparer<XLREquation> compEqnShadowPrice = new EquationCompareShadowPrice();

                List<XLREquation> eqns = xlrEqnColl.FindAll(e => e.IterationLargeShadowPrice);

                eqns.Sort(compEqnShadowPrice);

                return eqns.ToArray();
            }
        }


        /// <summary>
        /// Array of infeasible equations - see XLREquation class for Iteration information
        /// </summary>
        public XLREquation[] XLRInfeasibleEquations
        {
            get
            {
                IComparer<XLREquation> compEqnInfeasibility = new EquationCompareInfeasibility();

                // Infeasible is set at load time from narrInfeasEqnIDs, so this list doesn't
                // change with the iteration.
                List<XLREquation> eqns = xlrEqnColl.FindAll(e => e.Infeasible);

                eqns.Sort(compEqnInfeasibility);

                return eqns.ToArray();
            }
        }


   

        /// <summary>
        ///Array of variables with largest delta - see XLRVariable class for Iteration information
        ///  Note: Sorted by iteration delta by default
        /// </summary>
        public XLRVariableDelta[] XLRLargestDeltaVariables
        {
            get 
            {
                // Only variables flagged as having a large change in the current iteration data
                // become delta rows.
                List<XLRVariable> vars = xlrVarColl.FindAll(v => v.IterationLargeChange);

                List<XLRVariableDelta> deltaVars = new List<XLRVariableDelta>(vars.Count);
                foreach (XLRVariable v in vars)
                {
                    XLRVariableDelta deltaVar = new XLRVariableDelta();

                    deltaVar.VariableName = v.VariableName;
                    deltaVar.NewValue = v.IterationValue;
                    deltaVar.OldValue = v.PrevIterationValue;
                    // Adding 1 to the old magnitude avoids division by zero. For example, old 4
                    // and new 9 give |9-4|/(4+1) = 1.0, and old 0 and new 0.5 give 0.5.
                    deltaVar.RelativeDelta = Math.Abs(deltaVar.NewValue - deltaVar.OldValue) / (Math.Abs(deltaVar.OldValue) + 1.0);

                    deltaVars.Add(deltaVar);
                }

                IComparer<XLRVariableDelta> compDelVariableDelta = new VariableDeltaCompareRelativeDelta();
                deltaVars.Sort(compDelVariableDelta);

                return deltaVars.ToArray(); 
            }
        }

        /// <summary>
        ///Array of variables with active bounds - see XLRVariable class for Iteration information
        ///  Note: Sorted alphabetically (by variable name) by default
        /// </summary>
        public XLRVariable[] XLRActiveBoundVariables
        {
            get
            {

                // Any bound state except NotSet counts, including None, which the builder assigns
                // to a variable with a nonzero shadow price at neither bound.
                return xlrVarColl.FindAll(
                    v => v.IterationActiveBound != XLRVariableBound.NotSet
                ).ToArray();
            }
        }
        public XLRVariable[] XLRInfeasibleVariables
        {
            get
            {
                return xlrVarColl.FindAll(
                    v => v.Infeasible
                ).ToArray();
            }
        }

        /// <summary>
        /// Array of LP Options set in the report
        /// </summary>
        public SolverOption[] LpOptions
        { 
            get { return xlrLpOptionColl.ToArray(); } 
        }

        /// <summary>
        /// Array of XSLP Options set in the report
        /// </summary>
        public SolverOption[] XslpOptions
        { 
            get { return xlrXslpOptionColl.ToArray(); } 
        }


        /// <summary>
        /// Array of XSLP iteration data
        /// </summary>
       public IterationDatum[] Iterations
        { 
            get { return xlrIterationColl.ToArray(); } 
        }

        /// <summary>
        /// Number of variables in the report
        /// </summary>
        public int NumberOfVariables
        {
            get { return nNumOfVars; }
        }

        /// <summary>
        /// Number of equations in the report
        /// </summary>
        public int NumberOfEquations
        {
            get { return nNumOfEqns; }
        }

        #endregion

        #region MDI



        /// <summary>
        /// Get the variable collection from the XSLP report
        /// </summary>
        public XLPVarCollection GetVariableCollectionIntf()
        {
            IntPtr ptrVarColl;
            // The native status is ignored. Only a zero pointer is treated as no collection.
            GetVariableCollectionIntf(xlpMgrPtr,  out ptrVarColl);

            if (ptrVarColl == IntPtr.Zero) return null;

            // Each call makes a new wrapper around the same native pointer, with an empty string
            // as the second argument.
            XLPVarCollection xlpVarColl = new XLPVarCollection(ptrVarColl, "");

            return xlpVarColl;
        }

        /// <summary>
        /// Get the equation collection from the XSLP report
        /// </summary>
        public XLPEqnCollection GetEquationCollectionIntf()
        {
            IntPtr ptrEqnColl;
            GetEquationCollectionIntf(xlpMgrPtr, out ptrEqnColl);

            if (ptrEqnColl == IntPtr.Zero) return null;

            XLPEqnCollection xlpEqnColl = new XLPEqnCollection(ptrEqnColl, "");

            return xlpEqnColl;
        }

        /// <summary>
        /// Create report object and assign pointer to xslpRptPtr
        /// </summary>
        public int CreateXSLPSolutionReport()
        {
            // Stores the new handle in xslpRptPtr, replacing any earlier value, and returns the
            // native status.
            return XSLPSolutionReportCreate(out xslpRptPtr);
        }

        /// <summary>
        /// Cleanup/Clears all collections/values within the object
        /// </summary>
        public void Cleanup()
        {

            // Clears only the model strings and the six lists. The counts, infeasible ID arrays
            // and both native handles keep their values.
            _ModelName = string.Empty;
            _CaseNumber = string.Empty;
            _CaseName = string.Empty;
            _RunDate = string.Empty;
            _SolutionStatus = string.Empty;

            xlrLpOptionColl.Clear();
            xlrXslpOptionColl.Clear();
            xlrIterationColl.Clear();
            xlrIterationData.Clear();

            xlrVarColl.Clear();
            xlrEqnColl.Clear();
        }

        /// <summary>
        /// Destroy report object created in CreateXSLPSolutionReport
        /// </summary>
        public int DestroyXSLPSolutionReport()
        {
            // A zero handle returns 0 without a native call. The handle is cleared only when
            // destroy returns 0, so a failed destroy leaves it in place and the call can be
            // repeated.
            if (xslpRptPtr != IntPtr.Zero)
            {
                int nRet = XSLPSolutionReportDestroy(xslpRptPtr);
                if (nRet == 0)
                {
                    xslpRptPtr = IntPtr.Zero;
                }
                return nRet;
            }
        
            return 0;
        }

        /// <summary>
        /// Restore report from an XLR file
        /// </summary>
        /// <param name="xlrFileName">Full path and name of the xlr file</param>
        /// <param name="strErrMsg">Out parameter - if not NULL a message containing error details</param>
        /// <returns>0 if load is successful</returns>
        public int LoadXLRFile(string xlrFileName, out string strErrMsg)
        {
            // set local culture to en-US
            System.Globalization.CultureInfo previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            // The en-US culture stays in force for the whole load, so the string.Format and
            // ToString("G3") calls in GetIterations always use '.' as the decimal separator. Both
            // return paths restore the previous culture.
            System.Globalization.CultureInfo usCulture = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = usCulture;

            IntPtr errPtr;
            // xslpRptPtr must already hold a handle from CreateXSLPSolutionReport.
            int nRet = RestoreSolutionReportFile(xslpRptPtr, xlrFileName, out errPtr);

            if (nRet == 0)
            {
                strErrMsg = null;
                // On success the method's return value becomes the status of GetXLRXLPMgrObject,
                // and loading goes on whatever that status is.
                nRet = GetXLRXLPMgrObject(xslpRptPtr, out xlpMgrPtr);
            }
            else
            {
                // On failure the message is copied to a managed string before the native one is
                // freed. The method returns before Cleanup, so data from an earlier load stays
                // available.
                strErrMsg = Marshal.PtrToStringAnsi(errPtr);
                ReleaseString(errPtr);
                System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
                return nRet;
            }


            // Old data is cleared only after the file is restored, just before the new data is
            // read.
            Cleanup();

            GetModelDetails();

            GetOptions();

            int infeasibility;
            bool bIsLP;
            // Must run before GetIterationList and both builders, because it sets nNumOfVars,
            // nNumOfEqns and the infeasible ID arrays they rely on.
            GetInfEqnVarList(out narrInfeasEqnIDs, out narrInfeasVarIDs, out infeasibility, out bIsLP);

            // Fills xlrIterationData, which GetIterations and both collection builders read, so it
            // has to come before them.
            GetIterationList( infeasibility );

            GetIterations();            

            // Both builders use the infeasibility value to decide whether to copy the final value
            // arrays that GetIterationList fetched.
            CreateXLRVariableCollection( infeasibility );
            CreateXLREquationCollection( infeasibility );

            System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
            return nRet;
        }


        void GetInfEqnVarList(out int[] narrEqnIDs, out int[] narrVarIDs, out int nInfeasibilityProblem, out bool bLPSolverBased )
        {
            // Asks the collection interfaces for the counts. These counts become the shared
            // nNumOfVars and nNumOfEqns used by every later step of the load.
            var varCollIntf = GetVariableCollectionIntf();
            var eqnCollIntf = GetEquationCollectionIntf();

            nNumOfVars = varCollIntf.NumberOfVariables();
            nNumOfEqns = eqnCollIntf.NumberOfEquations();

            // Zero-filled buffers at full capacity. If the native call returns nonzero they are
            // kept untrimmed at this length.
            narrEqnIDs = new int[nNumOfEqns];
            narrVarIDs = new int[nNumOfVars];

            if (GetInfEqnVarList(xslpRptPtr, narrEqnIDs, nNumOfEqns, narrVarIDs, nNumOfVars, out nInfeasibilityProblem, out bLPSolverBased) == 0)
            {
                //TakeWhile[id >= 0] is to return all entries before -1
                narrEqnIDs = narrEqnIDs.TakeWhile(id => id >= 0).ToArray();
                // Example: a buffer starting {12, 40, -1, 0, ...} becomes {12, 40}.
                narrVarIDs = narrVarIDs.TakeWhile(id => id >= 0).ToArray();
            }
        }


        /// <summary>
        /// Maps detail strings by position: 0 model name, 1 case number, 2 case name, 3 run date, 4
        /// solution status. Extra entries are ignored, and fields with no entry keep the empty
        /// value set by Cleanup.
        /// </summary>
        void GetModelDetails()
        {
            int nMsgs;
            IntPtr strarrDetails;

            GetModelDetails(xslpRptPtr, out nMsgs, out strarrDetails);
            if (nMsgs != 0)
            {
                IntPtr intptr;
                for (int i = 0; i < nMsgs; i++)
                {
                    // The details arrive as a native array of string pointers; entry i sits at
                    // base + i * IntPtr.Size. On a 64-bit process entry 3 is read at base + 24.
                    intptr = Marshal.ReadIntPtr(new IntPtr(strarrDetails.ToInt64() + IntPtr.Size * i));
                    switch (i)
                    {
                        case 0:
                            _ModelName = Marshal.PtrToStringAnsi(intptr);
                            break;
                        case 1:
                            _CaseNumber = Marshal.PtrToStringAnsi(intptr);
                            break;
                        case 2:
                            _CaseName = Marshal.PtrToStringAnsi(intptr);
                            break;
                        case 3:
                            _RunDate = Marshal.PtrToStringAnsi(intptr);
                            break;
                        case 4:
                            _SolutionStatus = Marshal.PtrToStringAnsi(intptr);
                            break;
                        default:
                            break;
                    }
                }

                // The native array is released only when it had entries, after every string has
                // been copied.
                ReleaseStringArray(nMsgs, strarrDetails);
            }

        }

        void GetOptions()
        {
            string[] arrNames;
            string[] arrValues;
            int nOptions;

            // LP Options
            GetLPSolverOptions(out nOptions, out arrNames, out arrValues);

            // Capacity can be set safely here because Cleanup has just emptied the list. With zero
            // options the names array is null but the loop body never runs.
            xlrLpOptionColl.Capacity = nOptions;
            for (int iOption = 0; iOption < nOptions; iOption++)
            {
                SolverOption solverOption = new SolverOption();

                solverOption.Name = arrNames[iOption];
                solverOption.Value = arrValues[iOption];

                xlrLpOptionColl.Add(solverOption);
            }

            // The same pattern repeats for XSLP options, reusing the three locals.
            GetXSLPSolverOptions(out nOptions, out arrNames, out arrValues);

            xlrXslpOptionColl.Capacity = nOptions;
            for (int iOption = 0; iOption < nOptions; iOption++)
            {
                SolverOption solverOption = new SolverOption();

                solverOption.Name = arrNames[iOption];
                solverOption.Value = arrValues[iOption];

                xlrXslpOptionColl.Add(solverOption);
            }
        }

        /// <summary>
        /// Builds display rows from xlrIterationData, which GetIterationList must have filled.
        /// Index 0 is skipped, so a native count of 4 gives rows for indices 1 to 3.
        /// </summary>
        void GetIterations()
        {
            int n = GetNumberOfIterations();

            xlrIterationColl.Capacity = n;

            string strIndent = "     ";
            for (int iIteration = 1; iIteration < n; iIteration++)
            {
                IterationDatum iterationDatum = new IterationDatum();

                // Returns null when the index is outside xlrIterationData. This relies on the
                // native count matching the number of stored entries.
                XLPIteration iter = GetIterationData(iIteration);

                // Shows the iteration ID less one, so ID 5 is listed as "4".
                iterationDatum.Number = (iter.IterationID - 1).ToString();

                // Scientific format with four decimals: 12345.678 becomes "1.2346E+04", and 0
                // becomes "0.0000E+00".
                iterationDatum.ValueVarConv = string.Format("{0:0.0000E+00}", iter.VarConvFunc);
                iterationDatum.ValueResConv = string.Format("{0:0.0000E+00}", iter.ResConvFunc);
                iterationDatum.ValueObjConv = string.Format("{0:0.0000E+00}", iter.ObjConvFunc);

                iterationDatum.ValueObjFunc = string.Format("{0:0.0000E+00}", iter.UserObj);
                // Three significant digits: 0.123456 becomes "0.123".
                iterationDatum.NonLinearRatio = iter.NonLinRatio.ToString("G3");
                iterationDatum.MostLInfeasEq = iter.FeasRowName;
                iterationDatum.TotalLInfeasVal = iter.FeasVal.ToString("G3");

                string strMsg = "";
                //Combine error, warning and info messages, one per line
                foreach (string msg in iter.ErrorMessages)
                {
                    // Messages are joined in the order errors, warnings, info. Each is trimmed,
                    // indented by five spaces and ended with a newline.
                    strMsg += (strIndent + msg.Trim() + "\n");
                }
                foreach (string msg in iter.WarningMessages)
                {
                    strMsg += (strIndent + msg.Trim() + "\n");
                }
                foreach (string msg in iter.InfoMessages)
                {
                    strMsg += (strIndent + msg.Trim() + "\n");
                }

                iterationDatum.Messages = strMsg;
                // Every message line is at least six characters long, so whenever there is a
                // message the last newline is cut. For example, "     a\n" becomes "     a", and
                // an empty string stays empty.
                if (strMsg.Length > 2)
                {
                    iterationDatum.Messages = iterationDatum.Messages.Substring(0, iterationDatum.Messages.LastIndexOf('\n'));
                }


                xlrIterationColl.Add(iterationDatum);
            }
        }

        /// <summary>
        /// Returns the related variable IDs up to the first negative entry, or null when the native
        /// call fails.
        /// </summary>
        int[] GetEqnRelatedVariableIDs(int nEqnID)
        {
            int[] narrVarIDs = new int[nNumOfVars];
            if (GetEqnRelatedVariables(xslpRptPtr, nEqnID, narrVarIDs, nNumOfVars) == 0)
            {
                //TakeWhile[id >= 0] is to return all entries before -1
                return narrVarIDs.TakeWhile(id => id >= 0).ToArray();
            }
            return null;
        }

        int[] GetVarRelatedEquationIDs(int nVarID)
        {
            int[] narrEqnIDs = new int[nNumOfEqns];
            if (GetVarRelatedEquations(xslpRptPtr, nVarID, narrEqnIDs, nNumOfEqns) == 0)
            {
                //TakeWhile[id >= 0] is to return all entries before -1
                return narrEqnIDs.TakeWhile(id => id >= 0).ToArray();
            }
            return null;
        }

        /// <summary>
        /// Retrieve the LP solver options and values
        /// </summary>
        public int GetLPSolverOptions(out int nNoOfOpts, out string[] strNames, out string[] strValues)
        {
            // Option type 2 selects LP options. The return value is always 0, whatever the native
            // status.
            const int nLP = 2;
            strNames = null;
            strValues = null;
            IntPtr intptrNames;
            IntPtr intptrVals;
            RetrieveSolverOptions(xslpRptPtr, nLP, out nNoOfOpts, out intptrNames, out intptrVals);
            // With no options both out arrays stay null and nothing is released.
            if (nNoOfOpts != 0)
            {
                strNames = new string[nNoOfOpts];
                strValues = new string[nNoOfOpts];
                IntPtr intptr;
                for (int i = 0; i < nNoOfOpts; i++)
                {
                    // Reads the i-th string pointer from each native array by offset. Both arrays
                    // are indexed in step, so names and values line up by position.
                    intptr = Marshal.ReadIntPtr(new IntPtr(intptrNames.ToInt64() + IntPtr.Size * i));
                    strNames[i] = Marshal.PtrToStringAnsi(intptr);
                    IntPtr intptr2 = Marshal.ReadIntPtr(new IntPtr(intptrVals.ToInt64() + IntPtr.Size * i));
                    strValues[i] = Marshal.PtrToStringAnsi(intptr2);
                }

                // Frees the native arrays only after every string has been copied into managed
                // memory.
                ReleaseSolverOptions(xslpRptPtr, nLP, intptrNames, intptrVals);
            }

            return 0;
           
        }

        /// <summary>
        /// Retrieve the XSLP option names and values
        /// </summary>
        public int GetXSLPSolverOptions(out int nNoOfOpts, out string[] strNames, out string[] strValues)
        {
            // Option type 1 selects XSLP options. Otherwise this works the same as
            // GetLPSolverOptions.
            const int nXSLP = 1;
            strNames = null;
            strValues = null;
            IntPtr intptrNames;
            IntPtr intptrVals;
            RetrieveSolverOptions(xslpRptPtr, nXSLP, out nNoOfOpts, out intptrNames, out intptrVals);
            if (nNoOfOpts != 0)
            {
                strNames = new string[nNoOfOpts];
                strValues = new string[nNoOfOpts];
                IntPtr intptr;
                for (int i = 0; i < nNoOfOpts; i++)
                {
                    intptr = Marshal.ReadIntPtr(new IntPtr(intptrNames.ToInt64() + IntPtr.Size * i));
                    strNames[i] = Marshal.PtrToStringAnsi(intptr);
                    IntPtr intptr2 = Marshal.ReadIntPtr(new IntPtr(intptrVals.ToInt64() + IntPtr.Size * i));
                    strValues[i] = Marshal.PtrToStringAnsi(intptr2);
                }

                ReleaseSolverOptions(xslpRptPtr, nXSLP, intptrNames,intptrVals);
            }

            return 0;
        }

        /// <summary>
        /// Fetch the number of iterations in the result
        /// </summary>
        public int GetNumberOfIterations()
        {
            // Queries the native report on each call. The list pointer it returns is not used
            // here.
            int nCt = 0;
            IntPtr lstIterations;

            GetIterationList(xslpRptPtr, out nCt, out lstIterations);

            return nCt;
        }

        /// <summary>
        /// Fills xlrIterationData with one entry per native iteration, copying scalars,
        /// per-variable and per-equation arrays, messages and the IDs of the top diagnostic rows.
        /// When the model is infeasible it also fetches the final variable and equation values.
        /// </summary>
        void GetIterationList(int nInfeasibility)
        {
            int nCt = 0;
            IntPtr lstIterations;

            int numOfVars;
            int numOfEqns;

            // These local counts come from the interfaces again and size the per-iteration arrays.
            // The final value arrays below use the shared fields instead.
            numOfVars = GetVariableCollectionIntf().NumberOfVariables();
            numOfEqns = GetEquationCollectionIntf().NumberOfEquations();

            GetIterationList(xslpRptPtr, out nCt, out lstIterations);

            xlrIterationData.Clear();
            // Clear runs before Capacity is set, so the new capacity is never below the current
            // count.
            xlrIterationData.Capacity = nCt; 

            // A zero count or a null list pointer leaves xlrIterationData empty, and the builders
            // then store no iteration data.
            if (nCt != 0 && lstIterations != IntPtr.Zero)
            {
                XLPIterationCollection iterColl = new XLPIterationCollection(lstIterations, nCt);

                for (int i = 0; i < nCt; i++)
                {
                    XLPIterationWrapper iterWrapper = new XLPIterationWrapper(iterColl.GetiterationData(i));

                    XLPIteration xlrIteration = new XLPIteration();

                    xlrIteration.IterationID = iterWrapper.IterationNumber;

                    //Check number of variables and equations
                    xlrIteration.NumOfVariables = numOfVars;
                    xlrIteration.NumOfEquations = numOfEqns;

                    xlrIteration.NumNLVariables = iterWrapper.NumNLVariables;
                    xlrIteration.NumNLEquations = iterWrapper.NumNLEquations;
                    xlrIteration.FeasStatus = iterWrapper.FeasStatus;


                    xlrIteration.ObjValue = iterWrapper.ObjValue;
                    xlrIteration.ObjConvFunc = iterWrapper.ObjConvFunc;
                    xlrIteration.ResConvFunc = iterWrapper.ResConvFunc;
                    xlrIteration.VarConvFunc = iterWrapper.VarConvFunc;
                    xlrIteration.FunctionValue = iterWrapper.FunctionValue;
                    xlrIteration.NonLinRatio = iterWrapper.NonLinRatio;
                    xlrIteration.FeasVal = iterWrapper.FeasValue;
                    xlrIteration.UserObj = iterWrapper.UserObj;
                    xlrIteration.FeasRowName = iterWrapper.FeasRowName;

                    double[] darrVarPrimalValues;
                    double[] darrVarDualValues;
                    double[] darrVarStepBounds;
                    // CreateXLRVariableCollection indexes these arrays by each variable's
                    // position, so they must hold at least nNumOfVars entries.
                    iterWrapper.GetVarStructValues( xslpRptPtr, numOfVars, out darrVarPrimalValues, out darrVarDualValues, out darrVarStepBounds);

                    xlrIteration.VarValues = darrVarPrimalValues;
                    xlrIteration.VarShadowPrices = darrVarDualValues;
                    xlrIteration.VarStepBnds = darrVarStepBounds;

                    double[] darrEqnValues;
                    double[] darrEqnShadowPrices;
                    double[] darrEqnInfeasSum;
                    
                    // Indexed by equation position in CreateXLREquationCollection, so they must
                    // hold at least nNumOfEqns entries.
                    iterWrapper.GetEqnStructValues(xslpRptPtr, numOfEqns, out darrEqnValues, out darrEqnShadowPrices, out darrEqnInfeasSum);

                    xlrIteration.EqnValues = darrEqnValues;
                    xlrIteration.EqnShadowPrices = darrEqnShadowPrices;
                    xlrIteration.EqnInfeasSum  = darrEqnInfeasSum;

                    xlrIteration.ErrorMessages = iterWrapper.ErrorMessages;
                    xlrIteration.WarningMessages = iterWrapper.WarningMessages;
                    xlrIteration.InfoMessages = iterWrapper.InfoMessages;

                        // Example: with 10 diagnostics requested and 6 equations, at most 6 IDs
                        // are asked for.
                        int nMinLgstInfeasEqns = Math.Min(nNumDiagnosticsToDisplay, numOfEqns);
                        // Largest feasibility slacks are fetched only when the iteration's
                        // feasibility value is positive. Otherwise EquationIDsLargestInfeas stays
                        // unset, which the equation builder checks for null.
                        if (iterWrapper.FeasValue > 0)
                        {
                            iterWrapper.GetIterationEqnLargestFeasibilitySlacks(xslpRptPtr, nMinLgstInfeasEqns, out int[] infeasIDs);

                            // Take cuts the returned IDs to the requested count.
                            xlrIteration.EquationIDsLargestInfeas = infeasIDs.Take(nMinLgstInfeasEqns).ToArray();
                        }

                    // Residual and shadow-price leaders always use the same limit, the smaller of
                    // the diagnostic cap and the equation count.
                    int count = Math.Min(nNumDiagnosticsToDisplay, numOfEqns);
                        iterWrapper.GetIterationEqnLargestResiduals(xslpRptPtr, count, out int[] residualIDs);
                        xlrIteration.EquationIDsLargestResiduals = residualIDs;

                        iterWrapper.GetIterationEqnLargestShadowPrices(xslpRptPtr, count, out int[] shadowpriceIDs);
                        xlrIteration.EquationIDsLargestShadowPrices = shadowpriceIDs;

                    // Variable change leaders are limited by the variable count instead.
                    int nMinLgstChangeVars = Math.Min(nNumDiagnosticsToDisplay, numOfVars);
                        iterWrapper.GetIterationVarLargestChanges(xslpRptPtr, nMinLgstChangeVars, out int[] variableIDs);
                        xlrIteration.VariableIDsLargestChanges = variableIDs;
                      
                    xlrIterationData.Add(xlrIteration);
                }
            }


            // Final values and residuals are fetched only for an infeasible model, into arrays
            // sized by the counts from GetInfEqnVarList.
            if (nInfeasibility > 0)
            {
                darrVarValues = new double[nNumOfVars];
                darrEqnValues = new double[nNumOfEqns];
                darrEqnResiduals = new double[nNumOfEqns];

                GetVariableData(xslpRptPtr, darrVarValues);
                GetEquationData(xslpRptPtr, darrEqnValues, darrEqnResiduals );
            }


        }

        /// <summary>
        /// Retrieve the specified iteration information
        /// </summary>
        public XLPIteration GetIterationData(int nIteration )
        {
            // The index is a zero-based position in xlrIterationData, not an IterationID. An empty
            // list or an out-of-range index gives null.
            if (xlrIterationData.Count <= 0) return null;

            //Check if input is valid
            if (nIteration >= 0 && nIteration < xlrIterationData.Count)
            {
                return xlrIterationData[nIteration];
            }
            else
            {
                return null;
            }

        }





        #endregion



        /// <summary>
        /// Builds one XLRVariable per native variable, with one iteration entry per item in
        /// xlrIterationData. It relies on the variable's position in the returned array matching
        /// its position in every per-iteration array.
        /// </summary>
        void CreateXLRVariableCollection(int nInfeasibility )
        {
            var varCollIntf = GetVariableCollectionIntf();
            xlrVarColl.Clear();
            xlrVarColl.Capacity = nNumOfVars;

            // Entries can be null. They are skipped, so such variables are left out of the
            // collection.
            XLPVariableWrapper[] vars = varCollIntf.RetrieveAllVariableObjects( nNumOfVars);

            for (int iVar = 0; iVar < nNumOfVars; iVar++)
            {
                if (vars[iVar] == null) { continue; }

                XLPVariableWrapper varIntfWrapper = vars[iVar];

                XLRVariable xlrVar = new XLRVariable();

                xlrVar.VariableID = varIntfWrapper.VariableID;
                xlrVar.VariableName = varIntfWrapper.Name;
                xlrVar.LowerBound = varIntfWrapper.LowerBnd;
                xlrVar.UpperBound = varIntfWrapper.UpperBnd;
                xlrVar.Status = varIntfWrapper.Spec;
                xlrVar.Type = varIntfWrapper.VarType;


                // The type drawn from the native data decides which typed property, such as
                // XLRPurchaseVariables, includes this variable.
                xlrVar.DetermineXLRVarType();

                // Linear search of the infeasible IDs; only infeasible variables get their related
                // equation IDs.
                xlrVar.Infeasible = narrInfeasVarIDs.Contains(xlrVar.VariableID);

                if (xlrVar.Infeasible) 
                {
                    xlrVar.RelatedEquationIDs = GetVarRelatedEquationIDs(xlrVar.VariableID);
                } 

                xlrVar.NumberOfIterations = xlrIterationData.Count;
                for (int iIter = 0; iIter < xlrIterationData.Count; iIter++)
                {
                    XLPIteration iter = xlrIterationData[iIter];
                    XLRVariableIterationData xlrVarIterData = new XLRVariableIterationData();

                    xlrVarIterData.VariableID = xlrVar.VariableID;
                    xlrVarIterData.IterationID = iter.IterationID;
                    xlrVarIterData.Value = iter.VarValues[iVar];
                    xlrVarIterData.ShadowPrice = iter.VarShadowPrices[iVar];
                    xlrVarIterData.StepBound = iter.VarStepBnds[iVar];

                    // Marks this iteration when the variable's ID is among the iteration's largest
                    // changes.
                    xlrVarIterData.LargeChange = iter.VariableIDsLargestChanges.Contains(xlrVar.VariableID);
                    // A step bound counts only when it is below 1e20, the variable is not fixed
                    // and the upper bound exceeds the lower.
                    xlrVarIterData.HasStepBound = (xlrVarIterData.StepBound < INF) && xlrVar.NotFixed && (xlrVar.UpperBound > xlrVar.LowerBound);

                    // With a step bound, the shadow price sign picks the lower bound: 0 gives
                    // max(lower, value - step), positive gives value - step, and negative gives
                    // value itself. For example, value 10, step 2 and lower 9 give 9, 8 or 10.
                    xlrVarIterData.LowerBound = xlrVarIterData.HasStepBound ? (xlrVarIterData.ShadowPrice == 0) ? Math.Max(xlrVar.LowerBound, xlrVarIterData.Value - xlrVarIterData.StepBound) :
                                                                                                 (xlrVarIterData.ShadowPrice > 0) ? xlrVarIterData.Value - xlrVarIterData.StepBound : xlrVarIterData.Value : xlrVar.LowerBound;

                    // Mirrors the lower bound: 0 gives min(upper, value + step), positive gives
                    // value itself, and negative gives value + step. For example, value 10, step 2
                    // and upper 20 give 12, 10 or 12.
                    xlrVarIterData.UpperBound = xlrVarIterData.HasStepBound ? (xlrVarIterData.ShadowPrice == 0) ? Math.Min(xlrVar.UpperBound, xlrVarIterData.Value + xlrVarIterData.StepBound) :
                                                                                                  (xlrVarIterData.ShadowPrice > 0) ? xlrVarIterData.Value : xlrVarIterData.Value + xlrVarIterData.StepBound : xlrVar.UpperBound;

                    XLRVariableBound activeBound;
                    bool hasStepBound = xlrVarIterData.HasStepBound;

                    // See whether a quality variable is fixed
                    if ((xlrVar.XLRVariableType == XLRVariableType.Qualities) && (xlrVar.UpperBound - xlrVar.LowerBound < kEPSILON))
                        activeBound = XLRVariableBound.NotSet;
                    // See whether a variable is fixed
                    else if (xlrVar.UpperBound - xlrVar.LowerBound < kEPSILON)
                    {
                            // For a fixed variable only the shadow price sign matters: positive
                            // gives Upper, and zero or negative gives Lower.
                            if (xlrVarIterData.ShadowPrice > 0) { activeBound = XLRVariableBound.Upper; } //red
                            else { activeBound = XLRVariableBound.Lower; } //yellow
                    }
                    // See whether the variable has a non-zero shadow price
                    else if ((Math.Abs(xlrVarIterData.ShadowPrice) > kSOLEPS) && xlrVar.NotFixed)
                    {
                        const double FEAS_TOL = 1E-6;
                        // True only when a step bound exists and the value is strictly inside the
                        // static bounds, so a bound hit there is a step bound rather than a real
                        // one.
                        bool bInBounds = hasStepBound && xlrVarIterData.Value > xlrVar.LowerBound && xlrVarIterData.Value < xlrVar.UpperBound;

                        //check if value is close to the lower bound, and Bound's not 0 (for quality), mark as grey if 0 (or qual = 0)
                        if (Math.Abs(xlrVarIterData.Value - xlrVarIterData.LowerBound) < FEAS_TOL)
                        {
                            // Example: value 10, step 2, static bounds 9 and 20, shadow price -3.
                            // The iteration lower bound is 10 and equals the value; it is nonzero,
                            // and 9 < 10 < 20, so the result is StepLower.
                            if ((xlrVarIterData.LowerBound == 0) && (xlrVar.XLRVariableType != XLRVariableType.Qualities))
                            {
                                activeBound = XLRVariableBound.NotSet; 
                            }
                            else
                            { 
                                activeBound = bInBounds ? XLRVariableBound.StepLower : XLRVariableBound.Lower; //pink : yellow
                            }
                        }
                        //check if value is close to the upper bound (actual or step)
                        else if (Math.Abs(xlrVarIterData.Value - xlrVarIterData.UpperBound) < FEAS_TOL)
                        {
                            activeBound = bInBounds ? XLRVariableBound.StepUpper : XLRVariableBound.Upper; //orange : red
                        }
                        else
                        {
                            // A nonzero shadow price with the value at neither bound gives None,
                            // which still counts as active in XLRActiveBoundVariables.
                            activeBound = XLRVariableBound.None;
                        }
                    }
                    else
                        activeBound = XLRVariableBound.NotSet;


                    xlrVarIterData.ActiveBound = activeBound;
                    xlrVar.AddIterationData(xlrVarIterData);
                }

                // Only an infeasible model has final values to copy, indexed by the variable's
                // position.
                if (nInfeasibility > 0)
                {
                    xlrVar.Value = darrVarValues[iVar];
                }

                xlrVarColl.Add(xlrVar);
            }

            // Drops the final values once every variable has copied its entry.
            if (nInfeasibility > 0)        
            {
                // Release memory allocated
                darrVarValues = null;
            }

            // Sorting comes last because every step above indexes the arrays by position, not by
            // list order.
            IComparer<XLRVariable> compVariableName = new VariableCompareName();

            xlrVarColl.Sort(compVariableName);

        }

        /// <summary>
        /// Builds one XLREquation per native equation, with one iteration entry each, indexed by
        /// position the same way as the variable builder. Unlike that builder, it does not check
        /// entries for null.
        /// </summary>
        void CreateXLREquationCollection(int nInfeasibility )
        {
            var eqnCollIntf = GetEquationCollectionIntf();
            xlrEqnColl.Clear();
            xlrEqnColl.Capacity = nNumOfEqns;

            XLPEquationWrapper[] eqns = eqnCollIntf.RetrieveAllEquationObjects( nNumOfEqns);

            for (int iEqn = 0; iEqn < nNumOfEqns; iEqn++)
            {
                XLPEquationWrapper eqnIntfWrapper = eqns[iEqn];

                XLREquation xlrEqn = new XLREquation();

                xlrEqn.EquationID = eqnIntfWrapper.EquationID;
                xlrEqn.EquationName = eqnIntfWrapper.Name;
                xlrEqn.ScaleValue = eqnIntfWrapper.ScaleValue;
                xlrEqn.NonLinear = eqnIntfWrapper.NonLinear;

                // The type drawn from the native data decides which typed equation property
                // includes this equation.
                xlrEqn.DetermineXLREquType();

                xlrEqn.Infeasible = narrInfeasEqnIDs.Contains(xlrEqn.EquationID);

                if (xlrEqn.Infeasible)
                {
                    xlrEqn.RelatedVariableIDs = GetEqnRelatedVariableIDs(xlrEqn.EquationID);
                }

                xlrEqn.NumberOfIterations = xlrIterationData.Count;
                for (int iIter = 0; iIter < xlrIterationData.Count; iIter++)
                {
                    XLPIteration iter = xlrIterationData[iIter];
                    XLREquationIterationData xlrEqnIterData = new XLREquationIterationData();

                    xlrEqnIterData.EquationID = xlrEqn.EquationID;
                    xlrEqnIterData.IterationID = iter.IterationID;
                    xlrEqnIterData.Value = iter.EqnValues[iEqn];
                    xlrEqnIterData.ShadowPrice = iter.EqnShadowPrices[iEqn];
                    xlrEqnIterData.InfeasSum = iter.EqnInfeasSum[iEqn];

                    // The largest-infeasibility list exists only for iterations with a positive
                    // feasibility value, so a null list counts as no match.
                    xlrEqnIterData.LargeFeasibilitySlack = iter.EquationIDsLargestInfeas != null ? iter.EquationIDsLargestInfeas.Contains(xlrEqn.EquationID) : false;
                    xlrEqnIterData.LargeResidual = iter.EquationIDsLargestResiduals.Contains(xlrEqn.EquationID);
                    xlrEqnIterData.LargeShadowPrice = iter.EquationIDsLargestShadowPrices.Contains(xlrEqn.EquationID);

                    xlrEqn.AddIterationData(xlrEqnIterData);
                }

                // Final values and residuals are copied only for an infeasible model, by the
                // equation's position.
                if (nInfeasibility > 0)
                {
                    xlrEqn.Value = darrEqnValues[iEqn];
                    xlrEqn.Residual = darrEqnResiduals[iEqn];
                }

                xlrEqnColl.Add(xlrEqn);
            }

            if (nInfeasibility > 0)        
            {
                // Release memory allocated
                darrEqnValues = null;
                darrEqnResiduals = null;
            }

            // Sorting by name happens after every positional lookup is done.
            IComparer<XLREquation> compEquationName = new EquationCompareName();
            xlrEqnColl.Sort(compEquationName);

        }


        /// <summary>
        /// Wraps a native iteration list pointer and hands out per-index iteration pointers, which
        /// GetIterationList passes to XLPIterationWrapper.
        /// </summary>
        public class XLPIterationCollection
        {
            private IntPtr xlpIterCollectionPtr;
            /// <summary>
            /// Stored by the constructor; NumberOfIterations asks the native list instead of
            /// returning this value.
            /// </summary>
            private int nIterations;

            [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int NumberOfIterations(IntPtr pIterColl, out int nIters);

            [DllImport("xslp.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int GetIterationData(IntPtr pIterColl, int nIndex, out IntPtr pIteration);

            public XLPIterationCollection(IntPtr pIterColl, int nIterations)
            {
                xlpIterCollectionPtr = pIterColl;
                this.nIterations = nIterations;
            }

            public IntPtr Ptr { get { return xlpIterCollectionPtr; } }
            #region MDI


            /// <summary>
            /// Returns the count reported by the native list. The native status is ignored.
            /// </summary>
            public int NumberOfIterations()
            {
                int nIters = 0;
                NumberOfIterations(xlpIterCollectionPtr, out nIters);
                return nIters;
            }


            /// <summary>
            /// Returns the native pointer for the given index. No range check is made here, and the
            /// native status is ignored.
            /// </summary>
            public IntPtr GetiterationData(int nIndex)
            {
                IntPtr pIteration = IntPtr.Zero;
                GetIterationData(xlpIterCollectionPtr, nIndex, out pIteration);
                return pIteration;
            }

            #endregion




        }


    }
}
