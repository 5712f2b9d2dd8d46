/*
 * Wraps a native iteration handle from xslp.dll and reads each attribute through a P/Invoke call
 * every time a property is read, with nothing cached except the number stored by the constructor.
 * Scalar properties pass an out parameter and return whatever the native side wrote. The
 * per-variable and per-equation methods allocate managed arrays of a caller-given size and let the
 * native side fill them through a separate report handle. The message properties receive a native
 * array of ANSI string pointers, copy each string into managed memory, and then pass the array to
 * ReleaseStringArray.
 */
using System;
using System.Runtime.InteropServices;

namespace XLRDataLib
{
    public class XLPIterationWrapper
    {
        /// <summary>
        /// Opaque native handle. This class does not release it, so the handle must stay valid for
        /// as long as the wrapper is used.
        /// </summary>
        private nint xlpIterationPtr;
        /// <summary>
        /// Cached iteration number. The array and sorted-list methods below pass IterationNumber, a
        /// fresh native query, rather than this field.
        /// </summary>
        private int nIteration;

        #region Native wrapper methods

        // Iteration
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetInterationID(nint xslpIterPtr,
                                                  out int nIteration);

        /// <summary>
        /// The two non-linear count entry points each write a single int through the out pointer.
        /// </summary>
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationNLNumOfVars(nint xslpIterPtr,
                                                           out int nNonLinVars);
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationNLNumOfEqns(nint xslpIterPtr,
                                                          out int nNonLinEqns);
        /// <summary>
        /// A bool out parameter marshals by default as a 4-byte Win32 BOOL, so the native side
        /// writes an int and any nonzero value reads as true.
        /// </summary>
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationFeasStatus(nint xslpIterPtr,
                                                         out bool bFeasStatus);

        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationObjValue(nint xslpIterPtr,
                                                       out double dObjValue);

        /// <summary>
        /// Each convergence measure has its own entry point with the same handle-plus-out-double
        /// shape as the objective value.
        /// </summary>
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationObjConvFunc(nint xslpIterPtr,
                                                          out double dObjConvFunc);

        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationResConvFunc(nint xslpIterPtr,
                                                          out double dResConvFunc);

        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationVarConvFunc(nint xslpIterPtr,
                                                          out double dVarConvFunc);

        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationFunction(nint xslpIterPtr,
                                                          out double dFunction);

        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationNonLinRatio(nint xslpIterPtr,
                                                          out double dNonLinRatio);

        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationFeasValue(nint xslpIterPtr,
                                                        out double dFeasValue);

        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationUserObj(nint xslpIterPtr,
                                                        out double dUserObj);

        // Variables
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationVarStructValues(nint xslpRptPtr,
                                                               int nIteration,
                                                               [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
                                                              double[] dVarValues,
                                                              [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
                                                              double[] dVarShadowPrices,
                                                              [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
                                                              double[] dVarStepBnds);

        // Equations
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationEqnStructValues(nint xslpRptPtr,
                                                               int nIteration,
                                                               [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
                                                              double[] dEqnValues,
                                                              [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
                                                              double[] dEqnShadowPrices,
                                                              [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
                                                              double[] dEqnInfeasSum);
        /// <summary>
        /// Writes nNumOfEqns equation IDs, ordered according to nOption, into narrEqnIDs. An int[]
        /// is blittable, so the native writes land directly in the managed buffer, which must hold
        /// at least nNumOfEqns entries.
        /// </summary>
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetEqnSortedList(nint xslpRptPtr,
                                                    int nIteration,
                                                    int nNumOfEqns,
                                                    int nOption,
                                                    [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
                                                   int[] narrEqnIDs);

        /// <summary>
        /// Variable counterpart of GetEqnSortedList with no option argument. The buffer must hold
        /// at least nNumOfVars entries.
        /// </summary>
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetVarDeltaSortedList(nint xslpRptPtr,
                                                         int nIteration,
                                                         int nNumOfVars,
                                                        [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
                                                       int[] narrVarIDs);

        /// <summary>
        /// Returns a pointer to a native ANSI string rather than a marshalled string. FeasRowName
        /// copies the text from this pointer.
        /// </summary>
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationFeasRowName(nint xslpIterPtr,
                                                          out nint strFeasRowName);

        // Messages
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationErrorMessages(nint xslpIterPtr,
                                                            out int nMessages,
                                                            out nint strarrMessages);
        /// <summary>
        /// Same shape as the error-message entry: an out count and an out pointer to an array of
        /// char pointers. That pointer array must later go back to ReleaseStringArray with the same
        /// count.
        /// </summary>
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationWarningMessages(nint xslpIterPtr,
                                                              out int nMessages,
                                                              out nint strarrMessages);
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetIterationInfoMessages(nint xslpIterPtr,
                                                           out int nMessages,
                                                           out nint strarrMessages);

        // Helpers
        [DllImport("xslp.dll", CharSet = CharSet.Ansi,
                              CallingConvention = CallingConvention.Cdecl)]
        private static extern int ReleaseStringArray(int nMsgs,
                                                     nint strarrMessages);

        #endregion


        /// <summary>
        /// Stores the handle and the given number without calling native code.
        /// </summary>
        public XLPIterationWrapper(nint pIter,
                                    int nIteration)
        {
            xlpIterationPtr = pIter;
            this.nIteration = nIteration;
        }

        /// <summary>
        /// Makes one native call during construction, through IterationNumber, to learn the number,
        /// so pIter must already be valid here.
        /// </summary>
        public XLPIterationWrapper(nint pIter)
        {
            xlpIterationPtr = pIter;
            nIteration = IterationNumber;
        }

        /// <summary>
        /// Exposes the raw handle so callers can pass it to other native calls. Ownership stays
        /// with whoever created the handle.
        /// </summary>
        public nint Ptr
        {
            get
            {
                return xlpIterationPtr;
            }
        }

        /// <summary>
        /// Queries the native side on every read and returns whatever GetInterationID wrote to
        /// nIter.
        /// </summary>
        public int IterationNumber
        {
            get
            {
                int nIter;

                GetInterationID(xlpIterationPtr,
                                out nIter);

                return nIter;
            }
        }

        public int NumNLVariables
        {
            get
            {
                int nNoOfNLVars;

                GetIterationNLNumOfVars(xlpIterationPtr,
                                        out nNoOfNLVars);

                return nNoOfNLVars;
            }
        }

        public int NumNLEquations
        {
            get
            {
                int nNoOfNLEqns;

                GetIterationNLNumOfEqns(xlpIterationPtr,
                                        out nNoOfNLEqns);

                return nNoOfNLEqns;
            }
        }

        public bool FeasStatus
        {
            get
            {
                bool bFeasStatus;

                GetIterationFeasStatus(xlpIterationPtr,
                                       out bFeasStatus);
                return bFeasStatus;
            }
        }

        public double ObjValue
        {
            get
            {
                double dObjValue;

                GetIterationObjValue(xlpIterationPtr,
                                     out dObjValue);
                return dObjValue;
            }
        }

        public double ObjConvFunc
        {
            get
            {
                double dObjConvFunc;

                GetIterationObjConvFunc(xlpIterationPtr,
                                        out dObjConvFunc);
                return dObjConvFunc;
            }
        }

        public double ResConvFunc
        {
            get
            {
                double dResConvFunc;

                GetIterationResConvFunc(xlpIterationPtr,
                                        out dResConvFunc);

                return dResConvFunc;
            }
        }

        public double VarConvFunc
        {
            get
            {
                double dVarConvfunc;

                GetIterationVarConvFunc(xlpIterationPtr,
                                        out dVarConvfunc);
                return dVarConvfunc;
            }
        }

        public double FunctionValue
        {
            get
            {
                double dFunction;

                GetIterationFunction(xlpIterationPtr,
                                     out dFunction);
                return dFunction;
            }
        }

        public double NonLinRatio
        {
            get
            {
                double dNonLinRatio;

                GetIterationNonLinRatio(xlpIterationPtr,
                                        out dNonLinRatio);
                return dNonLinRatio;
            }
        }

        public double FeasValue
        {
            get
            {
                double dFeasValue;

                GetIterationFeasValue(xlpIterationPtr,
                                      out dFeasValue);

                return dFeasValue;
            }
        }

        public double UserObj
        {
            get
            {
                double dUserObj;

                GetIterationUserObj(xlpIterationPtr,
                                    out dUserObj);

                return dUserObj;
            }
        }

        /// <summary>
        /// Marshal.PtrToStringAnsi copies the characters up to the first null byte into a new
        /// managed string. It returns null if the native pointer is zero.
        /// </summary>
        public string FeasRowName
        {
            get
            {
                nint strName;

                GetIterationFeasRowName(xlpIterationPtr,
                                        out strName);

                return Marshal.PtrToStringAnsi(strName);
            }
        }

        /// <summary>
        /// xslpRptPtr is a report handle distinct from this wrapper's iteration handle and must be
        /// supplied by the caller along with the variable count. For example, nVars = 3 yields
        /// three 3-element arrays filled by one native call, indexed by variable position.
        /// </summary>
        public void GetVarStructValues(nint xslpRptPtr,
                                        int nVars,
                                        out double[] dVarValues,
                                        out double[] dVarShadowPrices,
                                        out double[] dVarStepBnds)
        {
            // Out parameters must be assigned on every path, so all three start as null. With
            // nVars of 0 or less they stay null and no native call is made.
            dVarValues = null;
            dVarShadowPrices = null;
            dVarStepBnds = null;

            if (nVars > 0)
            {
                dVarValues = new double[nVars];
                dVarShadowPrices = new double[nVars];
                dVarStepBnds = new double[nVars];

                // The native side writes into the three arrays in place, so it must write no more
                // than nVars entries to each.
                GetIterationVarStructValues(xslpRptPtr,
                                             IterationNumber,
                                             dVarValues,
                                             dVarShadowPrices,
                                             dVarStepBnds);
            }
        }

        /// <summary>
        /// Equation counterpart of GetVarStructValues. It keeps the same rule of null outputs and
        /// no native call when the count is 0 or less, and fills all three arrays in one call.
        /// </summary>
        public void GetEqnStructValues(nint xslpRptPtr,
                                        int nEqns,
                                        out double[] dEqnValues,
                                        out double[] dEqnShadowPrices,
                                        out double[] dEqnInfeasSums)
        {
            dEqnValues = null;
            dEqnShadowPrices = null;
            dEqnInfeasSums = null;

            if (nEqns > 0)
            {
                dEqnValues = new double[nEqns];
                dEqnShadowPrices = new double[nEqns];
                dEqnInfeasSums = new double[nEqns];

                GetIterationEqnStructValues(xslpRptPtr,
                                             IterationNumber,
                                             dEqnValues,
                                             dEqnShadowPrices,
                                             dEqnInfeasSums);
            }
        }

        /// <summary>
        /// Returns nNumOfEqns equation IDs from GetEqnSortedList using option 2. The two methods
        /// below differ only in passing option 1 and option 4. A count of 0 or less gives a null
        /// output and makes no native call.
        /// </summary>
        public void GetIterationEqnLargestFeasibilitySlacks(nint xslpRptPtr,
                                                            int nNumOfEqns,
                                                            out int[] nEqnIDs)
        {
            nEqnIDs = null;

            if (nNumOfEqns > 0)
            {
                nEqnIDs = new int[nNumOfEqns];

                GetEqnSortedList(xslpRptPtr,
                                  IterationNumber,
                                  nNumOfEqns,
                                  2,
                                  nEqnIDs);
            }
        }

        /// <summary>
        /// Same allocation and null rule as above, with option 1.
        /// </summary>
        public void GetIterationEqnLargestResiduals(nint xslpRptPtr,
                                                     int nNumOfEqns,
                                                     out int[] nEqnIDs)
        {
            nEqnIDs = null;

            if (nNumOfEqns > 0)
            {
                nEqnIDs = new int[nNumOfEqns];

                GetEqnSortedList(xslpRptPtr,
                                  IterationNumber,
                                  nNumOfEqns,
                                  1,
                                  nEqnIDs);
            }
        }

        /// <summary>
        /// Same allocation and null rule as above, with option 4.
        /// </summary>
        public void GetIterationEqnLargestShadowPrices(nint xslpRptPtr,
                                                         int nNumOfEqns,
                                                         out int[] nEqnIDs)
        {
            nEqnIDs = null;

            if (nNumOfEqns > 0)
            {
                nEqnIDs = new int[nNumOfEqns];

                GetEqnSortedList(xslpRptPtr,
                                  IterationNumber,
                                  nNumOfEqns,
                                  4,
                                  nEqnIDs);
            }
        }

        /// <summary>
        /// Fills nNumOfVars variable IDs through GetVarDeltaSortedList. A count of 0 or less gives
        /// null and makes no native call.
        /// </summary>
        public void GetIterationVarLargestChanges(nint xslpRptPtr,
                                                   int nNumOfVars,
                                                   out int[] nVarIDs)
        {
            nVarIDs = null;

            if (nNumOfVars > 0)
            {
                nVarIDs = new int[nNumOfVars];

                GetVarDeltaSortedList(xslpRptPtr,
                                       IterationNumber,
                                       nNumOfVars,
                                       nVarIDs);
            }
        }

        /// <summary>
        /// Reads the count and the native pointer array, copies each string, and then releases the
        /// native array. When the count is 0 it returns null rather than an empty array, and
        /// ReleaseStringArray is not called.
        /// </summary>
        public string[] ErrorMessages
        {
            get
            {
                int numOfMessages;
                nint arrPtr;
                string[] messages = null;

                GetIterationErrorMessages(xlpIterationPtr,
                                          out numOfMessages,
                                          out arrPtr);
                if (numOfMessages != 0)
                {
                    messages = new string[numOfMessages];

                    for (int i = 0; i < numOfMessages; ++i)
                    {
                        // arrPtr points at consecutive native pointers of IntPtr.Size bytes each.
                        // In a 64-bit process, message i = 2 sits at byte offset 16.
                        nint szMessage = Marshal.ReadIntPtr(arrPtr + (IntPtr.Size * i));

                        messages[i] = Marshal.PtrToStringAnsi(szMessage);
                    }

                    // The release comes only after every string has been copied into managed
                    // memory. Any szMessage pointer must not be read after this call.
                    ReleaseStringArray(numOfMessages,
                                       arrPtr);
                }

                return messages;
            }
        }

        /// <summary>
        /// Same read, copy and release sequence as ErrorMessages, applied to warning messages, and
        /// also null when there are none.
        /// </summary>
        public string[] WarningMessages
        {
            get
            {
                int numOfMessages;
                nint arrPtr;
                string[] messages = null;

                GetIterationWarningMessages(xlpIterationPtr,
                                            out numOfMessages,
                                            out arrPtr);
                if (numOfMessages != 0)
                {
                    messages = new string[numOfMessages];

                    for (int i = 0; i < numOfMessages; ++i)
                    {
                        nint szMessage = Marshal.ReadIntPtr(arrPtr + (IntPtr.Size * i));

                        messages[i] = Marshal.PtrToStringAnsi(szMessage);
                    }

                    ReleaseStringArray(numOfMessages, 
                                       arrPtr);
                }

                return messages;
            }
        }

        /// <summary>
        /// Same read, copy and release sequence as ErrorMessages, applied to info messages, and
        /// also null when there are none.
        /// </summary>
        public string[] InfoMessages
        {
            get
            {
                int numOfMessages;
                nint arrPtr;
                string[] messages = null;

                GetIterationInfoMessages(xlpIterationPtr,
                                         out numOfMessages,
                                         out arrPtr);
                if (numOfMessages != 0)
                {
                    messages = new string[numOfMessages];

                    for (int i = 0; i < numOfMessages; ++i)
                    {
                        nint szMessage = Marshal.ReadIntPtr(arrPtr + (IntPtr.Size * i));

                        messages[i] = Marshal.PtrToStringAnsi(szMessage);
                    }

                    ReleaseStringArray(numOfMessages, 
                                       arrPtr);
                }

                return messages;
            }
        }
    }
}
