/*
 * COM-visible choice of balloon icon, valued 0 to 3 with None first.
 */
using System;
using System.Runtime.InteropServices;

namespace FENRATRA.UX
{
    [ComVisible(true)]
	[Guid("BB419537-A0E6-4378-820E-AE97CAB98E70")]
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
