/*
 * Defines the COM contract for a downloader that holds a DownloadCollection, settings for an
 * optional progress window and its owning form, and overwrite behaviour. It exposes a Boolean
 * Download call plus read-only Downloading, Failed and Canceled status flags.
 */
using System;
using FENRATRA.Items;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace FENRATRA.Net
{
    [ComVisible(true)]
    [Guid("2FADCFF5-803F-4d31-9A5D-5308A3B27EF3")]
    public interface IDownloader
    {
        DownloadCollection Downloads { get; set; }
        Form ProgressOwner { get; set; }

        Boolean ShowProgress { get; set; }
        Boolean ProgressMinimizable { get; set; }
        String ProgressTitle { get; set; }
        String ProgressInstruction { get; set; }

        Boolean PromptOverwrite { get; set; }
        Boolean Overwrite { get; set; }

        Boolean Downloading { get; }

        Boolean Failed { get; }
        Boolean Canceled { get; }

        Boolean Download();
    }

    /// <summary>
    /// The events that COM clients of the Downloader receive.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("5E1B8C77-2A4F-4D0E-B6F1-93C2A7D4E815")]
    public interface IDownloaderEvents
    {
        /// <summary>
        /// The handler receives the whole DownloadCollection, not one download at a time.
        /// </summary>
        void FilesDownloaded(DownloadCollection downloads);
    }
}
