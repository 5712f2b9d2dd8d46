/*
 * Managed wrappers over native variable, equation and collection handles in xlpxmps.dll, called
 * through cdecl P/Invoke. A collection is built from a handle and a name. Callers first ask it for
 * a count, then pass that count to RetrieveAll… to get one wrapper per returned pointer, with null
 * where a pointer is zero. Each element wrapper reads its name and index once at construction and
 * caches them, while the other properties call the native library on every access. Name lists
 * arrive as one byte buffer of zero-terminated strings, which convert2StringArrays splits apart.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Permissions;

namespace XLRDataLib
{
	/// <summary>
	/// xlpVariable class is based on XPRESS VARIABLE object 
	/// </summary>
	public class XLPVariableWrapper
	{
		private IntPtr xlpVariablePtr;
		private string varName;
		private int nIndex;

		/// <summary>
		/// Each extern binds to the export of the same name, passing the stored handle. Getters
		/// return values through out parameters, and the int results are not read by the callers
		/// here.
		/// </summary>
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarStatusSet(IntPtr pVar, short status);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarStatusGet(IntPtr pVar, out short status);

		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarValueSet(IntPtr pVar, Double value);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarValueGet(IntPtr pVar, out Double value);

		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarLowerBndSet(IntPtr pVar, Double value);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarLowerBndGet(IntPtr pVar, out Double value);

		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarUpperBndSet(IntPtr pVar, Double value);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarUpperBndGet(IntPtr pVar, out Double value);

		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarTypeSet(IntPtr pVar, int value);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarTypeGet(IntPtr pVar, out int value);

		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarNameGet(IntPtr pVar, byte[] name);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarIndexGet(IntPtr pVar, out int nIndex);

		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarTempLowerBndSet(IntPtr pVar, Double value);		
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarTempLowerBndGet(IntPtr pVar, out Double value);

		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarNonlinSet(IntPtr pVar, int value);		
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VarNonlinGet(IntPtr pVar, out int value);
		
		/// <summary>
		/// Caches the name and index immediately, so Name and VariableID never call native code
		/// again.
		/// </summary>
		public XLPVariableWrapper(IntPtr pVar)
		{
			xlpVariablePtr = pVar;
			VarNameGet();
			VarIndexGet(xlpVariablePtr, out nIndex);
		}

		public IntPtr Ptr
		{
			get{return xlpVariablePtr;}
		}
		
		/// <summary>
		/// Fills a 200-byte buffer, then copies bytes until the first zero, mapping each byte to
		/// the char with the same code. Example: bytes 'A','B',0 give "AB". Calling this again
		/// refreshes the cached Name.
		/// </summary>
		public string VarNameGet()
		{
			Byte[] cName = new Byte[200];
			
			VarNameGet(xlpVariablePtr, cName);
			
			StringBuilder sBldr1 = new StringBuilder(64);
			
			for( int i=0; i < 200; ++i )
			{
				char w = Convert.ToChar(cName[i]);
				if (w == '\0') break;
				sBldr1.Append(w);
			}
			varName = sBldr1.ToString();
			return varName;
		}

		/// <summary>
		/// No caching: each get and set crosses into native code, so repeated reads can differ if
		/// the native object changes.
		/// </summary>
		public Double Value
		{
			get{
				Double val;
				VarValueGet(xlpVariablePtr, out val);
				return val;
			}
			set{		VarValueSet(xlpVariablePtr,value); 		}
			
		}

		public Double LowerBnd
		{
			get{
				Double val;
				VarLowerBndGet(xlpVariablePtr, out val);
				return val;
			}
			set{	VarLowerBndSet(xlpVariablePtr,value);	}
		}
		
		public Double UpperBnd
		{
			get{
				Double val;
				VarUpperBndGet(xlpVariablePtr, out val);
				return val;
			}
			set{	VarUpperBndSet(xlpVariablePtr,value);	}
		}

		public Double LowerTempBnd
		{
			get{
				Double val;
				VarTempLowerBndGet(xlpVariablePtr, out val);
				return val;
			}
			set{	VarTempLowerBndSet(xlpVariablePtr,value);	}
		}
		
		/// <summary>
		/// Maps to the native VarStatus pair, passing the short value unchanged.
		/// </summary>
		public short Spec
		{
			get
			{
				short val;
				VarStatusGet(xlpVariablePtr, out val);
				return val;
			}
			set{	VarStatusSet(xlpVariablePtr,value);	}
		}

		public int VarType
		{
			get
			{
				int val;
				VarTypeGet(xlpVariablePtr, out val);
				return val;
			}
			// Values of zero or below are silently ignored, so the native type cannot be reset to
			// 0 through this property.
			set{	if (value > 0)
					VarTypeSet(xlpVariablePtr,value);	}
		}
		public string Name
		{
			get {	return varName;		}
		}
		public int VariableID
		{
			get	{	return nIndex;		}
		}
		public int Nonlinear
		{
			get
			{
				int val;
				VarNonlinGet(xlpVariablePtr, out val);
				return val;
			}
			// Same rule as VarType: only positive values reach the native setter.
			set {	if (value > 0)
						VarNonlinSet(xlpVariablePtr, value);	}
		}
	}

	/// <summary>
	/// xlpEquation class is based on XPRESS EQUATION object 
	/// </summary>
	public class XLPEquationWrapper
	{
		private IntPtr xlpEquationPtr;
        private string eqnName;
		private int nIndex;




		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int EqnNameGet(IntPtr pEqn, byte[] name);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int EqnIndexGet(IntPtr pEqn, out int nIndex);


		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int EqnScaleGet(IntPtr pEqn, out double dScale);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int EqnNonLinear(IntPtr pEqn, out int nNonLinear);
		

		
		/// <summary>
		/// Mirrors the variable wrapper: the name and index are read once and cached.
		/// </summary>
		public XLPEquationWrapper(IntPtr pEqn)
		{
			xlpEquationPtr = pEqn;
			EqnNameGet();
			EqnIndexGet(xlpEquationPtr, out nIndex);
		}
        public IntPtr Ptr
        {
            get { return xlpEquationPtr; }
        }
		/// <summary>
		/// Same 200-byte, stop-at-zero decoding as VarNameGet.
		/// </summary>
		public string EqnNameGet()
		{
			Byte[] cName = new Byte[200];
			EqnNameGet(xlpEquationPtr, cName);
			
			StringBuilder sBldr1 = new StringBuilder(64);
			
			for( int i=0; i < 200; ++i )
			{
				char w = Convert.ToChar(cName[i]);
				if (w == '\0') break;
				sBldr1.Append(w);
			}
			eqnName = sBldr1.ToString();
            return eqnName;
		}
        public string Name
        {
            get { return eqnName; }
        }
		public int EquationID
		{
			get	{	return nIndex;		}
		}
		/// <summary>
		/// Read only, and queried from native code on each access.
		/// </summary>
		public double ScaleValue
		{
			get 
			{
				double val;
				EqnScaleGet(xlpEquationPtr, out val);
				return val;
			}
		}
		public int NonLinear
		{
			get	
			{
                int val;
                EqnNonLinear(xlpEquationPtr, out val);
                return val;
            }
		}
	}

	/// <summary>
	/// xlpVarCollection class is based on COM VARIABLE collection
	/// </summary>
	public class XLPVarCollection 
	{
		private IntPtr xlpVarCollectionPtr;
		private string vcname;
		/// <summary>
		/// Bytes reserved per name when sizing the name buffer.
		/// </summary>
		const Int32 MaxConfigStrLength = 128;


		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int NumberOfVariables(IntPtr pVarCol1, out Int32 nVars);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int RetrieveAllVariableObjects(IntPtr pVarList, IntPtr[] objVariable);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int VariableNames(IntPtr pVarCol1, byte[] sVar);

		/// <summary>
		/// Only stores the handle and name, making no native call.
		/// </summary>
		public XLPVarCollection(IntPtr pPort, string varCollName)
		{
			xlpVarCollectionPtr = pPort;
			vcname = varCollName;
		}
		public IntPtr Ptr
		{
			get{return xlpVarCollectionPtr;}
		}
		public string Name
		{
			get{return vcname;}
		}
		/// <summary>
		/// Returns 0 if the native call leaves nVars untouched, because it is initialised first.
		/// </summary>
		public Int32 NumberOfVariables()
		{
			Int32 nVars=0;

			NumberOfVariables(xlpVarCollectionPtr, out nVars);
			return nVars;
		}
		/// <summary>
		/// nCount should come from NumberOfVariables, because the native call fills an array of
		/// exactly that length. Zero pointers become null entries, so callers must check each
		/// element.
		/// </summary>
		public XLPVariableWrapper[] RetrieveAllVariableObjects(Int32 nCount)
		{
			IntPtr[] objVariable = new IntPtr[nCount];
			XLPVariableWrapper[] objVariableWrappers = new XLPVariableWrapper[nCount];

			RetrieveAllVariableObjects(xlpVarCollectionPtr, objVariable);
			
			for (Int32 i=0; i < nCount ; i++)
			{
                if (objVariable[i] != IntPtr.Zero)
                    objVariableWrappers[i] = new XLPVariableWrapper(objVariable[i]);
                else
                    objVariableWrappers[i] = null;
			}
			return objVariableWrappers;
		}

		/// <summary>
		/// Allocates nVars × 128 bytes for the native call to fill with packed names, then splits
		/// them into nVars strings.
		/// </summary>
		public void VariableNames(Int32 nVars, out string[] varNames)
		{
			Byte[] cName = new Byte[nVars*MaxConfigStrLength];
			VariableNames(xlpVarCollectionPtr, cName);
			varNames = new string[nVars];
			convert2StringArrays( nVars, cName, varNames);
		}

		/// <summary>
		/// Splits back-to-back zero-terminated names. Example: numItems 2 with bytes "AB\0C\0"
		/// gives ["AB", "C"]. j marks where the next name starts.
		/// </summary>
		public void convert2StringArrays(Int32 numItems, Byte[] byteItems, string[] stringItems)
		{
			StringBuilder sBldr1 = new StringBuilder(MaxConfigStrLength);
			Int32 i=0;
			Int32 j=0;  // index into byteItems

			while (i < numItems)
			{
				for (Int32 k = j; k < (numItems*(MaxConfigStrLength+1)); k++ )
				{
					char w = Convert.ToChar(byteItems[k]);
					if (w == '\0')
					{
						// Skips past the terminator, so the next name starts right after it.
						j = k+1;
						break;
					}
					else
					{
						sBldr1.Append(w);
					}
				}
				// The builder is cleared after each name so characters do not carry over into the
				// next.
				stringItems[i] = sBldr1.ToString();
				int ssLen = sBldr1.Length;
				sBldr1.Remove(0,ssLen);
				i++;
			}
			return;
		}
	}

	/// <summary>
	/// XLPEqnCollection class is based on XPRESS EQUATION collection
	/// </summary>
	public class XLPEqnCollection 
	{
		private IntPtr xlpEqnCollectionPtr;
		private string ecname;
		const Int32 MaxConfigStrLength = 128;

		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int NumberOfEquations(IntPtr pEqnCol1, out Int32 nEqns);

		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
        private static extern int RetrieveAllEquationObjects(IntPtr pEqnList, IntPtr[] objEquation);
		[DllImport("xlpxmps.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int EquationNames(IntPtr pEqnCol1, byte[] sEqn);

		/// <summary>
		/// Same shape as XLPVarCollection, with equations in place of variables.
		/// </summary>
		public XLPEqnCollection(IntPtr pPort, string eqnCollName)
		{
			xlpEqnCollectionPtr = pPort;
			ecname = eqnCollName;
		}
		public IntPtr Ptr
		{
			get{return xlpEqnCollectionPtr;}
		}
		public string Name
		{
			get {return ecname;}
		}
		public Int32 NumberOfEquations()
		{
			Int32 nEqns=0;

			NumberOfEquations(xlpEqnCollectionPtr, out nEqns);
			return nEqns;
		}
        /// <summary>
        /// Same call order and null handling as RetrieveAllVariableObjects.
        /// </summary>
        public XLPEquationWrapper[] RetrieveAllEquationObjects(Int32 nCount)
        {
            IntPtr[] objEquation = new IntPtr[nCount];
            XLPEquationWrapper[] objEquationWrappers = new XLPEquationWrapper[nCount];

            RetrieveAllEquationObjects(xlpEqnCollectionPtr, objEquation);

            for (Int32 i = 0; i < nCount; i++)
            {
                if (objEquation[i] != IntPtr.Zero)
                    objEquationWrappers[i] = new XLPEquationWrapper(objEquation[i]);
                else
                    objEquationWrappers[i] = null;
            }
            return objEquationWrappers;
        }

		/// <summary>
		/// Buffer sizing and splitting match VariableNames.
		/// </summary>
		public void EquationNames(Int32 nEqns, out string[] eqnNames)
		{
			Byte[] cName = new Byte[nEqns*MaxConfigStrLength];
			EquationNames(xlpEqnCollectionPtr, cName);
			eqnNames = new string[nEqns];
			convert2StringArrays( nEqns, cName, eqnNames);
		}

		/// <summary>
		/// Same splitting logic as XLPVarCollection.convert2StringArrays.
		/// </summary>
		public void convert2StringArrays(Int32 numItems, Byte[] byteItems, string[] stringItems)
		{
			StringBuilder sBldr1 = new StringBuilder(MaxConfigStrLength);
			Int32 i=0;
			Int32 j=0;  // index into byteItems

			while (i < numItems)
			{
				for (Int32 k = j; k < (numItems*(MaxConfigStrLength+1)); k++ )
				{
					char w = Convert.ToChar(byteItems[k]);
					if (w == '\0')
					{
						j = k+1;
						break;
					}
					else
					{
						sBldr1.Append(w);
					}
				}
				stringItems[i] = sBldr1.ToString();
				int ssLen = sBldr1.Length;
				sBldr1.Remove(0,ssLen);
				i++;
			}
			return;
		}
	}
}
