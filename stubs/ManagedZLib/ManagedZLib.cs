// Stand-in for ManagedZLib, the zlib wrapper the launcher extracts its .zlib databases with. No
// registry serves it; this replacement hands the inflating to the framework's DeflateStream, one
// zlib stream (2-byte header, deflate data, Adler-32 trailer) per file.
using System;
using System.IO;
using System.IO.Compression;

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
    public class Decompress
    {
        private readonly Counter counter;
        private DeflateStream inflater;

        public Decompress(Stream compressed)
        {
            counter = new Counter(compressed);
        }

        public ulong BytesIn { get { return (ulong)counter.Count; } }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (!ManagedZLib.Initialized) throw new ZLibException("ZLib is not initialized.", null);
            if (inflater == null)
            {
                // The two-byte zlib header: deflate method, and a check value divisible by 31.
                int cmf = counter.ReadByte(), flg = counter.ReadByte();
                if (cmf < 0 || flg < 0 || (cmf & 0x0F) != 8 || ((cmf << 8) | flg) % 31 != 0)
                    throw new ZLibException("Not a zlib stream.", null);
                inflater = new DeflateStream(counter, CompressionMode.Decompress, true);
            }
            try
            {
                return inflater.Read(buffer, offset, count);
            }
            catch (InvalidDataException ex)
            {
                throw new ZLibException("Corrupt zlib data.", ex);
            }
        }

        public void Close() { if (inflater != null) inflater.Dispose(); }

        /// <summary>Passes reads through and counts the bytes.</summary>
        private class Counter : Stream
        {
            private readonly Stream inner;
            public long Count;
            public Counter(Stream inner) { this.inner = inner; }
            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = inner.Read(buffer, offset, count);
                Count += read;
                return read;
            }
            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { return inner.Length; } }
            public override long Position { get { return inner.Position; } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
