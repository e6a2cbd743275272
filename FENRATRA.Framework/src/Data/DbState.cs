using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Data
{
    /// <summary>
    /// Flag values let states combine, for example Open | Fetching = 9. Closed is 0, so test it
    /// with equality: HasFlag(DbState.Closed) is true for every value.
    /// </summary>
    [ComVisible(true)]
    [Guid("EFB58B58-3BD4-4dd0-85FB-8D7277AE816C")]
    [Flags]
    public enum DbState : int
    {
        /// <summary>
        /// The connection is closed.
        /// </summary>
        Closed = 0,
        /// <summary>
        /// The connection is open.
        /// </summary>
        Open = 1,
        /// <summary>
        /// The connection object is connecting to the data source.
        /// </summary>
        Connecting = 2,
        /// <summary>
        /// The connection object is executing a command. (This value is reserved for future versions of the product.)
        /// </summary>
        Executing = 4,
        /// <summary>
        /// The connection object is retrieving data. (This value is reserved for future versions of the product.)
        /// </summary>
        Fetching = 8,
        /// <summary>
        /// The connection to the data source is broken. (This value is reserved for future versions of the product.)
        /// This can occur only after the connection has been opened;
        /// a connection in this state may be closed and then re-opened.
        /// </summary>
        Broken = 16
    }
}
