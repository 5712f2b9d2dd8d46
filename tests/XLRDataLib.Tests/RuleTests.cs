/*
 * Checks the classification and formatting rules one table row at a time. Variable categories come
 * from name prefixes, equation categories from prefix and name length, and type and status codes
 * from their display strings. Active bounds and iteration bounds are read from the bounds.xlr
 * fixture at iteration 0. Category and string rows build bare objects and call the rule directly.
 * Bound rows load the fixture through JobTests.Load and set the static CurrentIteration, which is
 * why the assembly turns parallel test runs off.
 */
using Xunit;

namespace XLRDataLib.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// The rows show which prefixes lead where: PURC, BUY and SUP mean purchase, SEL and SELL
        /// mean sales, CAP after one letter means capacity, Q means quality and Z means process
        /// limit. QVBL and QWBL go to Other in either letter case, even though they start with Q.
        /// </summary>
        [Theory]
        [InlineData("PURCCRU", XLRVariableType.Purchase)]
        [InlineData("ABUYNAP", XLRVariableType.Purchase)]
        [InlineData("ASUPGAS", XLRVariableType.Purchase)]
        [InlineData("SELLPRM", XLRVariableType.Sales)]
        [InlineData("SELREG", XLRVariableType.Sales)]
        [InlineData("ASELLPG", XLRVariableType.Sales)]
        [InlineData("CCAPCDU", XLRVariableType.Capacities)]
        [InlineData("BCAPFCC", XLRVariableType.Capacities)]
        [InlineData("QSULDSL", XLRVariableType.Qualities)]
        [InlineData("QVBLPRM", XLRVariableType.Other)]
        [InlineData("QWBLPRM", XLRVariableType.Other)]
        [InlineData("QvblPRM", XLRVariableType.Other)]
        [InlineData("QwblPRM", XLRVariableType.Other)]
        [InlineData("ZFCCMAX", XLRVariableType.ProcessLimit)]
        [InlineData("ZLIMCDU", XLRVariableType.ProcessLimit)]
        [InlineData("SCDUCRU", XLRVariableType.Other)]
        public void VariableCategoryComesFromTheNamePrefix(string strName, XLRVariableType expected)
        {
            XLRVariable xlrVar = new XLRVariable();
            xlrVar.VariableName = strName;

            // The category is set only once the name has been assigned, when this call is made.
            xlrVar.DetermineXLRVarType();

            Assert.Equal(expected, xlrVar.XLRVariableType);
        }

        /// <summary>
        /// Name length matters here. EBLDPRM, with 7 characters, is Equality, while EBLDPR (6) and
        /// EBLDPRMABC (10) are Other. The Specification rows use names of 8 and 9 characters.
        /// </summary>
        [Theory]
        [InlineData("VBALCRU", XLREquationType.MaterialBalance)]
        [InlineData("WBALNAP", XLREquationType.MaterialBalance)]
        [InlineData("UBALSTM", XLREquationType.UtilityBalance)]
        [InlineData("BCAPFCC", XLREquationType.Capacity)]
        [InlineData("CCAPCDU", XLREquationType.Capacity)]
        [InlineData("EBLDPRM", XLREquationType.Equality)]
        [InlineData("GSPGPRM", XLREquationType.Control)]
        [InlineData("LSULDSL", XLREquationType.Control)]
        [InlineData("RRECFCC", XLREquationType.RecursionBalance)]
        [InlineData("XSULDSLA", XLREquationType.SpecificationEquation)]
        [InlineData("NRONPRMAB", XLREquationType.SpecificationEquation)]
        [InlineData("EBLDPR", XLREquationType.Other)]
        [InlineData("EBLDPRMABC", XLREquationType.Other)]
        [InlineData("OBJFN", XLREquationType.Other)]
        public void EquationCategoryComesFromThePrefixAndLength(string strName, XLREquationType expected)
        {
            XLREquation xlrEqn = new XLREquation();
            xlrEqn.EquationName = strName;

            xlrEqn.DetermineXLREquType();

            Assert.Equal(expected, xlrEqn.XLREquationType);
        }

        [Theory]
        [InlineData(1, "Continuous")]
        [InlineData(2, "Binary")]
        [InlineData(3, "Integer")]
        [InlineData(4, "Semi-continuous")]
        public void TypeStringNamesTheTypeCode(int nType, string expected)
        {
            XLRVariable xlrVar = new XLRVariable();
            xlrVar.Type = nType;

            Assert.Equal(expected, xlrVar.TypeString);
        }

        [Theory]
        [InlineData(1, "Optimal")]
        [InlineData(3, "Constant")]
        [InlineData(203, "Independent")]
        [InlineData(0, "Calculate")]
        public void StatusStringNamesTheStatusCode(short nStatus, string expected)
        {
            XLRVariable xlrVar = new XLRVariable();
            xlrVar.Status = nStatus;

            Assert.Equal(expected, xlrVar.StatusString);
        }
        [Theory]
        [InlineData("FIXPOS", XLRVariableBound.Upper)]
        [InlineData("FIXNEG", XLRVariableBound.Lower)]
        [InlineData("QFIXED", XLRVariableBound.NotSet)]
        [InlineData("ATZERO", XLRVariableBound.NotSet)]
        [InlineData("ATLOW", XLRVariableBound.Lower)]
        [InlineData("ATUP", XLRVariableBound.Upper)]
        [InlineData("STEPLO", XLRVariableBound.StepLower)]
        [InlineData("STEPUP", XLRVariableBound.StepUpper)]
        [InlineData("STEPATLOW", XLRVariableBound.Lower)]
        [InlineData("MIDDLE", XLRVariableBound.None)]
        [InlineData("NOSP", XLRVariableBound.NotSet)]
        public void ActiveBoundFollowsTheBoundsValueAndShadowPrice(string strName, XLRVariableBound expected)
        {
            // Each row reloads the fixture and picks one variable by name. STEPATLOW reports Lower
            // rather than StepLower, and MIDDLE reports None, which is different from NotSet.
            XLRDataService xlrData = JobTests.Load("bounds.xlr");
            XLRDataService.CurrentIteration = 0;

            Assert.Equal(expected, xlrData.FindVariable(strName).IterationActiveBound);
        }

        [Theory]
        [InlineData("STEPLO", 40, 45, "0 S", "100 S")]
        [InlineData("STEPUP", 35, 40, "0 S", "100 S")]
        [InlineData("NOSP", 38, 45, "38 S", "100 S")]
        [InlineData("MIDDLE", 0, 100, "0", "100")]
        public void IterationBoundsFollowTheStepBoundAndShadowPrice(string strName, double dLower, double dUpper, string strLower, string strUpper)
        {
            XLRDataService xlrData = JobTests.Load("bounds.xlr");
            XLRDataService.CurrentIteration = 0;
            XLRVariable xlrVar = xlrData.FindVariable(strName);

            // Step bounds narrow the iteration bounds (STEPLO becomes 40 to 45), while the model
            // bound strings stay at 0 S and 100 S. MIDDLE's strings carry no S suffix.
            Assert.Equal(dLower, xlrVar.IterationLowerBound);
            Assert.Equal(dUpper, xlrVar.IterationUpperBound);
            Assert.Equal(strLower, xlrVar.LowerBoundString);
            Assert.Equal(strUpper, xlrVar.UpperBoundString);
        }

        [Fact]
        public void GetIterationDataOutOfRangeIsNull()
        {
            // GetIterationData returns null rather than throwing: on a service with nothing
            // loaded, and for indexes -1 and 3 when there are three iterations.
            Assert.Null(new XLRDataService().GetIterationData(0));
            XLRDataService xlrData = JobTests.Load("refinery.xlr");
            Assert.Null(xlrData.GetIterationData(-1));
            Assert.Null(xlrData.GetIterationData(3));
        }
    }
}
