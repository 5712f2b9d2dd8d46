namespace XLRDataLib
{
    /// <summary>
    /// A single solver option name-value pair
    /// </summary>
    public class SolverOption
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SolverOption() { }
        /// <summary>
        /// Sets/gets the option name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Sets/gets the option value
        /// </summary>
        public string Value { get; set; }
    }
}
