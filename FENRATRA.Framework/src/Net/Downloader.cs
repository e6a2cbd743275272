using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using FENRATRA.Utils;

namespace FENRATRA.Net {
    /// <summary>
    /// A single file to download.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A303B7D7-1C6D-4a88-A293-92EDE0603C3F")]
    public class Download {
        #region Fields
        private Uri url;
        private FileInfo destination;
        private uint fileSize = 0;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Download"/> class.
        /// </summary>
        public Download() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Download"/> class.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="destination">The destination.</param>
        public Download(string url, string destination) : this(new Uri(url), new FileInfo(destination)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Download"/> class.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="destination">The destination.</param>
        public Download(string url, FileInfo destination) : this(new Uri(url), destination) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Download"/> class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="destination">The destination.</param>
        public Download(Uri uri, string destination) : this(uri, new FileInfo(destination)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Download"/> class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="destination">The destination.</param>
        public Download(Uri uri, FileInfo destination) {
            this.url = uri;
            this.destination = destination;
        }

        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        /// <value>The URI.</value>
        public Uri Uri {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>The destination.</value>
        public FileInfo Destination {
            get { return destination; }
            set { destination = value; }
        }

        /// <summary>
        /// Gets the size of the file.
        /// </summary>
        /// <value>The size of the file.</value>
        public uint FileSize {
            get {
                // Zero doubles as "not yet loaded", so a file that really is empty is measured
                // again on every read.
                if (fileSize == 0)
                    LoadFileSize();
                return fileSize;
            }
        }

        /// <summary>
        /// Refreshes the file size.
        /// </summary>
        public void Refresh() {
            LoadFileSize();
        }

        /// <summary>
        /// Returns the name of the destination file.
        /// </summary>
        public override string ToString() {
            return Destination.Name;
        }

        /// <summary>
        /// Loads the size of the file by using a webrequest.
        /// </summary>
        protected void LoadFileSize() {
            // The reported size is cast to uint, so files of 4 GB or more wrap around, and a
            // negative result (unknown length) becomes a very large value.
            fileSize = (uint)url.GetFileSize();
        }
    }

    /// <summary>
    /// A collection of downloads.
    /// </summary>
    [Guid("DB257169-2D7A-4f2a-84BD-37226AC90657")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IDownloadCollection))]
    public class DownloadCollection : List<Download>, IDownloadCollection {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadCollection"/> class.
        /// </summary>
        #region Constructors
        public DownloadCollection() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadCollection"/> class.
        /// </summary>
        /// <param name="tag">The tag.</param>
        public DownloadCollection(object tag) {
            this.tag = tag;
        }
        #endregion

        /// <summary>
        /// Adds the specified download.
        /// </summary>
        /// <param name="dl">The download.</param>
        #region Add()
        public void Add(Download dl) {
            base.Add(dl);
        }

        /// <summary>
        /// Adds the specified URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="file">The file.</param>
        public void Add(Uri uri, FileInfo file) {
            base.Add(new Download(uri, file));
        }

        /// <summary>
        /// Adds the specified URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="file">The file.</param>
        public void Add(string uri, string file) {
            base.Add(new Download(uri, file));
        }
        #endregion

        #region this[int index]
        /// <summary>
        /// This indexer hides the List indexer and is read-only through this type, but a reference
        /// typed as List&lt;Download&gt; can still set items.
        /// </summary>
        new public Download this[int index] {
            get { return base[index]; }
        }
        #endregion

        #region Tag
        public object Tag {
            get { return tag; }
            set { tag = value; }
        }

        private object tag;
        #endregion
    }

    /// <summary>
    /// Downloads a collection of files using multiple threads.
    /// </summary>
    [Guid("738BF793-0180-4046-8140-9FA9ACC76EAA")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IDownloader))]
    [ComSourceInterfaces(typeof(IDownloaderEvents))]
    public class Downloader : IDownloader {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Downloader"/> class.
        /// </summary>
        public Downloader() {
            // The downloader subscribes to its own completion event so that raising it ends the
            // wait loop in Download.
            FilesDownloaded += new FilesDownloadedEventHandler(OnDownloaded);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Downloader"/> class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="destination">The destination.</param>
        public Downloader(string uri, string destination) : this() {
            downloads.Add(uri, destination);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Downloader"/> class.
        /// </summary>
        /// <param name="baseURL">The base URL.</param>
        public Downloader(string baseURL) : this()
        {
        	this.baseURL = baseURL;
        }
        #endregion

        #region Download
        private DownloadCollection downloads = new DownloadCollection();
        private bool showProgress = true;
        private bool progressMinimizable = true;
        private string progressTitle = string.Empty;
        private string progressInstruction = string.Empty;
        private bool overwrite = false;
        private bool promptOverwrite = true;
        private bool downloading = false;
        private bool discovered = false;
        private bool failed = false;
        private bool deleteOnFailed = true;
        private uint total = 0;
        private uint done = 0;
        private int currentThreads = 0;
        private int startedThreads = 0;
        private Dictionary<Download, int> retryCounts;

        protected string baseURL;

        /// <summary>
        /// Downloads all files.
        /// </summary>
        public bool Download()
        {
        	return Download(null);
        }

        /// <summary>
        /// Downloads all files, tagging the collection with the specified tag.
        /// </summary>
        public bool Download(object tag)
        {
        	downloads.Tag = tag;
        	// A downloader used before starts its jobs, threads, byte counts, retries and outcome
        	// afresh.
        	current = -1;
        	startedThreads = 0;
        	total = done = 0;
        	retryCounts = null;
        	failed = canceled = discovered = false;

            if (downloads.Count == 0)
            {
            	return false;
            }

            // Sizes are measured on a background thread while the user answers the overwrite
            // prompt, so total grows over time and the progress bar stays in marquee mode until
            // discovered is set.
            Thread discoveryRunner = new Thread(new ThreadStart(discoverer));
            discoveryRunner.IsBackground = true;
            discoveryRunner.Start();

            // The prompt runs concurrently with the discoverer, so the subtractions it makes from
            // total can run before the matching sizes were added; total is a uint and can wrap
            // below zero in that window.
            if (!Prompt())
            {
            	return false;
            }

            downloading = true;
            // Only one thread starts here; further threads are added from OnTick when throughput
            // exceeds the threshold, so without the progress dialog at most one thread ever runs.
            StartDownloader();

            if (showProgress)
            {
                progress = new FENRATRA.UX.ProgressDialog(progressTitle, progressInstruction);
                progress.Minimizable = progressMinimizable;
                progress.Owner = progressOwner;
                
                progress.Tick +=new EventHandler<FENRATRA.UX.ProgressDialog.TickEventArgs>(OnTick);
                FENRATRA.UX.PromptResult result = progress.Show();
                // AutoClosed distinguishes the dialog closing on completion from the user pressing
                // Cancel; setting failed makes running threads stop reading and delete their
                // partial file.
                if (!progress.AutoClosed && result.StandardButton == FENRATRA.UX.PromptStandardButton.Cancel)
                {
                    failed = true;
                    canceled = true;
                }
            }

            // The call blocks until the last worker clears downloading, polling every 100 ms; when
            // called on the UI thread without the dialog the form stops painting meanwhile.
            while (downloading)
            {
            	System.Threading.Thread.Sleep(100);
            }
            return !failed;
        }

        private bool Prompt()
        {
            if (!overwrite && promptOverwrite)
            {
            	// dls starts as a copy of every download; entries the user declines are removed
            	// from it, and it replaces downloads at the end.
            	DownloadCollection dls = new DownloadCollection(downloads.Tag);
                int existingFiles = 0;

            	for (int i = 0; i < downloads.Count; i++)
            	{
            		if (downloads[i].Destination.Exists)
            		{
            			existingFiles++;
            		}
                    dls.Add(downloads[i]);
            	}

                if (existingFiles > 0)
                {
                    IntPtr hWnd = IntPtr.Zero;
                    if (progressOwner != null)
                    {
                        // The owner handle is fetched through Invoke when needed because the
                        // prompt may be shown from a thread other than the form's.
                        hWnd = GetHandle(progressOwner);
                    }

                    FENRATRA.UX.Prompt prompt = new FENRATRA.UX.Prompt("Overwrite", "Do you want to overwrite " + downloads[0].Destination.Name + "?", hWnd);
                    prompt.MainIcon = FENRATRA.UX.PromptStandardIcon.Warning;
                    prompt.ShowCancel = true;
                    prompt.UseCommandLinks = false;

                    // The "for all" checkbox only appears when more than one existing file was
                    // found.
                    if (existingFiles > 1)
                    {
                        prompt.ShowCheckbox = true;
                        prompt.CheckboxText = "Do this for all current items (" + existingFiles + " found)";
                    }

                    prompt.Buttons.Add(new FENRATRA.UX.PromptButton("yes", "Yes"));
                    prompt.Buttons.Add(new FENRATRA.UX.PromptButton("no", "No"));
                    for (int i = 0; i < downloads.Count; i++)
                    {
                        if (downloads[i].Destination.Exists)
                        {
                            FENRATRA.UX.PromptResult result = null;

                            // Once the user ticks "for all" with "yes", Overwrite is true and
                            // later existing files are deleted without asking.
                            if (!Overwrite)
                            {
                                // The first existing file already has its name set in the
                                // constructor text; the name shown comes from downloads[0] even
                                // when that entry does not exist yet.
                                if (i != 0)
                                    prompt.Instruction = "Do you want to overwrite " + downloads[i].Destination.Name + "?";
                                prompt.CheckboxText = "Do this for all current items (" + (existingFiles--) + " found)";

                                result = prompt.Show();

                                // Cancel
                                if (result.StandardButton == FENRATRA.UX.PromptStandardButton.Cancel)
                                {
                                    failed = true;
                                    return false;
                                }

                                if (result.CheckboxChecked)
                                {
                                    if (result.CustomButtonClicked == "yes")
                                    {
                                        overwrite = true;
                                    }
                                    else
                                    {
                                        // Choosing "no" for all drops this and every later
                                        // existing file, and their sizes.
                                        for (int x = i; x < downloads.Count; x++)
                                        {
                                            if (downloads[x].Destination.Exists)
                                            {
                                                total -= downloads[x].FileSize;
                                                dls.Remove(downloads[x]);
                                            }
                                        }
                                        break;
                                    }
                                }
                                else if (result.CustomButtonClicked == "no")
                                {
                                    total -= downloads[i].FileSize;
                                    dls.Remove(downloads[i]);
                                }
                            }

                            try
                            {
                            	// Files to overwrite are deleted now, before any download starts,
                            	// so cancelling later still leaves them deleted.
                            	if (Overwrite || (result != null && result.CustomButtonClicked == "yes"))
                            	{
                            		downloads[i].Destination.Delete();
                            	}
                            }
                            catch (Exception)
                            {
                            	// A failed delete aborts the whole run without setting failed, so
                            	// Download returns false while Failed stays false.
                            	return false;
                            }
                        }
                    }

                    downloads = dls;
                    prompt.Dispose();
                }
            }
            return true;
        }

        private void StartDownloader()
        {
            lock (jobLock)
            {
                // Threads are capped by the number ever started, not the number running, so a
                // finished thread is never replaced.
                if (startedThreads < maxThreads && current < downloads.Count)
                {
                    currentThreads++;
                    startedThreads++;
                    Thread downloaderThread = new Thread(new ThreadStart(downloader));
                    downloaderThread.IsBackground = true;
                    downloaderThread.Start();
                }
            }
        }

        /// <summary>
        /// Called by the progress dialog on its timer; it both feeds the display and decides
        /// whether to add threads.
        /// </summary>
        private void OnTick(object sender, FENRATRA.UX.ProgressDialog.TickEventArgs args)
        {
            if (discovered)
            {
            	args.Marquee = false;
                args.Total = total;
            }
            args.Done = done;

            if (!downloading || failed)
            {
                // Making Total equal Done lets the dialog show completion (or stop) once work
                // ends.
                args.Total = args.Done;
                args.Marquee = false;
            }
            else
            {
                // IPS is compared to the threshold, 128 KiB per tick by default; a faster transfer
                // gets another thread up to maxThreads.
                if (args.IPS >= threadThreshold && currentThreads < maxThreads)
                {
                    StartDownloader();
                }
            }
        }
        #endregion

        #region Downloads
        /// <summary>
        /// Gets or sets the downloads.
        /// </summary>
        public DownloadCollection Downloads
        {
            get
            {
                if (downloading)
                {
                    throw new InvalidOperationException("You can not modify the downloads while they're being downloaded.");
                }
                return downloads;
            }
            set
            {
                if (downloading)
                {
                    throw new InvalidOperationException("You can not modify the downloads while they're being downloaded.");
                }
                downloads = value;
            }
        }
        #endregion

        #region Progress
        private FENRATRA.UX.ProgressDialog progress;
        private Form progressOwner;
        /// <summary>
        /// Gets or sets the progress owner.
        /// </summary>
        /// <value>The progress owner.</value>
        public Form ProgressOwner {
            get { return progressOwner; }
            set { progressOwner = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a progress dialog is shown.
        /// </summary>
        public bool ShowProgress
        {
            get { return showProgress; }
            set { showProgress = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the progress dialog can be minimized.
        /// </summary>
        public bool ProgressMinimizable
        {
            get { return progressMinimizable; }
            set { progressMinimizable = value; }
        }

        /// <summary>
        /// Gets or sets the title of the progress dialog.
        /// </summary>
        public string ProgressTitle
        {
            get { return progressTitle; }
            set { progressTitle = value; }
        }

        /// <summary>
        /// Gets or sets the instruction of the progress dialog.
        /// </summary>
        public string ProgressInstruction
        {
            get { return progressInstruction; }
            set { progressInstruction = value; }
        }
        #endregion

        #region Overwrite
        /// <summary>
        /// Gets or sets a value indicating whether existing files are overwritten.
        /// </summary>
        public bool Overwrite {
            get { return overwrite; }
            set { overwrite = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user is asked before overwriting existing files.
        /// </summary>
        public bool PromptOverwrite
        {
            get { return promptOverwrite; }
            set { promptOverwrite = value; }
        }
        #endregion

        #region Threads
        private int current = -1;
        private int maxThreads = 2;
        private uint threadThreshold = 131072; // 128 Kb

        /// <summary>
        /// Gets or sets the maximum number of download threads.
        /// </summary>
        public int Threads {
            get { return maxThreads; }
            set { maxThreads = value; }
        }

        /// <summary>
        /// Gets or sets the speed above which another download thread is started.
        /// </summary>
        public uint ThreadedThreshold {
            get { return threadThreshold; }
            set { threadThreshold = value; }
        }
        #endregion

        #region Retries
        private object retryLock = new object();
        private int retries = 2;

        /// <summary>
        /// Gets or sets the number of retries.
        /// </summary>
        public int Retries {
            get { return retries; }
            set { retries = value; }
        }

        private bool retryDiscover = true;
        /// <summary>
        /// Gets or sets a value indicating whether retrieving the file sizes is retried.
        /// </summary>
        public bool RetryDiscovery {
            get { return retryDiscover; }
            set { retryDiscover = value; }
        }

        private bool retryDownload = true;
        /// <summary>
        /// Gets or sets a value indicating whether failed downloads are retried.
        /// </summary>
        public bool RetryDownloading {
            get { return retryDownload; }
            set { retryDownload = value; }
        }
        #endregion

        #region Locks
        private object jobLock = new object();
        private object valLock = new object();
        private object tLock = new object();
        #endregion

        #region State
        /// <summary>
        /// Gets a value indicating whether files are being downloaded.
        /// </summary>
        public bool Downloading
        {
            get { return downloading; }
        }

        /// <summary>
        /// Gets a value indicating whether the download failed.
        /// </summary>
        public bool Failed
        {
            get { return failed; }
        }

        private bool canceled = false;
        /// <summary>
        /// Gets a value indicating whether the download was canceled.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return canceled;
            }
        }
        #endregion

        #region FilesDownloaded()
        /// <summary>
        /// Represents the method that handles the <see cref="FilesDownloaded"/> event.
        /// </summary>
        public delegate void FilesDownloadedEventHandler(DownloadCollection downloads);
        /// <summary>
        /// Occurs when the files are downloaded.
        /// </summary>
        public event FilesDownloadedEventHandler FilesDownloaded;

        #region Private methods
        private IntPtr GetHandle(Form form) {
            if (form.InvokeRequired) {
                return (IntPtr)form.Invoke(new DelegateGetHandle(GetHandle), form);
            } else {
                return form.Handle;
            }
        }
        private delegate IntPtr DelegateGetHandle(Form form);

        private int getJob() {
            lock (jobLock) {
                int getNext;

                // The shared index advances under jobLock so each thread takes a distinct entry;
                // after the list is exhausted current keeps growing by one for every extra call.
                if ((getNext = ++current) >= downloads.Count)
                    return -1;
                return getNext;
            }
        }

        private void OnDownloaded(DownloadCollection downloads) {
            downloading = false;
        }

        private void downloader() {
            int count = 0;
            // The buffer is filled in 2048-byte reads and flushed once it holds at least 126 KiB,
            // so the largest offset read into is below 126 KiB and 2 KiB always fit in the 128 KiB
            // buffer.
            byte[] buffer = new byte[131072];

            FileStream fs = null;
            Stream inputStream = null;

            int i;

            while ((i = getJob()) != -1 && !failed) {
                bool retry = false;
                uint downloadedFileSize = 0;
                try {
                    downloads[i].Destination.Refresh();
                    // Under the Overwrite setting a file that appeared meanwhile is replaced;
                    // otherwise it is skipped and its size removed from the total.
                    if (downloads[i].Destination.Exists) {
                        if (Overwrite) {
                            downloads[i].Destination.Delete();
                        } else {
                            lock (tLock) {
                                total -= downloads[i].FileSize;
                            }
                            continue;
                        }
                    }

                    HttpWebRequest c = (HttpWebRequest)HttpWebRequest.Create(downloads[i].Uri);
                    // A five-second limit applies both to getting a response and to each read, so
                    // a stalled transfer throws WebException and is retried.
                    c.ReadWriteTimeout = 5 * 1000;
                    c.Timeout = 5 * 1000;

                    inputStream = c.GetResponse().GetResponseStream();

                    // WRITE THE STREAM TO A FILE
                    int offset = 0;
                    fs = downloads[i].Destination.Create();
                    // Checking failed on each read lets a cancel or another thread's final failure
                    // stop this transfer early.
                    while (!failed && (count = inputStream.Read(buffer, offset, 2048)) > 0) {
                        offset += count;
                        if (offset >= (128 * 1024 - 2048)) {
                            fs.Write(buffer, 0, offset);
                            offset = 0;
                        }
                        lock (valLock) {
                            done += (uint)count;
                        }
                        downloadedFileSize += (uint)count;
                    }

                    // write any unsaved / remaining bytes in the 
                    // buffer to disk
                    if (offset > 0) {
                        fs.Write(buffer, 0, offset);
                    }
                }
                catch (System.IO.IOException) {
                    retry = true;
                }
                catch (WebException) {
                    retry = true;
                }
                catch (UnauthorizedAccessException) {
                    retry = true;
                }
                finally {
                    if (retry) {
                        lock (valLock) {
                            // Bytes already counted for the failed attempt are taken back so a
                            // retry does not count them twice.
                            done -= downloadedFileSize;
                        }
                        if (retryDownload) {
                            lock (jobLock) {
                                if (retryCounts == null) {
                                    retryCounts = new Dictionary<Download, int>();
                                }
                                // A retry appends the same download to the end of the list for any
                                // thread to pick up; the first failure records count 0, so with
                                // retries set to 2 a file is attempted up to four times before
                                // failed is set.
                                if (!retryCounts.ContainsKey(downloads[i])) {
                                    retryCounts.Add(downloads[i], 0);
                                    downloads.Add(downloads[i]);
                                }
                                else if (retryCounts[downloads[i]] < retries) {
                                    retryCounts[downloads[i]]++;
                                    downloads.Add(downloads[i]);
                                }
                                else if (retryCounts[downloads[i]] == retries) {
                                    lock (tLock) {
                                        // The size is only removed while the totals differ, so a
                                        // failure after all bytes were counted leaves total alone.
                                        if (total != done) {
                                            total -= downloads[i].FileSize;
                                        }
                                    }
                                    failed = true;
                                }
                            }
                        }
                    }
                    if (fs != null) {
                        fs.Close();
                        // The next job starts without this job's file, so its own failure
                        // before it creates one deletes nothing here.
                        fs = null;
                        downloads[i].Destination.Refresh();
                        // A partial file is never kept: after a retry or an overall failure it is
                        // deleted.
                        if (retry || failed) {
                            if (downloads[i].Destination.Exists) {
                                downloads[i].Destination.Delete();
                            }
                        }
                    }
                    if (inputStream != null) {
                        inputStream.Close();
                        inputStream = null;
                    }
                }
            }

            if (failed) {
                lock (tLock) {
                    // On failure total is made equal to done so the progress bar ends at full.
                    total = done;
                }
            }

            if (inputStream != null) {
                inputStream.Close();
                inputStream = null;
            }
            if (fs != null) {
                fs.Close();
                fs = null;
            }

            lock (jobLock) {
                // The completion event fires in the last thread to leave, after every job is done.
                if (currentThreads == 1 && !failed) {
                    try {
                        FilesDownloadedEventHandler handler = FilesDownloaded;
                        if (handler != null)
                        {
                            handler(downloads);
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException) { }
                }
                currentThreads--;
                // The last thread to leave clears downloading, which ends the wait loop in
                // Download even if the completion event was not raised.
                if (currentThreads == 0) {
                    downloading = false;
                }
            }
        }

        private void discoverer() {
            Trace.WriteLine("Starting discoverer");
            DownloadCollection failedQueue = null;

            uint bytes = 0;
            int i = -1;

            // Refresh downloads size
            while (++i < downloads.Count && !failed) {
                bytes = 0;
                Trace.WriteLine("Retrieving filesize  for " + downloads[i].Destination.Name);
                try {
                    // Reading FileSize issues a web request the first time; a WebException here
                    // defers the file to the retry queue instead of failing the run.
                    bytes = downloads[i].FileSize;
                    Trace.WriteLine(downloads[i].Destination.Name + " is " + Language.GetFilesize(bytes));
                } catch(WebException we) {
                    Trace.WriteLine(downloads[i].Destination.Name + ": " + we.Message);
                    if (retryDiscover) {
                        if (failedQueue == null) {
                            failedQueue = new DownloadCollection();
                        }
                        failedQueue.Add(downloads[i]);
                        Trace.WriteLine(downloads[i].Destination.Name + " will be tried again later.");
                    }
                    continue;
                }
                lock (tLock) {
                    total += bytes;
                }
            }

            if (retryDiscover && failedQueue != null) {
                int fileCount = failedQueue.Count;
                int succeeded = 0;
                int n = -1;
                while (++n < retries && failedQueue.Count > 0 && !failed) {
                    bytes = 0;
                    // The queue is iterated over a copy because successful entries are removed
                    // from it during the loop.
                    List<Download> lst = failedQueue.Clone();
                    i = -1;
                    while (++i < lst.Count && !failed) {
                        Trace.WriteLine("Retry " + (n + 1) + " for " + lst[i].Destination.Name);
                        try {

                            bytes = lst[i].FileSize;
                            Trace.WriteLine(lst[i].Destination.Name + " is " + Language.GetFilesize(bytes));

                            lock (tLock) {
                                total += bytes;
                                succeeded++;
                                failedQueue.Remove(lst[i]);
                            }
                        }
                        catch (WebException we) { Trace.WriteLine(lst[i].Destination.Name + ": " + we.Message); }
                    }
                }

                // discovered is set only if every retried file succeeded; otherwise the dialog
                // stays in marquee mode, since the check after it also requires an empty queue.
                if (succeeded == fileCount) {
                    discovered = true;
                }
            }
            if (failedQueue == null || failedQueue.Count == 0) {
                discovered = true;
            }
        }
        #endregion
        #endregion
    }
}
