/*
 * Carries a variable's name, old and new values and a relative change as four plain settable
 * properties with no logic.
 */
namespace XLRDataLib
{
    public class XLRVariableDelta
    {
        public XLRVariableDelta()
        { }

        public string VariableName
        {
            get;
            set;
        }

        public double RelativeDelta
        {
            get;
            set;
        }

        public double NewValue
        {
            get;
            set;
        }

        public double OldValue
        {
            get;
            set;
        }
    }
}
