/*
 * Exposes two read-only strings, a file name and a formal name.
 */
namespace FENRATRA.Net
{
    public interface IDownloadable
    {
        string FileName { get; }
        string FormalName { get; }
    }
}
