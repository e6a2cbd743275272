namespace FENRATRA.Items
{
    /// <summary>
    /// Specifies what to do with a conflicting item when performing an Add()
    /// </summary>
    public enum MergeItems
    {
        /// <summary>
        /// Item1 is 0 and therefore the default; Item2 is 1 and Custom is 2.
        /// </summary>
        Item1 = 0,
        Item2,
        Custom
    }
}
