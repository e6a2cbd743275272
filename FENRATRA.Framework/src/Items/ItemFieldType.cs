using System;

namespace FENRATRA.Items
{
    /// <summary>
    /// Values are distinct powers of two, from 1 to 16; a new member would take 32.
    /// </summary>
    public enum ItemFieldType
    {
        /// <summary>
        /// Primary key field
        /// </summary>
        ItemID=1,
        AssocID=2,
        /// <summary>
        /// MUST have a corresponding method in item.
        /// </summary>
        Text=4,
        Number=8,
        DateTime=16,
    }
}
