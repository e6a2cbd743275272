// Stand-in for ManagedZLib, the zlib wrapper the launcher extracts its .zlib databases with. No
// registry serves it; this replacement hands the inflating to SharpZipLib's InflaterInputStream,
// which checks a zlib stream's header, its end and its Adler-32 trailer, one stream per file.
using System;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ManagedZLib
{
    public static class ManagedZLib
    {
        internal static bool Initialized;

        public static void Initialize() { Initialized = true; }

        public static void Terminate() { Initialized = false; }
    }

    public class ZLibException : Exception
    {
        public ZLibException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>Inflates a zlib stream; BytesIn counts the compressed bytes consumed so far.</summary>
    public class Decompress : InflaterInputStream
    {
        public Decompress(Stream compressed) : base(compressed)
        {
            IsStreamOwner = false;
        }

        public ulong BytesIn { get { return (ulong)inf.TotalIn; } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!ManagedZLib.Initialized) throw new ZLibException("ZLib is not initialized.", null);
            try
            {
                return base.Read(buffer, offset, count);
            }
            catch (SharpZipBaseException ex)
            {
                throw new ZLibException("Corrupt zlib data: " + ex.Message, ex);
            }
        }
    }
}
