/*
 * Holds one model equation's fixed attributes and its results for each iteration, and derives
 * display values from them. AddIterationData appends one entry per iteration. The Iteration*
 * properties index that list with the shared static XLRDataService.CurrentIteration, so the same
 * object reports new numbers whenever that index changes. Infeasibility and ShadowPrice instead
 * read the entry at NumberOfIterations - 1. DetermineXLREquType computes the category from
 * EquationName, and XLREquationType returns it.
 */
using System.Collections.Generic;

namespace XLRDataLib
{

    public class XLREquation
    {
        private int nEquationID;
        private string strEquationName;
        private double dScaleValue;
        /// <summary>
        /// Solver nonlinearity flag. NonLinearString treats zero or below as linear, while
        /// Infeasibility treats any nonzero value, negatives included, as nonlinear.
        /// </summary>
        private int nNonLinear;
        /// <summary>
        /// Keeps its default, the first enum member MaterialBalance, until DetermineXLREquType
        /// runs, so reading XLREquationType before that reports MaterialBalance.
        /// </summary>
        private XLREquationType xlrEqnType;
        private bool bInfeasible;
        /// <summary>
        /// Position i holds iteration i's data because the Iteration properties index it directly
        /// with CurrentIteration, so entries must be added in iteration order.
        /// </summary>
        private List<XLREquationIterationData> listIterationData = new List<XLREquationIterationData>();
        int[] arrVariableIDs;
        /// <summary>
        /// Bound used by every range check below and by the last-iteration reads.
        /// </summary>
        private int nNoOfIterations;


        public int EquationID
        {
            get { return nEquationID; }
            set { nEquationID = value; }
        }
        public string EquationName
        {
            get { return strEquationName; }
            set { strEquationName = value; }
        }
        public double ScaleValue
        {
            get { return dScaleValue; }
            set { dScaleValue = value; }
        }
        public int NonLinear
        {
            get { return nNonLinear; }
            set { nNonLinear = value; }
        }
        public string NonLinearString
        {
            get
            {
                if (nNonLinear <= 0)
                    return "linear";
                else
                    return "non-linear";
            }
        }
        /// <summary>
        /// Returns a new array from List.ToArray, so callers cannot add or remove entries through
        /// it, although the entry objects are shared.
        /// </summary>
        public XLREquationIterationData[] IterationData
        {
            get
            {
                return listIterationData.ToArray();
            }
        }
        
        /// <summary>
        /// Reads the entry chosen by CurrentIteration. Example: with NumberOfIterations 3, indexes
        /// 0 to 2 return that entry's Value, while -1 or 3 return -1, which the absolute-value
        /// comparers rank as magnitude 1.
        /// </summary>
        public double IterationResidual
        {
            get
            {
                if (XLRDataService.CurrentIteration >= 0 &&
                    XLRDataService.CurrentIteration < nNoOfIterations)
                {
                    return listIterationData[XLRDataService.CurrentIteration].Value;
                }
                return -1;
            }
        }

        public double IterationShadowPrice
        {
            get
            {
                if (XLRDataService.CurrentIteration >= 0 &&
                    XLRDataService.CurrentIteration < nNoOfIterations)
                {
                    return listIterationData[XLRDataService.CurrentIteration].ShadowPrice;
                }
                return -1;
            }
        }
        public double IterationInfSlack
        {
            get
            {
                if (XLRDataService.CurrentIteration >= 0 &&
                    XLRDataService.CurrentIteration < nNoOfIterations)
                {
                    return (listIterationData[XLRDataService.CurrentIteration]).InfeasSum;
                }
                return -1;
            }
        }

        /// <summary>
        /// The flag properties return false rather than -1 out of range, so an iteration that is
        /// not selected never shows as large.
        /// </summary>
        public bool IterationLargeInfSlack
        {
            get 
            {
                if (XLRDataService.CurrentIteration >= 0 &&
                    XLRDataService.CurrentIteration < nNoOfIterations)
                {
                    return listIterationData[XLRDataService.CurrentIteration].LargeFeasibilitySlack;
                }
                return false;
            }
        }

        public bool IterationLargeResidual
        {
            get
            {
                if (XLRDataService.CurrentIteration >= 0 &&
                    XLRDataService.CurrentIteration < nNoOfIterations)
                {
                    return listIterationData[XLRDataService.CurrentIteration].LargeResidual;
                }
                return false;
            }
        }
        public bool IterationLargeShadowPrice
        {
            get 
            {
                if ((XLRDataService.CurrentIteration >= 0) &&
                    (XLRDataService.CurrentIteration < nNoOfIterations))
                {
                    return listIterationData[XLRDataService.CurrentIteration].LargeShadowPrice;
                }
                return false;
            }
        }
        public int NumberOfIterations
        {
            get { return nNoOfIterations; }
            // Also presizes the list. List<T> throws ArgumentOutOfRangeException if the capacity
            // is set below the count already added, so set this before adding data.
            set 
            { 
                nNoOfIterations = value;
                listIterationData.Capacity = value;
            }
        }
        public void AddIterationData(XLREquationIterationData IterationData)
        {
            listIterationData.Add(IterationData);
        }
        /// <summary>
        /// Tests prefixes in a fixed order, and the first match wins. The single letters E, G, L,
        /// R, X and N count only for names 7 to 9 characters long. Examples: "VBAL1" gives
        /// MaterialBalance, "E123456" (7 characters) gives Equality, and "E12" falls through to
        /// Other. EquationName must be set first.
        /// </summary>
        public void DetermineXLREquType()
        {
            if ((EquationName.StartsWith("VBAL")) || (EquationName.StartsWith("WBAL")))
                xlrEqnType = XLREquationType.MaterialBalance;
            else if	(EquationName.StartsWith("UBAL"))
                xlrEqnType = XLREquationType.UtilityBalance;
            else if	((EquationName.StartsWith("BCAP")) ||
                (EquationName.StartsWith("CCAP")))
                xlrEqnType = XLREquationType.Capacity;
            else if	((EquationName.StartsWith("E")) &&
                     (EquationName.Length >= 7) &&
                     (EquationName.Length <= 9))
                xlrEqnType = XLREquationType.Equality;
            else if (((EquationName.StartsWith("G")) || 
                      (EquationName.StartsWith("L"))) &&
                     (EquationName.Length >= 7) &&
                     (EquationName.Length <= 9))
                xlrEqnType = XLREquationType.Control;
            else if ((EquationName.StartsWith("R")) &&
                     (EquationName.Length >= 7) &&
                     (EquationName.Length <= 9))
                xlrEqnType = XLREquationType.RecursionBalance;
            else if (((EquationName.StartsWith("X")) || 
                      (EquationName.StartsWith("N"))) &&
                     (EquationName.Length >= 7) &&
                     (EquationName.Length <= 9))
                xlrEqnType = XLREquationType.SpecificationEquation;
            else
                xlrEqnType = XLREquationType.Other;
        }
        public XLREquationType XLREquationType
        {
            get
            {
                return xlrEqnType;
            }
        }

        public bool Infeasible
        {
            get { return bInfeasible; }
            set { bInfeasible = value; }
        }
        /// <summary>
        /// The nonlinear path reads index NumberOfIterations - 1, so at least one entry must exist
        /// there. The linear path returns the stored Residual.
        /// </summary>
        public double Infeasibility
        {
            get 
            {
                if (NonLinear != 0)
                    return listIterationData[nNoOfIterations-1].InfeasSum;
                else
                    return Residual; 
            }
        }
        public double Value { get; set; }
        public double Residual { get; set; }
        /// <summary>
        /// Always taken from the final entry, whatever CurrentIteration is.
        /// </summary>
        public double ShadowPrice
        {
            get 
            {
                return listIterationData[nNoOfIterations-1].ShadowPrice; 
            }
        }

        /// <summary>
        /// Stores and returns the caller's array reference itself, and is null until assigned.
        /// </summary>
        public int[] RelatedVariableIDs
        {
            get { return arrVariableIDs; }
            set { arrVariableIDs = value; }
        }
    }

}
