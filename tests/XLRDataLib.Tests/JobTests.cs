/*
 * Loads the refinery.xlr fixture through XLRDataService and checks what the loader exposes: header
 * fields, solver options, the iteration log, variables and equations by category, diagnostics at
 * the current iteration, and the wrapper objects of the model collections. Each test gets its
 * service from Load. Load creates the solution report first, then reads the file, and asserts that
 * both calls return 0. Several tests set the static CurrentIteration before reading diagnostics,
 * so a test running alongside could change the iteration another test reads; the assembly
 * attribute below turns parallel runs off.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// XLRDataService.CurrentIteration is static: the tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XLRDataLib.Tests
{
    public class JobTests
    {
        /// <summary>
        /// RuleTests also calls this helper. nDiagnostics sets NumDiagnosticsToDisplay: J7 passes 2
        /// and gets two names in each largest-value list, while the default of 10 lets J8 receive
        /// three deltas.
        /// </summary>
        internal static XLRDataService Load(string strFile, int nDiagnostics = 10)
        {
            XLRDataService xlrData = new XLRDataService();
            xlrData.NumDiagnosticsToDisplay = nDiagnostics;
            Assert.Equal(0, xlrData.CreateXSLPSolutionReport());
            // The path is built from AppContext.BaseDirectory, so the fixture is found under a
            // data folder beside the test assembly whatever the working directory is. A successful
            // load leaves strErr null.
            Assert.Equal(0, xlrData.LoadXLRFile(Path.Combine(AppContext.BaseDirectory, "data", strFile), out string strErr));
            Assert.Null(strErr);
            return xlrData;
        }

        [Fact]
        public void J1_LoadFillsEveryCollectionAndCleanupEmptiesThem()
        {
            XLRDataService xlrData = Load("refinery.xlr");
            Assert.Equal(6, xlrData.XLRVariables.Length);
            Assert.Equal(8, xlrData.XLREquations.Length);
            // There are three XLRIterations but only two log entries in Iterations, so the model
            // data per iteration and the log are counted separately.
            Assert.Equal(3, xlrData.XLRIterations.Length);
            Assert.Equal(2, xlrData.Iterations.Length);
            Assert.Equal(2, xlrData.LpOptions.Length);

            // Cleanup clears the collections and resets ModelName to an empty string. The native
            // report is released only by DestroyXSLPSolutionReport, which returns 0 and zeroes
            // XSLPReportPtr.
            xlrData.Cleanup();
            Assert.Empty(xlrData.XLRVariables);
            Assert.Empty(xlrData.XLREquations);
            Assert.Empty(xlrData.XLRIterations);
            Assert.Empty(xlrData.LpOptions);
            Assert.Equal(string.Empty, xlrData.ModelName);
            Assert.Equal(0, xlrData.DestroyXSLPSolutionReport());
            Assert.Equal(IntPtr.Zero, xlrData.XSLPReportPtr);
        }

        [Fact]
        public void J1_AMissingOrMalformedFileGivesNonZeroAndTheMessage()
        {
            XLRDataService xlrData = new XLRDataService();
            xlrData.CreateXSLPSolutionReport();
            string strMissing = Path.Combine(Path.GetTempPath(), "no-such-report.xlr");
            // A load failure is reported as a non-zero return, with the message in strErr naming
            // the file that could not be opened.
            Assert.NotEqual(0, xlrData.LoadXLRFile(strMissing, out string strErr));
            Assert.Contains("no-such-report.xlr", strErr);

            string strBad = Path.GetTempFileName();
            // The first line parses. The second has "lots" where a number is expected, so the
            // error names the file, the line number and the bad token.
            File.WriteAllText(strBad, "VAR|PURCCRU|0|1000|1|1|0\nVAR|SELLPRM|0|lots|1|1|0\n");
            Assert.NotEqual(0, xlrData.LoadXLRFile(strBad, out strErr));
            Assert.Contains(strBad + ", line 2", strErr);
            Assert.Contains("'lots' is not a number", strErr);
            File.Delete(strBad);
            xlrData.DestroyXSLPSolutionReport();
        }

        [Fact]
        public void J2_ReportHeader()
        {
            XLRDataService xlrData = Load("refinery.xlr");
            Assert.Equal("REFINERY", xlrData.ModelName);
            Assert.Equal("7", xlrData.CaseNumber);
            Assert.Equal("Summer base", xlrData.CaseName);
            Assert.Equal("2026-06-01 10:15", xlrData.RunDateTime);
            Assert.Equal("Infeasible", xlrData.SolutionStatus);
            Assert.Equal(6, xlrData.NumberOfVariables);
            Assert.Equal(8, xlrData.NumberOfEquations);
        }

        [Fact]
        public void J3_SolverOptionsOfEachKind()
        {
            XLRDataService xlrData = Load("refinery.xlr");
            // LP and XSLP options are kept in separate lists, each in the order the file gives
            // them; the test compares them as Name=Value pairs.
            Assert.Equal(new[] { "FEASTOL=1e-6", "MAXITER=500" }, xlrData.LpOptions.Select(o => o.Name + "=" + o.Value));
            Assert.Equal(new[] { "XSLP_MAXITER=30", "XSLP_CASCADE=1" }, xlrData.XslpOptions.Select(o => o.Name + "=" + o.Value));
        }

        [Fact]
        public void J4_IterationLog()
        {
            XLRDataService xlrData = Load("refinery.xlr");
            // Log fields are kept as the strings written in the file, not parsed numbers.
            IterationDatum datum = xlrData.Iterations[0];
            Assert.Equal("1", datum.Number);
            Assert.Equal("2.0000E-02", datum.ValueVarConv);
            Assert.Equal("1.0000E-02", datum.ValueResConv);
            Assert.Equal("5.0000E-01", datum.ValueObjConv);
            Assert.Equal("-1.4000E+02", datum.ValueObjFunc);
            Assert.Equal("0.3", datum.NonLinearRatio);
            Assert.Equal("XSULDSL", datum.MostLInfeasEq);
            Assert.Equal("0.55", datum.TotalLInfeasVal);
            // Continuation lines of the iteration message are joined with "\n", and their leading
            // spaces are kept.
            Assert.Equal("     XSULDSL infeasible\n     step bound reduced\n     converging", datum.Messages);
            // IsExpanded is true only for the first log entry; the second entry and a newly
            // constructed IterationDatum both report false.
            Assert.True(datum.IsExpanded);
            Assert.False(xlrData.Iterations[1].IsExpanded);
            Assert.False(new IterationDatum().IsExpanded);

            // GetNumberOfIterations counts XLRIterations (3), not the log. GetIterationData takes
            // a zero-based index: index 2 returns the object stored at XLRIterations[2], whose
            // IterationID is 3.
            Assert.Equal(3, xlrData.GetNumberOfIterations());
            XLPIteration iter = xlrData.GetIterationData(2);
            Assert.Equal(3, iter.IterationID);
            Assert.Equal(-160, iter.ObjValue);
            Assert.Equal(2, iter.NumNLVariables);
            Assert.Equal(2, iter.NumNLEquations);
            Assert.False(iter.FeasStatus);
            // VarValues holds one value per VariableID in file order. Index 1 is SELLPRM's 310 and
            // index 3 is QSULDSL's 0.85, matching J9 and the last IterationData value in J5.
            Assert.Equal(new[] { 430, 310, 1, 0.85, 60, 800 }, iter.VarValues);
            Assert.Same(iter, xlrData.XLRIterations[2]);
        }

        [Fact]
        public void J5_VariablesByNameAndCategory()
        {
            XLRDataService xlrData = Load("refinery.xlr");
            // XLRVariables is sorted by name, while VariableID follows file order: QSULDSL is
            // fourth in the file and has ID 3. SCDUCRU belongs to none of the five category lists.
            Assert.Equal(new[] { "CCAPCDU", "PURCCRU", "QSULDSL", "SCDUCRU", "SELLPRM", "ZLIMFCC" }, xlrData.XLRVariables.Select(v => v.VariableName));
            Assert.Equal("PURCCRU", Assert.Single(xlrData.XLRPurchaseVariables).VariableName);
            Assert.Equal("SELLPRM", Assert.Single(xlrData.XLRSalesVariables).VariableName);
            Assert.Equal("CCAPCDU", Assert.Single(xlrData.XLRCapacityVariables).VariableName);
            Assert.Equal("QSULDSL", Assert.Single(xlrData.XLRQualityVariables).VariableName);
            Assert.Equal("ZLIMFCC", Assert.Single(xlrData.XLRProcessLimitVariables).VariableName);

            XLRVariable xlrVar = xlrData.FindVariable("QSULDSL");
            Assert.Equal(3, xlrVar.VariableID);
            Assert.Equal("Semi-continuous", xlrVar.TypeString);
            Assert.Equal("Independent", xlrVar.StatusString);
            // For a semi-continuous variable the bound strings carry an " S" suffix, and infinite
            // bounds print as -inf and +inf.
            Assert.Equal("-inf S", xlrVar.LowerBoundString);
            Assert.Equal("+inf S", xlrVar.UpperBoundString);
            Assert.Equal(-1.5, xlrVar.ShadowPrice);
            // IterationData has one entry per iteration, with IDs 1 to 3 in order.
            Assert.Equal(new[] { 0.5, 0.8, 0.85 }, xlrVar.IterationData.Select(d => d.Value));
            Assert.Equal(new[] { 1, 2, 3 }, xlrVar.IterationData.Select(d => d.IterationID));
            Assert.Equal("Binary", xlrData.FindVariable("CCAPCDU").TypeString);
        }

        [Fact]
        public void J6_EquationsByNameAndCategory()
        {
            XLRDataService xlrData = Load("refinery.xlr");
            // Equations are sorted by name as well. Each lands in exactly one category list, and
            // OBJFN falls through to the Other list.
            Assert.Equal(new[] { "CCAPCDU", "EBLDPRM", "GSPGPRM", "OBJFN", "RRECFCC", "UBALSTM", "VBALCRU", "XSULDSL" }, xlrData.XLREquations.Select(e => e.EquationName));
            Assert.Equal("VBALCRU", Assert.Single(xlrData.XLRMaterialBalanceEquations).EquationName);
            Assert.Equal("UBALSTM", Assert.Single(xlrData.XLRUtilityBalanceEquations).EquationName);
            Assert.Equal("CCAPCDU", Assert.Single(xlrData.XLRCapacityEquations).EquationName);
            Assert.Equal("EBLDPRM", Assert.Single(xlrData.XLREqualityEquations).EquationName);
            Assert.Equal("GSPGPRM", Assert.Single(xlrData.XLRControlEquations).EquationName);
            Assert.Equal("RRECFCC", Assert.Single(xlrData.XLRRecursionBalanceEquations).EquationName);
            Assert.Equal("XSULDSL", Assert.Single(xlrData.XLRSpecificationEquations).EquationName);
            Assert.Equal("OBJFN", Assert.Single(xlrData.XLROtherEquations).EquationName);

            XLREquation xlrEqn = xlrData.XLRSpecificationEquations[0];
            Assert.Equal(6, xlrEqn.EquationID);
            Assert.Equal(2, xlrEqn.ScaleValue);
            Assert.Equal("non-linear", xlrEqn.NonLinearString);
            Assert.Equal("linear", xlrData.XLROtherEquations[0].NonLinearString);
            Assert.Equal(3, xlrEqn.ShadowPrice);
            // InfeasSum is recorded per iteration. Its final value of 3.5 is the same
            // Infeasibility that J9 reports for XSULDSL.
            Assert.Equal(new[] { 0, -0.3, 3.5 }, xlrEqn.IterationData.Select(d => d.InfeasSum));
        }

        [Fact]
        public void J7_EquationDiagnosticsAtTheCurrentIteration()
        {
            XLRDataService xlrData = Load("refinery.xlr", 2);
            // The diagnostic properties are evaluated against whatever CurrentIteration holds when
            // they are read, so it must be set first. With NumDiagnosticsToDisplay set to 2, each
            // list holds two names.
            XLRDataService.CurrentIteration = 1;
            Assert.Equal(new[] { "XSULDSL", "EBLDPRM" }, xlrData.XLRLargestFeasibilitySlackEquations.Select(e => e.EquationName));
            Assert.Equal(new[] { "CCAPCDU", "GSPGPRM" }, xlrData.XLRLargestResidualEquations.Select(e => e.EquationName));
            Assert.Equal(new[] { "CCAPCDU", "XSULDSL" }, xlrData.XLRLargestShadowPriceEquations.Select(e => e.EquationName));

            XLRDataService.CurrentIteration = 0;
            // At iteration 0, only VBALCRU qualifies for the residual list.
            Assert.Equal("VBALCRU", Assert.Single(xlrData.XLRLargestResidualEquations).EquationName);
        }

        [Fact]
        public void J8_VariableDiagnosticsAtTheCurrentIteration()
        {
            XLRDataService xlrData = Load("refinery.xlr");
            XLRDataService.CurrentIteration = 1;
            // Deltas compare a variable's value at CurrentIteration with its value at the
            // iteration before. QSULDSL moves from 0.5 to 0.8 and heads the list.
            XLRVariableDelta[] deltas = xlrData.XLRLargestDeltaVariables;
            Assert.Equal(new[] { "QSULDSL", "ZLIMFCC", "PURCCRU" }, deltas.Select(d => d.VariableName));
            Assert.Equal(0.5, deltas[0].OldValue);
            Assert.Equal(0.8, deltas[0].NewValue);
            // RelativeDelta is a floating-point result, so it is compared to 12 decimal places
            // instead of exactly.
            Assert.Equal(0.2, deltas[0].RelativeDelta, 12);

            XLRVariable[] active = xlrData.XLRActiveBoundVariables;
            Assert.Equal(new[] { "QSULDSL", "SELLPRM", "ZLIMFCC" }, active.Select(v => v.VariableName));
            // SELLPRM is in the active-bound list although its bound string is empty. ZLIMFCC sits
            // on its upper step bound, with iteration bounds of 50 S and 60 S.
            Assert.Equal(new[] { "Step lower", "", "Step upper" }, active.Select(v => v.IterationActiveBoundString));
            Assert.Equal("50 S", active[2].IterationLowerBoundString);
            Assert.Equal("60 S", active[2].IterationUpperBoundString);

            XLRDataService.CurrentIteration = 0;
            // Iteration 0 has no earlier iteration to compare against, so the delta list is empty.
            Assert.Empty(xlrData.XLRLargestDeltaVariables);
        }

        [Fact]
        public void J9_InfeasibilityAnalysis()
        {
            XLRDataService xlrData = Load("refinery.xlr");
            XLREquation[] eqns = xlrData.XLRInfeasibleEquations;
            Assert.Equal(new[] { "XSULDSL", "GSPGPRM" }, eqns.Select(e => e.EquationName));
            Assert.Equal(3.5, eqns[0].Infeasibility);
            Assert.Equal(-2, eqns[1].Infeasibility);
            Assert.Equal(0.5, eqns[0].Residual);
            Assert.Equal(-0.1, eqns[0].Value);
            // RelatedVariableIDs holds VariableIDs in file order: 1 is SELLPRM and 3 is QSULDSL.
            Assert.Equal(new[] { 1, 3 }, eqns[0].RelatedVariableIDs);

            XLRVariable[] vars = xlrData.XLRInfeasibleVariables;
            Assert.Equal(new[] { "QSULDSL", "SELLPRM" }, vars.Select(v => v.VariableName));
            // QSULDSL's related equations are IDs 3 and 6, and ID 6 is XSULDSL. A variable with no
            // related equations, such as PURCCRU, gets null rather than an empty array.
            Assert.Equal(new[] { 3, 6 }, vars[0].RelatedEquationIDs);
            Assert.Equal(310, vars[1].Value);
            Assert.Null(xlrData.FindVariable("PURCCRU").RelatedEquationIDs);
        }

        [Fact]
        public void J10_DirectModelAccess()
        {
            XLRDataService xlrData = Load("refinery.xlr");
            // The collection interfaces list the model in file order, unlike the name-sorted
            // XLRVariables, so index 4 is ZLIMFCC with VariableID 4.
            XLPVarCollection varColl = xlrData.GetVariableCollectionIntf();
            int nVars = varColl.NumberOfVariables();
            Assert.Equal(6, nVars);
            varColl.VariableNames(nVars, out string[] arrNames);
            Assert.Equal(new[] { "PURCCRU", "SELLPRM", "CCAPCDU", "QSULDSL", "ZLIMFCC", "SCDUCRU" }, arrNames);

            XLPVariableWrapper xlpVar = varColl.RetrieveAllVariableObjects(nVars)[4];
            Assert.Equal("ZLIMFCC", xlpVar.Name);
            Assert.Equal(4, xlpVar.VariableID);
            Assert.Equal(100, xlpVar.UpperBnd);
            Assert.Equal(0, xlpVar.LowerTempBnd);
            xlpVar.Value = 12.5;
            xlpVar.LowerBnd = 1;
            xlpVar.UpperBnd = 90;
            xlpVar.LowerTempBnd = 2;
            xlpVar.Spec = 3;
            xlpVar.VarType = 2;
            xlpVar.Nonlinear = 1;
            Assert.Equal(new double[] { 12.5, 1, 90, 2, 3, 2, 1 }, new double[] { xlpVar.Value, xlpVar.LowerBnd, xlpVar.UpperBnd, xlpVar.LowerTempBnd, xlpVar.Spec, xlpVar.VarType, xlpVar.Nonlinear });
            // Writing 0 to VarType or Nonlinear leaves the values 2 and 1 set just before
            // unchanged; every other setter above takes the value it is given.
            xlpVar.VarType = 0;
            xlpVar.Nonlinear = 0;
            Assert.Equal(2, xlpVar.VarType);
            Assert.Equal(1, xlpVar.Nonlinear);

            XLPEqnCollection eqnColl = xlrData.GetEquationCollectionIntf();
            int nEqns = eqnColl.NumberOfEquations();
            eqnColl.EquationNames(nEqns, out string[] arrEqnNames);
            // Equation names also come in file order. Index 6 is XSULDSL with EquationID 6, and
            // its NonLinear of 1 matches the "non-linear" string in J6.
            Assert.Equal("XSULDSL", arrEqnNames[6]);
            XLPEquationWrapper xlpEqn = eqnColl.RetrieveAllEquationObjects(nEqns)[6];
            Assert.Equal("XSULDSL", xlpEqn.Name);
            Assert.Equal(6, xlpEqn.EquationID);
            Assert.Equal(2, xlpEqn.ScaleValue);
            Assert.Equal(1, xlpEqn.NonLinear);
        }
    }
}
