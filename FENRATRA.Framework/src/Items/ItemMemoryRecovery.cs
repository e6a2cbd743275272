namespace FENRATRA.Items
{
    /// <summary>
    /// None is 0, so it is also the default value of this type.
    /// </summary>
    public enum ItemMemoryRecovery
    {
        /// <summary>
        /// Dont do anything, ItemPool will lose the item.
        /// </summary>
        None = 0
    }
}
