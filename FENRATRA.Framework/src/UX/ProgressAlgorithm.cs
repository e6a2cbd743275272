using System;
using System.Runtime.InteropServices;

namespace FENRATRA.UX
{
    /// <summary>
    /// Instant is 0, so an unset algorithm jumps straight to the new position.
    /// </summary>
    [ComVisible(true)]
    [Guid("00604B16-2DB3-443c-8802-D1B20D50E4F5")]
    public enum ProgressAlgorithm
    {
        /// <summary>
        /// Quickly moves to a new new position at normal speed.
        /// </summary>
        Instant,
        /// <summary>
        /// Gradually averages the change from the old position to the new one
        /// </summary>
        GradualAverage
    }
}
