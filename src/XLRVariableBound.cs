namespace XLRDataLib
{
    /// <summary>
    /// Variable bound enum based on the way we categorize variable bounds
    /// Non-linear/non-linearized variable have only a step lower or step upper
    /// </summary>
    public enum XLRVariableBound
    {
        /// <summary>
        /// None is the value of an unassigned field of this type.
        /// </summary>
        None,
        Lower,
        StepLower,
        Upper,
        StepUpper,
        NotSet
    }
   
}
