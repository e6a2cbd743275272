using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using FENRATRA.UX;
using FENRATRA.Net;
using FENRATRA.Data;
using FENRATRA.Utils;

namespace FENRATRA.Updates {
	/// <summary>
	/// Manages update checking, downloading and application
	/// </summary>
	[Guid("97D22D31-E7A4-4de5-A52E-6E0BC438EF3B"),
	ClassInterface(ClassInterfaceType.None),
	ComDefaultInterface(typeof(IUpdater)),
	ComSourceInterfaces(typeof(IUpdaterEvents))]
	public class Updater : IUpdater {
		/// <summary>
		/// The delegate used by the event handler for when updates are available.
		/// </summary>
		/// <param name="updates"></param>
		public delegate void UpdatesAvailableEventHandler(UpdateCollection updates);

		/// <summary>
		/// The delegate used by the event handler for when updates have been downloaded and are ready to install.
		/// </summary>
		/// <param name="updates"></param>
		/// <param name="adapters"></param>
		public delegate void UpdatesDownloadedEventHandler(UpdateCollection updates, AdapterCollection adapters);

		// __Fields__

		private static bool initRunning = false; // indicates of the initializer is running
		private static Exception initEx; // the exception from the initializer if any occurred

		private string exe; // the program to run after updating
		/// <summary>
		/// 3600000 ms is one hour.
		/// </summary>
		private int frequency = 3600000; // the number of miliseconds between checking for updates
		/// <summary>
		/// Volatile because StopListener writes it while the listener thread reads it.
		/// </summary>
		private volatile bool listen = true; // used to stop the listener thread
		private Thread listenerThread; // used to check for updates at the specified frequency
		private UpdatesAvailableEventHandler updatesAvailable;
		private UpdatesDownloadedEventHandler updatesDownloaded;
		private static UpdaterMode mode = UpdaterMode.Normal;

		private string product; // the name of the product we're downloading updates for
		private int revision; // the current revision

		/// <summary>
		/// Shared by all instances: the schema check runs once per process, not per Updater.
		/// </summary>
		private static Thread initializer; // used to check the path and xsd url 

		private static Uri rooturi; // the root server path to have available updates
		private IntPtr parentWindow; // the parent window to close before update

		// These can be accessed to have updates automatically validated
		internal static XmlReaderSettings settings;
		/// <summary>
		/// Written by the Init thread; read these only after EndInit.
		/// </summary>
		internal static XmlParserContext context;
		internal static NameTable nt;
		internal static XmlNamespaceManager nsm;
		internal static bool initialized = false;

		// __Constructors__

		/// <summary>
		/// Instantiate a new <see cref="Updater"/>
		/// </summary>
		public Updater() {
			BeginInit();
		}

		/// <summary>
		/// Instantiate a new <see cref="Updater"/> with the specified product and version.
		/// </summary>
		/// <param name="product"></param>
		/// <param name="version"></param>
		public Updater(string product, Version version) : this(product, version.Revision) { }

		/// <summary>
		/// Instantiate a new <see cref="Updater"/> with the specified product and revision.
		/// </summary>
		/// <param name="product"></param>
		/// <param name="revision"></param>
		public Updater(string product, int revision)
			: this() {
			this.product = product;
			this.revision = revision;
		}

		/// <summary>
		/// Instantiate a new <see cref="Updater"/> with the specified product, revision and executable.
		/// </summary>
		/// <param name="product"></param>
		/// <param name="revision"></param>
		/// <param name="exe"></param>
		public Updater(string product, int revision, string exe)
			: this(product, revision) {
			Exe = exe;
		}

		// __Events__

		/// <summary>
		/// Occurs when updates are available.
		/// </summary>
		public event UpdatesAvailableEventHandler UpdatesAvailable {
			// Synchronized locks on this instance, serializing subscription changes.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { updatesAvailable += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { updatesAvailable -= value; }
		}

		/// <summary>
		/// Occurs when all updates have been downloaded.
		/// </summary>
		public event UpdatesDownloadedEventHandler UpdatesDownloaded {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { updatesDownloaded += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { updatesDownloaded -= value; }
		}

		// __Properties__

		/// <summary>
		/// Gets or sets the product used for updating.
		/// </summary>
		public string Product {
			get { return product; }
			set { product = value; }
		}

		/// <summary>
		/// Gets or sets the executable to run when updating is complete.
		/// </summary>
		public string Exe {
			get { return this.exe; }
			set { this.exe = value; }
		}

		/// <summary>
		/// Gets if the updater's listener is in listen mode
		/// </summary>
		public bool Listening {
			get {
				// A listener that stopped after an error is no longer alive, so it reports false
				// and can be started again.
				if (this.listenerThread != null && this.listenerThread.IsAlive) {
					return true;
				} else {
					return false;
				}
			}
		}

		/// <summary>
		/// Gets or sets the frequency in miliseconds between internet checks for updates
		/// </summary>
		public int Frequency {
			get { return frequency; }
			set { frequency = value; }
		}

		/// <summary>
		/// Gets or sets the revision used for checking and downloading updates.
		/// </summary>
		public int Revision {
			get { return revision; }
			set { revision = value; }
		}

		/// <summary>
		/// Gets or sets a parent window that will be closed before launching the updater utility.
		/// </summary>
		public IntPtr ParentWindow {
			get { return parentWindow; }
			set {
				parentWindow = value;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="Uri"/> that the updater should use as the root to find update files.
		/// </summary>
		public static Uri RootURI {
			get { return rooturi; }
			set { rooturi = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="DirectoryInfo"/> for the location of the source or "installed" files.
		/// </summary>
		public static DirectoryInfo SourceDirectory {
			get { return FileBackup.SourceDirectory; }
			set { FileBackup.SourceDirectory = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="DirectoryInfo"/> for the backup and the application!
		/// </summary>
		public static DirectoryInfo BackupDirectory {
			get { return FileBackup.BackupDirectory; }
			set { FileBackup.BackupDirectory = value; }
		}

		/// <summary>
		/// Gets or sets the mode the updater is in.
		/// </summary>
		public static UpdaterMode Mode {
			get { return mode; }
			set { mode = value; }
		}

		/// <summary>
		/// Gets if the manifest exists in <see cref="BackupDirectory"/>
		/// </summary>
		public bool ManifestExists {
			get { return new FileInfo(Path.Combine(BackupDirectory.FullName, "updates.manifest")).Exists; }
		}

		// __Methods__

		/// <summary>
		/// Read the updates.manifest file from the <see cref="BackupDirectory"/>
		/// </summary>
		/// <returns></returns>
		public static UpdaterManifest ReadManifest() {
			FileInfo manifest = new FileInfo(Path.Combine(BackupDirectory.FullName, "updates.manifest"));
			return ReadManifest(manifest);
		}

		/// <summary>
		/// Read a manifest file from the specified <see cref="FileInfo"/>
		/// </summary>
		/// <param name="manifest"></param>
		/// <returns></returns>
		public static UpdaterManifest ReadManifest(FileInfo manifest) {
			// A missing file returns null before EndInit, so no initialization is required in that
			// case.
			if (!manifest.Exists) { return null; }

			// Make sure initialization is complete
			EndInit();

			// Open the updates manifest for processing
			String xml = File.ReadAllText(manifest.FullName);

			// Try to read the file and determine it's validity
			UpdateCollection updates = null;
			AdapterCollection adapters = null;
			try {
				// Schema validation applies only if Init reached the schema; otherwise the
				// manifest is parsed without validation.
				using (XmlReader r = XmlReader.Create(new StringReader(xml), settings, context)) {
					// Check validity and import info
					XPathNavigator navigator = new XPathDocument(r).CreateNavigator();

					// Process the updates
					updates = new UpdateCollection();
					XPathNodeIterator iterator = navigator.Select("//updates/update");
					while (iterator.MoveNext()) {
						updates.Add(new Update(iterator.Current));
					}

					// Process the selected adapters
					adapters = new AdapterCollection();
					// With no adapter elements this stays an empty AdapterCollection, not null.
					iterator = navigator.Select("//updates/adapters/adapter");
					while (iterator.MoveNext()) {
						String name = iterator.Current.GetAttribute("name", String.Empty);
						Type builderType = Type.GetType(iterator.Current.GetAttribute("btype", String.Empty));
						// The btype must name a DbConnectionStringBuilder with a constructor
						// taking one string, the element text. The type must name an IDBAdapter
						// whose constructor takes that builder. This mirrors what WriteManifest
						// writes.
						DbConnectionStringBuilder builder = (DbConnectionStringBuilder)Activator.CreateInstance(builderType, iterator.Current.Value);
						Type adapterType = Type.GetType(iterator.Current.GetAttribute("type", String.Empty));
						IDBAdapter adapter = (IDBAdapter)Activator.CreateInstance(adapterType, builder);
						adapters.Add(name, adapter);
					}
				}
			} catch (FormatException) {
				// Only format and XML errors turn into a null result. Failures to load or
				// construct the adapter types propagate to the caller.
				return null;
			} catch (XmlException) {
				return null;
			}

			return new UpdaterManifest(updates, adapters);
		}

		/// <summary>
		/// Writes a manifest to the specified stream.
		/// </summary>
		/// <param name="updates"></param>
		/// <param name="stream"></param>
		public static void WriteManifest(UpdateCollection updates, Stream stream) {
			WriteManifest(updates, null, stream);
		}

		/// <summary>
		/// Writes a manifest with the specified <see cref="AdapterCollection"/> to the updates.manifest file in <see cref="BackupDirectory"/>
		/// </summary>
		/// <param name="updates"></param>
		/// <param name="adapters"></param>
		public static void WriteManifest(UpdateCollection updates, AdapterCollection adapters) {
			FileInfo manifest = new FileInfo(Path.Combine(BackupDirectory.FullName, "updates.manifest"));

			// Cleanup older files!
			if (manifest.Exists) { manifest.Delete(); }
			// The existing manifest is deleted first, so a shorter manifest leaves no trailing
			// content from an older one.
			WriteManifest(updates, adapters, manifest.Create());
		}

		/// <summary>
		/// Writes a manifest with the specified <see cref="AdapterCollection"/> to the <see cref="Stream"/>
		/// </summary>
		/// <param name="updates"></param>
		/// <param name="adapters"></param>
		/// <param name="stream"></param>
		public static void WriteManifest(UpdateCollection updates, AdapterCollection adapters, Stream stream) {
			// adapters may be null; WriteManifest(updates, stream) passes null.
			if (updates == null) { throw new ArgumentNullException("updates"); }

			// Set the XML writer up
			XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
			writer.WriteStartDocument();
			writer.Formatting = Formatting.Indented;
			writer.WriteStartElement("updates");
			writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
			writer.WriteAttributeString("xsi:schemaLocation", "http://www.larkspur-apps.example http://www.larkspur-apps.example/updates/Updates.xsd");

			// Write each update and its changes
			for (int i = 0; i < updates.Count; i++) {
				Update u = updates[i];
				writer.WriteStartElement("update");

				// Write the update version
				writer.WriteAttributeString("major", u.Version.Major.ToString());
				// A Version built from two parts has Build and Revision of -1, and these are
				// written as "-1".
				writer.WriteAttributeString("minor", u.Version.Minor.ToString());
				writer.WriteAttributeString("build", u.Version.Build.ToString());
				writer.WriteAttributeString("revision", u.Version.Revision.ToString());

				// Write the date
				writer.WriteAttributeString("date", Unix.GetTimeT(u.Date).ToString());

				// Write the update type
				writer.WriteStartElement("type");
				writer.WriteString(u.Type.ToString());
				writer.WriteEndElement();

				// Write the description
				writer.WriteStartElement("description");
				writer.WriteCData(u.Description);
				writer.WriteEndElement();

				// Write the chanes
				writer.WriteStartElement("changes");
				// Change types other than the four handled below are not written.
				for (int x = 0; x < u.Changes.Count; x++) {
					if (u.Changes[x] is FileChange) {
						// Extract the FileChange
						FileChange fc = (FileChange)u.Changes[x];

						// Create a file element
						writer.WriteStartElement("file");

						// Write the attributes of the file element
						writer.WriteAttributeString("action", fc.Action.ToString());
						writer.WriteAttributeString("gac", XmlConvert.ToString(fc.GAC));
						writer.WriteAttributeString("regasm", XmlConvert.ToString(fc.RegAsm));
						writer.WriteAttributeString("regsvr", XmlConvert.ToString(fc.RegSvr));
						if (fc.MinimumOSVersion != null) { writer.WriteAttributeString("minos", fc.MinimumOSVersion.ToString()); }

						// Write file source information
						writer.WriteAttributeString("base", fc.Base.ToString());
						// source is only written for a non-Current base.
						if (fc.Base != FileSourceBase.Current) { writer.WriteAttributeString("source", fc.Source); }

						// Write the file location
						writer.WriteString(fc.Content);
						writer.WriteEndElement();
					} else if (u.Changes[x] is SQLChange) {
						SQLChange sql = (SQLChange)u.Changes[x];
						writer.WriteStartElement("sql");

						writer.WriteAttributeString("database", sql.Database);
						writer.WriteString(sql.Content);

						writer.WriteEndElement();
					} else if (u.Changes[x] is RegistryChange) {
						RegistryChange rc = (RegistryChange)u.Changes[x];
						writer.WriteStartElement("register");

						writer.WriteAttributeString("action", rc.Action.ToString());
						writer.WriteAttributeString("key", rc.Key);
						writer.WriteAttributeString("name", rc.Name);
						writer.WriteString(rc.Content);

						writer.WriteEndElement();
					} else if (u.Changes[x] is ExecChange) {
						ExecChange ec = (ExecChange)u.Changes[x];
						writer.WriteStartElement("exec");

						writer.WriteAttributeString("arguments", ec.Arguments);
						writer.WriteString(ec.Content);

						writer.WriteEndElement();
					}
				}
				// Close changes
				writer.WriteEndElement();

				// Close update
				writer.WriteEndElement();
			}

			// Write the adapters
			if (!adapters.IsNullOrEmpty()) {
				writer.WriteStartElement("adapters");

				foreach (String key in adapters.Keys) {
					writer.WriteStartElement("adapter");

					writer.WriteAttributeString("name", key);
					// Assembly-qualified names let ReadManifest recreate both types with
					// Type.GetType.
					writer.WriteAttributeString("type", adapters[key].GetType().AssemblyQualifiedName);
					writer.WriteAttributeString("btype", adapters[key].BuilderType.AssemblyQualifiedName);
					writer.WriteString(adapters[key].ConnectionString);

					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}

			// Close updates
			writer.WriteEndElement();

			// Closing the writer also closes the stream, including one supplied by the caller.
			writer.Close();
		}

		/// <summary>
		/// Starts a background thread that will check and report for updates.
		/// </summary>
		/// <param name="frequency"></param>
		public void StartListener(int frequency) {
			this.frequency = frequency;
			StartListener();
		}

		/// <summary>
		/// Starts a background thread that will check and report for updates using the internal frequency.
		/// </summary>
		public void StartListener() {
			if (Listening) { throw new InvalidOperationException("Listener already started."); }
			// StopListener leaves listen false, so it must be reset before a restart.
			listen = true;
			listenerThread = new Thread(new ThreadStart(listener));
			listenerThread.IsBackground = true;
			listenerThread.Start();
		}

		/// <summary>
		/// Returns all the updates available.  Throws an exception if needed.
		/// </summary>
		/// <returns>An <see cref='UpdateCollection'/> that contains all the available updates.</returns>
		public UpdateCollection CheckUpdates() {
			return CheckUpdates(true);
		}

		/// <summary>
		/// Returns all available updates given the condition.
		/// </summary>
		/// <param name="displayErrors">If true, a UI prompt is shown if errors occur.  False will rethrow the exception.</param>
		/// <returns>An <see cref='UpdateCollection'/> that contains all the available updates.</returns>
		public UpdateCollection CheckUpdates(bool displayErrors) {
			bool errors;
			return CheckUpdates(displayErrors, out errors);
		}

		/// <summary>
		/// Returns all available updates given the condition.
		/// </summary>
		/// <param name="displayErrors">If true, a UI prompt is shown if errors occur.  False will rethrow the exception.</param>
		/// <param name="errors"></param>
		/// <returns>An <see cref='UpdateCollection'/> that contains all the available updates.</returns>
		public UpdateCollection CheckUpdates(bool displayErrors, out bool errors) {
			errors = false;

			// Ensure initialization is complete
			EndInit();

			UpdateCollection updates = new UpdateCollection();

			// The root path must not be null at this point
			if (rooturi == null) { throw new InvalidOperationException("The RootURI must not be null."); }

			// Try to read the file and determine it's validity
			XmlReader reader = null;
			try {
				try {
					// Set the request path
					String path;
					// A root ending in "updates" with product "App" in Beta mode resolves to
					// "updates/beta/App.xml" under that root.
					if (RootURI.AbsoluteUri.EndsWith("/")) {
						path = RootURI.AbsoluteUri;
					} else {
						path = RootURI.AbsoluteUri + "/";
					}
					if (mode == UpdaterMode.Beta) {
						path += "beta/";
					}
					Uri resource = new Uri(path + product + ".xml");

					// Grab the raw file from the server
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(resource);
					StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
					string xml = sr.ReadToEnd();
					sr.Close(); sr.Dispose();

					// validate the updates there-in
					TextReader textReader = new StringReader(xml);
					reader = XmlReader.Create(textReader, settings, context);
					XPathDocument document = new XPathDocument(reader);
					XPathNavigator navigator = document.CreateNavigator();

					// select the updates newer than the current revision
					XPathNodeIterator iterator = navigator.Select("//updates/update[@revision>" + revision.ToString() + "]");
					while (iterator.MoveNext()) {
						updates.Add(new Update(iterator.Current));
					}

					updates.Sort();
				} catch (UriFormatException ex) {
					errors = true;
					// Caught before the general handler, so a bad URI is always thrown, even when
					// displayErrors is true.
					throw new InvalidOperationException("Invalid URI for base '" + RootURI.ToString() + "' and relative '" + product + ".xml.", ex);
				} catch (Exception ex) {
					errors = true;
					// After the prompt the method still returns the collection, which may be empty
					// or partly filled. Callers need the errors flag to tell a failure from "no
					// updates".
					if (displayErrors) {
						// Display a message box to the user with the error
						using (Prompt d = new Prompt("Checking updates..", "There was an error checking for updates")) {
							d.Content = "Please try again later. If this problem persists, please call support.";
							d.FooterIcon = PromptStandardIcon.Information;
							d.FooterText = ex.ToCompleteString();
							d.UseCommandLinks = false;
							d.StandardButtons = PromptStandardButtons.Close;
							d.MainIcon = PromptStandardIcon.Error;

							// display the dialog
							d.Show();
						}
					} else {
						// Rethrow the exception, for when the include component can not show UI
						throw;
					}
				}
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}

			return updates;
		}

		/// <summary>
		/// Perform all updates available.  Pass in all updates available to check the changeset to determine
		/// if updates should continue.  Another updater process may be running, or the application is running.
		/// </summary>
		public void Update() {
			UpdateCollection updates = CheckUpdates();
			if (updates.Count > 0) {
				if (DownloadUpdates(updates, null)) {
					ApplyUpdates(updates, null);
				}
			}
		}

		/// <summary>
		/// Perform an update given a set of updates in an <see cref='UpdateCollection'/>.
		/// </summary>
		public void Update(UpdateCollection updates) {
			if (DownloadUpdates(updates, null)) {
				ApplyUpdates(updates, null);
			}
		}

		/// <summary>
		/// Perform an update given a set of updates in an <see cref='UpdateCollection'/> and SQL connection paramters.
		/// </summary>
		public void Update(UpdateCollection updates, AdapterCollection adapters) {
			if (DownloadUpdates(updates, adapters)) {
				ApplyUpdates(updates, adapters);
			}
		}

		/// <summary>
		/// Download the <see cref='UpdateCollection'/> specified.  Important to note the changeset here as well!
		/// </summary>
		/// <param name="updates">The set of updates to download.</param>
		/// <param name="adapters">The database adapters used by the updates.</param>
		public bool DownloadUpdates(UpdateCollection updates, AdapterCollection adapters) { return DownloadUpdates(updates, adapters, true); }

		/// <summary>
		/// Download the <see cref='UpdateCollection'/> specified.  Important to note the changeset here as well!
		/// </summary>
		/// <param name="updates">The set of updates to download.</param>
		/// <param name="adapters">The database adapters used by the updates.</param>
		/// <param name="showDialog">True to show a Progress Dialog, false for silent downloading using the last parent window.</param>
		public bool DownloadUpdates(UpdateCollection updates, AdapterCollection adapters, bool showDialog) {
			EndInit();

			// An empty collection downloads nothing, writes no manifest and still returns true.
			if (updates.Count > 0) {
				Dictionary<string, Change> changeset = CompactChanges(updates);

				// figure out the base URL for the list of updates
				String base_path = RootURI.AbsoluteUri;
				if (!base_path.EndsWith("/")) base_path += "/";
				if (Mode == UpdaterMode.Beta) base_path += "beta/";
				base_path += product + "/";

				DownloadCollection downloads = new DownloadCollection();
				// Only Add and Update file changes are fetched. Content "bin/app.dll" downloads
				// from base_path + "bin/app.dll" to "bin/app.dll.upg" under BackupDirectory. The
				// compacted set only drives downloads; the manifest records every update.
				foreach (Change chg in changeset.Values) {
					if (chg is FileChange) {
						FileChange file = (FileChange)chg;

						// We're only resolving things that need to be downloaded
						if (file.Action != FileChangeAction.Add && file.Action != FileChangeAction.Update) {
							continue;
						}

						// If we're here, it's an update or add so we'll download it
						downloads.Add(base_path + file.Content, BackupPath(file.Content + ".upg"));
					}
				}
				// Start downloading the current updates manifest
				if (downloads.Count > 0) {
					Downloader downloader = new Downloader();
					downloader.Overwrite = true;
					downloader.ProgressTitle = "Downloading updates..";
					downloader.ProgressInstruction = "Updates are being downloaded..";
					downloader.FilesDownloaded += new Downloader.FilesDownloadedEventHandler(downloader_FilesDownloaded);
					downloader.ShowProgress = showDialog;
					downloader.Downloads = downloads;
					if (!downloader.Download(new KeyValuePair<UpdateCollection, AdapterCollection>(updates, adapters))) {
						// A canceled download shows no error prompt but is still cleaned up and
						// reported as false.
						if (showDialog && !downloader.Canceled) {
							FENRATRA.UX.Prompt.Show("Errors occured", "Errors occured", PromptStandardButtons.OK, PromptStandardIcon.Error, IntPtr.Zero, PromptDefaultStandardButton.First, "Downloading updates failed, no changes have been made.");
						}
						// Cleanup all the extra update files!
						foreach (Download download in downloads) {
							// Cleanup is best effort: a file that can't be deleted is left in
							// place. No manifest is written on this path.
							try {
								download.Destination.Delete();
							} catch (IOException) { }
						}
						return false;
					}
				}

				// Write out the manifest file
				WriteManifest(updates, adapters);
			}

			return true;
		}

		/// <summary>
		/// Apply a set of updates in an <see cref="UpdateCollection"/>.
		/// </summary>
		/// <param name="updates"></param>
		/// <param name="adapters"></param>
		public void ApplyUpdates(UpdateCollection updates, AdapterCollection adapters) {
			EndInit();

			// Setup the arguments to be passed to the updater
			StringBuilder args = new StringBuilder("\"");
			// Gives arguments like "C:\bk" "C:\app" app.exe: both directories quoted, the exe
			// appended as given.
			args.Append(BackupDirectory.FullName);
			args.Append("\" \"");
			args.Append(SourceDirectory.FullName);
			args.Append("\"");
			if (!String.IsNullOrEmpty(Exe)) {
				args.Append(" ");
				args.Append(this.exe);
			}

			// Write out the update manifest file
			WriteManifest(updates, adapters);

			// Nothing is updated when the updater did not start, so the application stays open.
			if (!LaunchUpdater(args.ToString())) {
				return;
			}

			// Without a parent window the process exits at once. Otherwise WM_CLOSE is sent and
			// the process keeps running until that window handles it.
			if (parentWindow == IntPtr.Zero) {
				Environment.Exit(0);
			} else {
				Win32.SendMessage(parentWindow, Win32.WM_CLOSE, 0, 0);
			}
		}

		/// <summary>
		/// Apply a set of updates using a <see cref="UpdaterManifest"/>.
		/// </summary>
		/// <param name="manifest"></param>
		public void ApplyUpdates(UpdaterManifest manifest) {
			ApplyUpdates(manifest.Updates, manifest.Adapters);
		}

		/// <summary>
		/// Resolves a file name against the <see cref="BackupDirectory"/> and makes sure it stays inside it.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static String BackupPath(String name) {
			String root = Path.GetFullPath(BackupDirectory.FullName);
			// The trailing separator stops a sibling such as "C:\bk2" from passing the prefix test
			// for "C:\bk".
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				root += Path.DirectorySeparatorChar;
			}
			// GetFullPath collapses ".." segments before the check. With root "C:\bk\" and name
			// "..\x.dll" the result is "C:\x.dll", which is rejected. A rooted name replaces the
			// root in Combine and is checked the same way.
			String full = Path.GetFullPath(Path.Combine(root, name));
			if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) {
				// This is thrown while the download list is built, before any file is fetched.
				throw new InvalidOperationException("The file '" + name + "' is outside of the backup directory.");
			}
			return full;
		}

		#region Updater Launching Support

		/// <summary>
		/// Makes sure the file we're going to try and run is in the Backup folder
		/// Also makes sure we have backup copies as long as they're in the source folder
		/// </summary>
		/// <param name="filename"></param>
		private void UpdaterRequire(String filename) {
			// Does the file exist in the backup folder?
			String fullpath = Path.Combine(BackupDirectory.FullName, filename + ".upg");
			if (!File.Exists(fullpath)) {
				fullpath = Path.Combine(SourceDirectory.FullName, filename);
			}

			// copy the necessary run-time helper applications here!
			String destination = Path.Combine(BackupDirectory.FullName, filename);
			// File.Copy without overwrite throws if the destination exists, so the old copy is
			// removed first.
			if (File.Exists(destination)) {
				File.Delete(destination);
			}
			// If the file is in neither directory, Copy throws and the update is not launched.
			File.Copy(fullpath, destination);
		}

		/// <summary>
		/// Sets up and calls the updater utility to install our updates and restart the application when finished
		/// </summary>
		/// <param name="args"></param>
		/// <returns>False when the user declined to start it.</returns>
		private bool LaunchUpdater(String args) {
			// Setup how the utility will be called
			using (Process process = new Process()) {
				// If one exists in the backup directory, set it up as the updater to be used
				String try_fullpath = Path.Combine(BackupDirectory.FullName, "updater.exe.upg");
				// A shipped updater.exe.upg means the update replaces the updater itself. It and
				// its libraries are copied into the backup directory and run from there instead of
				// from the source directory.
				if (File.Exists(try_fullpath)) {
					UpdaterRequire("updater.exe");

					// the Task Dialog extension is needed here, the OS doesn't include it in xp/2k3
					if (Environment.OSVersion.Version.Major <= 5) {
						UpdaterRequire("XTaskDlg.dll");
					}

					// The other required things to fire off the updater
					UpdaterRequire("FENRATRA.Framework.dll");
					UpdaterRequire("FENRATRA.Updates.dll");
					UpdaterRequire("System.Windows.API.dll");

					process.StartInfo.FileName = Path.Combine(BackupDirectory.FullName, "updater.exe");
					process.StartInfo.WorkingDirectory = BackupDirectory.FullName;
				} else {
					process.StartInfo.FileName = Path.Combine(SourceDirectory.FullName, "updater.exe");
					process.StartInfo.WorkingDirectory = SourceDirectory.FullName;
				}
				// The "runas" verb only takes effect with shell execute.
				process.StartInfo.UseShellExecute = true;
				process.StartInfo.Arguments = args;
				process.EnableRaisingEvents = true;

				// Trigger for UAC in Vista and above, In XP and earlier it does nothing.
				WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				if (!principal.IsInRole(WindowsBuiltInRole.Administrator)) {
					process.StartInfo.Verb = "runas";
				}

				bool done = false;
				while (!done) {
					try {
						process.Start();
						done = true;
					} catch (Win32Exception e) {
						// Declined access is not good, check if the user wants to try again.
						FENRATRA.UX.PromptResult result = Prompt.Show("You must allow Larkspur Apps appropriate permissions to update your software.", "Allow permissions", PromptStandardButtons.OK | PromptStandardButtons.Cancel, PromptStandardIcon.Shield, IntPtr.Zero, PromptDefaultStandardButton.First, e.Message);
						// A declined elevation surfaces as Win32Exception. Any answer but Cancel
						// tries again.
						if (result.StandardButton == PromptStandardButton.Cancel) {
							process.Dispose();
							break;
						}
					}
				}
				// False only after Cancel; the caller then keeps the application open.
				return done;
			}
		}

		#endregion

		// __Methods__

		/// <summary>
		/// Stops the background thread listening for internet changes.
		/// </summary>
		public void StopListener() {
			if (!Listening) { throw new InvalidOperationException("Listener is not running."); }

			// stop the listener and wait for it to die
			this.listen = false;
			if (listenerThread != null) {
				// Interrupt cuts a pending Sleep short. Without it, Join could wait up to a full
				// Frequency interval, an hour by default.
				listenerThread.Interrupt();
				// Join also waits for any check or handler call already in progress.
				listenerThread.Join();
			}
		}

		/// <summary>
		/// This method takes a set of updates and compacts (eliminates dupilcation and redundancy)
		/// all the changes by the current changeset.  For example: if two updates have been missed
		/// and Update 3 changes a dependency file, and update 4 then re-changes the dependency file,
		/// then Update 3's changes should be ignored.
		/// Because of this, every change acts on the current state of the file system.
		/// _ADD_FILE_, then _REMOVE_FILE_
		/// Would result in the file be ommitted.
		/// </summary>
		/// <param name="updates"></param>
		/// <returns>The changeset.</returns>
		public static Dictionary<string, Change> CompactChanges(UpdateCollection updates) {
			// One dictionary holds every change type. File changes are keyed by Content, registry
			// changes by Path, and SQL and exec changes by a numbered key, so those two kinds are
			// never merged.
			Dictionary<String, Change> change_set = new Dictionary<String, Change>();

			// Start the last update and work backwords towards the most resent.  this is more
			// intuitive than the forward approach.
			int i = updates.Count;
			// Walks from the last update back to the first, so each file or registry key is first
			// cached from the last update that touches it. An empty collection returns an empty
			// dictionary.
			while (--i >= 0) {
				int x = -1;
				while (++x < updates[i].Changes.Count) {

					// determine the type of change stored here
					if (updates[i].Changes[x] is FileChange) {
						// We know it's a file change now!
						FileChange fc = (FileChange)updates[i].Changes[x];

						// Our FileChange has been in the app already, we need to intelligently 
						// pick the resulting action based on past and present actions.
						if (change_set.ContainsKey(fc.Content)) {
							// Action pairs not matched below, such as Update against a cached
							// Update, keep the change already cached from the later update.
							FileChange cache = (FileChange)change_set[fc.Content];

							// Ignore the change if something is added and deleted
							if (fc.Action == FileChangeAction.Delete && (cache.Action == FileChangeAction.Add || cache.Action == FileChangeAction.Update)) {
								change_set.Remove(fc.Content);

							// Catch FileChangeActions.Add and Update and cache FileChangeActions.Delete
							} else if ((fc.Action == FileChangeAction.Add || fc.Action == FileChangeAction.Update) && cache.Action == FileChangeAction.Delete) {
								change_set.Remove(fc.Content);
								change_set.Add(fc.Content, fc);
							}
						} else {
							change_set.Add(fc.Content, fc);
						}
					} else if (updates[i].Changes[x] is SQLChange) {
						SQLChange sql = (SQLChange)updates[i].Changes[x];

						// Check for existance and add the migration number to the end
						int j = -1;
						while (change_set.ContainsKey(sql.Database + (++j).ToString())) ;
						// Appends the first unused counter. Two changes for database "main" become
						// "main0" and "main1", so every SQL change survives compaction.
						change_set.Add(sql.Database + j.ToString(), sql);
					} else if (updates[i].Changes[x] is RegistryChange) {
						RegistryChange rc = (RegistryChange)updates[i].Changes[x];

						// It's contained in the change set, we must resolve it.
						if (change_set.ContainsKey(rc.Path)) {
							RegistryChange cache = (RegistryChange)change_set[rc.Path];

							// Ignore the change if something is added and deleted
							if (rc.Action == RegistryAction.Delete && (cache.Action == RegistryAction.Add || cache.Action == RegistryAction.Update)) {
								change_set.Remove(rc.Path);

							// Otherwise replace the cached change
							} else {
								change_set.Remove(rc.Path);
								change_set.Add(rc.Path, rc);
							}
						} else {
							change_set.Add(rc.Path, rc);
						}
					} else if (updates[i].Changes[x] is ExecChange) {
						ExecChange ec = (ExecChange)updates[i].Changes[x];

						// Check for existance and add the migration number to the end
						int j = -1;
						while (change_set.ContainsKey(ec.Content + " " + ec.Arguments + (++j).ToString())) ;
						// The key is content, a space, the arguments, then a counter. For example
						// "setup.exe /q0" and then "setup.exe /q1", so repeated execs are all
						// kept.
						change_set.Add(ec.Content + " " + ec.Arguments + j.ToString(), ec);
					}
				}
			}

			return change_set;
		}

		/// <summary>
		/// Initialize the updater for operation.
		/// </summary>
		/// <remarks>
		/// This method starts a new thread and checks for the validity of the XSD file.
		/// </remarks>
		internal static void BeginInit() {
			// Once the schema loads, initialization never runs again. After a connectivity
			// failure, a later constructor starts a new attempt because EndInit has reset
			// initRunning.
			if (initialized || initRunning) { return; }
			initRunning = true;

			initializer = new Thread(new ThreadStart(Init));
			initializer.IsBackground = true;
			initializer.Start();
		}

		/// <summary>
		/// Ends the thread starting at <see cref="BeginInit"/>, and checks for any errors.  Throws any that occur.
		/// </summary>
		internal static void EndInit() {
			// BeginInit runs only from the constructors. The static ReadManifest throws here if no
			// Updater was ever created.
			if (initializer == null) {
				throw new InvalidOperationException("Can not end before you have begun.");
			}

			// Join blocks until Init has finished. It also guarantees that the static reader
			// settings written on that thread are complete before they are used.
			initializer.Join();
			initRunning = false;

			// check for the exception from the thread, this is simpler and 
			// cleaner than throwing an error in the init section.
			if (initEx != null) {
				// The stored exception is cleared before it is thrown, so only the first EndInit
				// after a failed Init sees it.
				Exception ex = initEx;
				initEx = null;
				throw ex;
			}
		}

		/// <summary>
		/// The actual callback for the initialization thread.
		/// </summary>
		private static void Init() {
			try {
				// Setup our validating schema for the remote XML file.
				nt = new NameTable();
				nsm = new XmlNamespaceManager(nt);
				nsm.AddNamespace("fenratra", "http://www.larkspur-apps.example");
				context = new XmlParserContext(null, nsm, null, XmlSpace.None);

				settings = new XmlReaderSettings();
				settings.IgnoreWhitespace = true;
				settings.CloseInput = true;
				HttpWebResponse response = null;
				try {
					try {
						String url = "http://www.larkspur-apps.example/updates/Updates.xsd";
						// Mode is read when this thread runs. Changing Mode after initialization
						// has succeeded does not switch the schema.
						if (mode == UpdaterMode.Beta) {
							url = "http://www.larkspur-apps.example/updates/beta/Updates.xsd";
						}
						HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
						request.Timeout = 30000;
						// A HEAD request with a 30000 ms (30 second) timeout only probes
						// reachability. The schema itself is loaded by Schemas.Add below.
						request.Method = "HEAD";
						response = (HttpWebResponse)request.GetResponse();

						// Validation is switched on only when the probe succeeds. After a
						// WebException, readers made with these settings parse without schema
						// validation.
						settings.ValidationType = ValidationType.Schema;
						settings.Schemas.Add(String.Empty, url);
						Updater.initialized = true;
					} catch (WebException) {
						// issue with connectivity, report error in.
						Updater.initialized = false;
					}
				} finally {
					if (response != null) {
						response.Close();
					}
				}
			} catch (Exception ex) {
				// Any non-connectivity failure, for example a bad schema, is held for the next
				// EndInit to throw on the caller's thread.
				initEx = ex;
			}
		}

		// setup downloader event handler
		private void downloader_FilesDownloaded(DownloadCollection downloads) {
			try {
				// Tag is expected to hold the pair passed to Download. Any other type fails the
				// cast and is rethrown as InvalidAsynchronousStateException.
				KeyValuePair<UpdateCollection, AdapterCollection> cache = (KeyValuePair<UpdateCollection, AdapterCollection>)downloads.Tag;
				UpdatesDownloadedEventHandler handler = updatesDownloaded;
				if (handler != null) { handler(cache.Key, cache.Value); }
			} catch (InvalidCastException ex) {
				throw new InvalidAsynchronousStateException("Supplied parameters were null or invalid.", ex);
			}
		}

		/// <summary>
		/// The listener thread.
		/// </summary>
		private void listener() {
			// Anything thrown here ends the thread silently, including an initialization error,
			// which is consumed by this EndInit. Listening then reports false.
			try {
				// load the parser on the new thread
				EndInit();

				// frequency is reread on each pass, so a new value applies after the current
				// sleep. A negative value other than -1 makes Sleep throw, which stops the
				// listener.
				while (listen) {
					UpdateCollection updates;
					try {
						// Without displayErrors, failures rethrow. Only WebException is retried;
						// any other exception stops the listener.
						updates = CheckUpdates(false);
					} catch (WebException) {
						// A failed check is tried again after the next sleep.
						updates = null;
					}
					if (updates != null && updates.Count > 0) {
						// The delegate is copied first so a concurrent remove can't null it
						// between the check and the call. Handlers run on the listener thread.
						UpdatesAvailableEventHandler handler = updatesAvailable;
						if (handler != null) { handler(updates); }
					}

					// sleep for the specified time
					Thread.Sleep(frequency);
				}
			} catch (Exception) {
				// Silently drop the exception.  We're a background thread without anywhere to go...
				// This can not cause the app to hang either.
			}
		}

		#region External Explicit Interface Implementation

		void IUpdater.SetRootUri(string uri) {
			Updater.RootURI = new Uri(uri);
		}

		void IUpdater.SetBackupDir(string backupdir) {
			Updater.BackupDirectory = new DirectoryInfo(backupdir);
		}

		void IUpdater.SetSourceDir(string sourcedir) {
			Updater.SourceDirectory = new DirectoryInfo(sourcedir);
		}

		void IUpdater.SetMode(UpdaterMode mode) {
			Updater.Mode = mode;
		}

		void IUpdater.SetParentWindow(int hWnd) {
			this.parentWindow = (IntPtr)hWnd;
		}

		#endregion
	}
}
