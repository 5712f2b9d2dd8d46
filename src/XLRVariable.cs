/*
 * Describes one model variable: its ID, name, bounds, type and status codes, related equation IDs,
 * and a list of per-iteration records appended through AddIterationData. Properties without an
 * Iteration prefix read the record at position NumberOfIterations - 1, while the
 * Iteration-prefixed ones read the record at the shared XLRDataService.CurrentIteration. Both
 * kinds therefore need the list filled up to those positions. Bound strings show values at or
 * beyond 1e20 in magnitude as infinite and add " S" when the chosen record has a step bound.
 * DetermineXLRVarType must run after VariableName is set for XLRVariableType to be meaningful.
 */
using System.Collections.Generic;

namespace XLRDataLib
{
    public class XLRVariable
    {
        /// <summary>
        /// Magnitude at which a bound is shown as infinite. The comparison is inclusive, so a bound
        /// of -1e20 prints as "-inf".
        /// </summary>
        private const double INF = 1.0e+20;

        private int nVariableID;                         // Variable Identifier
        private string strVariableName;                   // Name of Variable

        private double dVarLowerBnd;                      // State Variable lower bound
        private double dVarUpperBnd;                      // State Variable upper bound
        private short nVarStatus;                        // State Variable Status
        private int nVarType;                            // Variable Type
        private XLRVariableType xlrVarType;             // Category derived from the variable name
        private bool bInfeasible;                       // is variable part of infeasible equation at last iteration

        private int[] arrEquationIDs;                    // list of equation in which this Variable participates
        /// <summary>
        /// Set through NumberOfIterations independently of how many records were added. The
        /// last-record properties use this count rather than listIterationData.Count.
        /// </summary>
        private int nNoOfIterations;                     // Number of Iterations for which there is data for this Variable
        private List<XLRVariableIterationData> listIterationData = new List<XLRVariableIterationData>();   // The bounds, value, and shadow price for each iteration

        public XLRVariable()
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

        public string VariableName
        {
            get
            {
                return strVariableName;
            }
            set
            {
                strVariableName = value;
            }
        }

        public double LowerBound
        {
            get
            {
                return dVarLowerBnd;
            }
            set
            {
                dVarLowerBnd = value;
            }
        }

        public double UpperBound
        {
            get
            {
                return dVarUpperBnd;
            }
            set
            {
                dVarUpperBnd = value;
            }
        }

        /// <summary>
        /// For example, a lower bound of -1e20 gives "-inf", and -5 with a step bound in the last
        /// record gives "-5 S". ToString uses the current culture. With NumberOfIterations at 0 the
        /// index is -1 and the list indexer throws.
        /// </summary>
        public string LowerBoundString
        {
            get
            {
                string strBnd;
                strBnd = (dVarLowerBnd <= -INF) ? "-inf" : dVarLowerBnd.ToString();
                if (listIterationData[(nNoOfIterations - 1)].HasStepBound)
                {
                    strBnd += " S";
                }

                return strBnd;
            }
        }

        /// <summary>
        /// Mirror of LowerBoundString in which values at or above 1e20 show as "+inf". It reads the
        /// same last record for the step-bound suffix.
        /// </summary>
        public string UpperBoundString
        {
            get
            {
                string strBnd;
                strBnd = (dVarUpperBnd >= INF) ? "+inf" : dVarUpperBnd.ToString();
                if (listIterationData[(nNoOfIterations - 1)].HasStepBound)
                {
                    strBnd += " S";
                }

                return strBnd;
            }
        }

        public int Type
        {
            get
            {
                return nVarType;
            }

            set
            {
                nVarType = value;
            }
        }

        public short Status
        {
            get
            {
                return nVarStatus;
            }
            set
            {
                nVarStatus = value;
            }
        }

        /// <summary>
        /// True for every status except 3, which StatusString shows with the constant label.
        /// </summary>
        public bool NotFixed
        {
            get
            {
                return (nVarStatus != 3);
            }
        }

        /// <summary>
        /// Type codes other than 2, 3 and 4, including 0 and 1, fall back to the continuous label.
        /// </summary>
        public string TypeString
        {
            get
            {
                string strType = Resource.IDS_CONTINUOUS;
                switch (nVarType)
                {
                    case 2: strType = Resource.IDS_BINARY; break;
                    case 3: strType = Resource.IDS_INTEGER; break;
                    case 4: strType = Resource.IDS_SEMI_CONTINUOUS; break;
                }
                return strType;
            }
        }

        /// <summary>
        /// Status codes other than 1, 3 and 203 fall back to the calculate label.
        /// </summary>
        public string StatusString
        {
            get
            {
                string strStatus = Resource.IDS_CALCULATE;
                switch (nVarStatus)
                {
                    case 1: strStatus = Resource.IDS_OPTIMAL; break;
                    case 3: strStatus = Resource.IDS_CONSTANT; break;
                    case 203: strStatus = Resource.IDS_INDEPENDANT; break;
                }
                return strStatus;
            }
        }

        public bool Infeasible
        {
            get
            {
                return bInfeasible;
            }

            set
            {
                bInfeasible = value;
            }
        }

        public int[] RelatedEquationIDs
        {
            get
            {
                return arrEquationIDs;
            }
            set
            {
                arrEquationIDs = value;
            }
        }

        /// <summary>
        /// Auto-property kept apart from the per-iteration records. IterationValue reads the
        /// records instead.
        /// </summary>
        public double Value
        {
            get;
            set;
        }

        public double ShadowPrice
        {
            get
            {
                return listIterationData[(nNoOfIterations - 1)].ShadowPrice;
            }
        }

        /// <summary>
        /// XLRDataService.CurrentIteration is static and shared by every variable, so changing it
        /// changes what all Iteration-prefixed properties return. It must be a valid position in
        /// this list.
        /// </summary>
        public double IterationLowerBound
        {
            get
            {
                return listIterationData[XLRDataService.CurrentIteration].LowerBound;
            }
        }

        public double IterationUpperBound
        {
            get
            {
                return listIterationData[XLRDataService.CurrentIteration].UpperBound;
            }
        }

        /// <summary>
        /// Same formatting as LowerBoundString, but the bound and the step-bound flag come from the
        /// current iteration's record.
        /// </summary>
        public string IterationLowerBoundString
        {
            get
            {
                double dBnd = IterationLowerBound;
                string strBnd;
                strBnd = (dBnd <= -INF) ? "-inf" : dBnd.ToString();
                if (listIterationData[XLRDataService.CurrentIteration].HasStepBound)
                {
                    strBnd += " S";
                }

                return strBnd;
            }
        }

        public string IterationUpperBoundString
        {
            get
            {
                double dBnd = IterationUpperBound;
                string strBnd;
                strBnd = (dBnd >= INF) ? "+inf" : dBnd.ToString();
                if (listIterationData[XLRDataService.CurrentIteration].HasStepBound)
                {
                    strBnd += " S";
                }

                return strBnd;
            }
        }

        public bool IterationLargeChange
        {
            get
            {
                return listIterationData[XLRDataService.CurrentIteration].LargeChange;
            }
        }

        public XLRVariableBound IterationActiveBound
        {
            get
            {
                return listIterationData[XLRDataService.CurrentIteration].ActiveBound;
            }
        }

        /// <summary>
        /// Maps the current record's active bound to a label. None, NotSet and any other value give
        /// an empty string.
        /// </summary>
        public string IterationActiveBoundString
        {
            get
            {
                switch (listIterationData[XLRDataService.CurrentIteration].ActiveBound)
                {
                    case XLRVariableBound.StepLower:
                        return Resource.IDS_STEP_LOWER;
                    case XLRVariableBound.Lower:
                        return Resource.IDS_LOWER;
                    case XLRVariableBound.StepUpper:
                        return Resource.IDS_STEP_UPPER;
                    case XLRVariableBound.Upper:
                        return Resource.IDS_UPPER;
                    case XLRVariableBound.None:
                    case XLRVariableBound.NotSet:
                    default:
                        return string.Empty;
                }
            }
        }

        public int NumberOfIterations
        {
            get
            {
                return nNoOfIterations;
            }
            // List.Capacity throws if it is set below the number of records already added, so set
            // this before adding records or to at least that number.
            set
            {
                nNoOfIterations = value;
                listIterationData.Capacity = value;
            }
        }


        /// <summary>
        /// Shallow copy: a new array that holds the same record objects, so editing a record
        /// through it changes this variable's data.
        /// </summary>
        public XLRVariableIterationData[] IterationData
        {
            get
            {
                return listIterationData.ToArray();
            }
        }

        public double IterationValue
        {
            get
            {
                return listIterationData[XLRDataService.CurrentIteration].Value;
            }
        }

        /// <summary>
        /// Returns -1 when CurrentIteration is 0, since no earlier record exists.
        /// </summary>
        public double PrevIterationValue
        {
            get
            {
                if (XLRDataService.CurrentIteration > 0)
                {
                    return listIterationData[XLRDataService.CurrentIteration - 1].Value;
                }

                return -1;
            }
        }

        public double IterationShadowPrice
        {
            get
            {
                return listIterationData[XLRDataService.CurrentIteration].ShadowPrice;
            }
        }

        public double IterationStepBound
        {
            get
            {
                return listIterationData[XLRDataService.CurrentIteration].StepBound;
            }
        }

        /// <summary>
        /// Returns an empty string when the current record has no step bound, even though StepBound
        /// still holds a number.
        /// </summary>
        public string IterationStepBoundString
        {
            get
            {
                if (listIterationData[XLRDataService.CurrentIteration].HasStepBound)
                {
                    return IterationStepBound.ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Has no range check beyond the list indexer, which throws for positions outside 0 to
        /// count - 1.
        /// </summary>
        public XLRVariableIterationData GetIterationData(int nIteration)
        {
            return listIterationData[nIteration];
        }

        /// <summary>
        /// Records are appended in call order, so the list positions used by the lookups above
        /// follow the order of these calls.
        /// </summary>
        public void AddIterationData(XLRVariableIterationData IterationData)
        {
            listIterationData.Add(IterationData);
        }

        /// <summary>
        /// Prefix tests run top-down, the first match wins, and the tests are case-sensitive. A
        /// null VariableName makes them throw. Examples: "ABUY1" gives Purchase, "QWBL2" gives
        /// Other, "QSUL" gives Qualities and "ZLIM3" gives ProcessLimit.
        /// </summary>
        public void DetermineXLRVarType()
        {
            if ((VariableName.StartsWith("PURC")) ||
                (VariableName.StartsWith("ABUY")) ||
                (VariableName.StartsWith("ASUP")))
            {
                xlrVarType = XLRVariableType.Purchase;
            }
            else if ((VariableName.StartsWith("SEL")) ||
                    (VariableName.StartsWith("SELL")) ||
                    (VariableName.StartsWith("ASEL")))
            {
                xlrVarType = XLRVariableType.Sales;
            }
            else if ((VariableName.StartsWith("CCAP")) ||
                    (VariableName.StartsWith("BCAP")))
            {
                xlrVarType = XLRVariableType.Capacities;
            }
            else if (VariableName.StartsWith("Q"))
            {
                if ((!VariableName.StartsWith("QVBL")) &&
                    (!VariableName.StartsWith("QWBL")) &&
                    (!VariableName.StartsWith("Qvbl")) &&
                    (!VariableName.StartsWith("Qwbl")))
                {
                    xlrVarType = XLRVariableType.Qualities;
                }
                else
                {
                    xlrVarType = XLRVariableType.Other;
                }
            }
            else if ((VariableName.StartsWith("Z")) ||
                    (VariableName.StartsWith("ZLIM")))
            {
                xlrVarType = XLRVariableType.ProcessLimit;
            }
            else
            {
                xlrVarType = XLRVariableType.Other;
            }
        }

        /// <summary>
        /// Returns the value set by DetermineXLRVarType, or the enum's default value if that method
        /// was never called.
        /// </summary>
        public XLRVariableType XLRVariableType
        {
            get
            {
                return xlrVarType;
            }
        }
    }
}
