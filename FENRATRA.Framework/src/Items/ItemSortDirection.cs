namespace FENRATRA.Items
{
    /// <summary>
    /// ASC is 0, so an unset direction sorts ascending.
    /// </summary>
    public enum ItemSortDirection
    {
        /// <summary>
        /// Sort by A-Z
        /// </summary>
        ASC,
        /// <summary>
        /// Sort by Z-A
        /// </summary>
        DESC
    }
}
