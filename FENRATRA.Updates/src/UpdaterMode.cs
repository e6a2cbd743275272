/*
 * Selects normal or beta operation; Normal is zero, so the enum's default.
 */
namespace FENRATRA.Updates 
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("757FBC89-CD81-45e8-9199-6067E71D52A5")]
    public enum UpdaterMode
    {
        Normal = 0,
        Beta = 1
    }
}
