/*
 * Loads the solution report named on the command line through XLRDataService and prints what it
 * reads: the header, the solver options, the iteration log, the variables and the equations, then
 * details for one iteration, and finally the infeasible equations and variables with their related
 * names. The report is created with CreateXSLPSolutionReport before LoadXLRFile, and
 * DestroyXSLPSolutionReport is called on both the load-failure path and the normal exit. The
 * largest-residual, shadow-price, slack, delta and active-bound lists are read only after the
 * static CurrentIteration has been set. The exit code is 2 for missing arguments, 1 when loading
 * fails and 0 otherwise.
 */
using System;
using System.Linq;

namespace XLRDataLib.Example
{
    /// <summary>
    /// The library's short example: loads a solution report and prints what XLRDataService reads from it.
    /// Usage: dotnet run --project example -- example/sample.xlr [iteration]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Without a report path there is nothing to load, so the usage line is printed before
            // any service object exists.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- REPORT.xlr [iteration]");
                return 2;
            }

            XLRDataService xlrData = new XLRDataService();
            xlrData.CreateXSLPSolutionReport();
            // A nonzero result from LoadXLRFile means the load failed, and strErr holds the
            // message printed below.
            if (xlrData.LoadXLRFile(args[0], out string strErr) != 0)
            {
                Console.WriteLine(strErr);
                xlrData.DestroyXSLPSolutionReport();
                return 1;
            }

            Console.WriteLine($"Model {xlrData.ModelName}, case {xlrData.CaseNumber} '{xlrData.CaseName}', run {xlrData.RunDateTime}, status {xlrData.SolutionStatus}");
            Console.WriteLine($"{xlrData.NumberOfVariables} variables, {xlrData.NumberOfEquations} equations");
            foreach (SolverOption option in xlrData.LpOptions)
                Console.WriteLine($"LP option   {option.Name} = {option.Value}");
            foreach (SolverOption option in xlrData.XslpOptions)
                Console.WriteLine($"XSLP option {option.Name} = {option.Value}");

            Console.WriteLine("Iteration log:");
            foreach (IterationDatum datum in xlrData.Iterations)
            {
                Console.WriteLine($"  {datum.Number}: var conv {datum.ValueVarConv}, res conv {datum.ValueResConv}, obj conv {datum.ValueObjConv}, objective {datum.ValueObjFunc}, "
                    + $"nonlinear ratio {datum.NonLinearRatio}, most infeasible '{datum.MostLInfeasEq}', total infeasibility {datum.TotalLInfeasVal}");
                // The stored messages are printed only for iterations marked as expanded.
                if (datum.IsExpanded)
                    Console.WriteLine(datum.Messages);
            }

            Console.WriteLine("Variables:");
            foreach (XLRVariable xlrVar in xlrData.XLRVariables)
                Console.WriteLine($"  {xlrVar.VariableName}: {xlrVar.XLRVariableType}, {xlrVar.TypeString}, {xlrVar.StatusString}, bounds [{xlrVar.LowerBoundString}, {xlrVar.UpperBoundString}]");
            Console.WriteLine("Equations:");
            foreach (XLREquation xlrEqn in xlrData.XLREquations)
                Console.WriteLine($"  {xlrEqn.EquationName}: {xlrEqn.XLREquationType}, {xlrEqn.NonLinearString}");

            // The optional second argument is taken as an iteration index; without it the last
            // index is used, so a report with 12 iterations gives index 11.
            XLRDataService.CurrentIteration = args.Length > 1 ? int.Parse(args[1]) : xlrData.XLRIterations.Length - 1;
            Console.WriteLine($"At iteration index {XLRDataService.CurrentIteration}:");
            // Each list is turned into "name value" pairs joined by commas on a single line.
            Console.WriteLine("  Largest residuals: " + string.Join(", ", xlrData.XLRLargestResidualEquations.Select(e => $"{e.EquationName} {e.IterationResidual}")));
            Console.WriteLine("  Largest shadow prices: " + string.Join(", ", xlrData.XLRLargestShadowPriceEquations.Select(e => $"{e.EquationName} {e.IterationShadowPrice}")));
            Console.WriteLine("  Largest feasibility slacks: " + string.Join(", ", xlrData.XLRLargestFeasibilitySlackEquations.Select(e => $"{e.EquationName} {e.IterationInfSlack}")));
            Console.WriteLine("  Largest deltas:");
            foreach (XLRVariableDelta delta in xlrData.XLRLargestDeltaVariables)
                Console.WriteLine($"    {delta.VariableName}: {delta.OldValue} -> {delta.NewValue}, relative {delta.RelativeDelta:G3}");
            Console.WriteLine("  Active bounds:");
            foreach (XLRVariable xlrVar in xlrData.XLRActiveBoundVariables)
                Console.WriteLine($"    {xlrVar.VariableName}: '{xlrVar.IterationActiveBoundString}' [{xlrVar.IterationLowerBoundString}, {xlrVar.IterationUpperBoundString}]");

            Console.WriteLine("Infeasible equations:");
            foreach (XLREquation xlrEqn in xlrData.XLRInfeasibleEquations)
            {
                // Related variables are found by testing every variable's VariableID against the
                // equation's RelatedVariableIDs, so the whole variable list is scanned once per
                // infeasible equation.
                var varNames = xlrData.XLRVariables.Where(v => xlrEqn.RelatedVariableIDs.Contains(v.VariableID)).Select(v => v.VariableName);
                Console.WriteLine($"  {xlrEqn.EquationName}: infeasibility {xlrEqn.Infeasibility}, value {xlrEqn.Value}, residual {xlrEqn.Residual}, variables {string.Join(" ", varNames)}");
            }
            Console.WriteLine("Infeasible variables:");
            foreach (XLRVariable xlrVar in xlrData.XLRInfeasibleVariables)
            {
                // Related equations are matched the same way, by testing each EquationID against
                // the variable's RelatedEquationIDs.
                var eqnNames = xlrData.XLREquations.Where(e => xlrVar.RelatedEquationIDs.Contains(e.EquationID)).Select(e => e.EquationName);
                Console.WriteLine($"  {xlrVar.VariableName}: value {xlrVar.Value}, equations {string.Join(" ", eqnNames)}");
            }

            // The report is released before the success exit, as on the load-failure path.
            xlrData.DestroyXSLPSolutionReport();
            return 0;
        }
    }
}
