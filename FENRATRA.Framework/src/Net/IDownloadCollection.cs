/*
 * COM-visible collection contract: downloads are added as objects or as URI and file pairs, and
 * read back by position.
 */
using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Net
{
    [ComVisible(true)]
    [Guid("680D7BAC-525B-4a9b-B866-F9FA0355B3D7")]
    public interface IDownloadCollection
    {
        void Add(Download dl);
        void Add(Uri uri, System.IO.FileInfo file);
        void Add(string uri, string file);
        Download this[int index] { get; }
    }
}
