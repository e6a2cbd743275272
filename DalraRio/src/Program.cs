/*
 * Prepares the machine for the program and then hands control to a splash form. It creates the
 * data folders, clears temporary files, moves stray databases, installs missing support files,
 * applies updates, checks the licence, and then fetches and unpacks the licensed databases. Any
 * step that must write to a protected folder starts this same executable elevated with a flag
 * (-il, -mv or -ct). That child instance handles its flag inside Main and exits before the update
 * and licence steps. Copying and extraction run on worker threads that publish byte counters under
 * a lock, and a progress dialog's Tick handler reads them. Most failures and cancels end the
 * process through Close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;

using FENRATRA.Collections;
using FENRATRA.Utils;
using FENRATRA.Net;
using FENRATRA.UX;
using FENRATRA.Updates;

using ManagedZLib;
using System.Reflection;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Splash
{
	/// <summary>
	/// Keeps every step of the launcher as static members. The path fields and the cached install
	/// choice are shared across the whole run.
	/// </summary>
	static class Program
	{
		#region Constants

		/// <summary>
		/// Support number that the download-failure prompts show.
		/// </summary>
		public const string PhoneSupport = "(555) 010-0100";
		/// <summary>
		/// Office number that the install-location prompt shows in its footer.
		/// </summary>
		public const string PhoneOffice = "(555) 010-0199";

		/// <summary>
		/// Uses the registry value when it is present and otherwise falls back to the built-in
		/// address. The null coalescing covers both a missing key and a missing value.
		/// </summary>
		public static readonly string DownloadDir = (string) (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\QualaLin 4", "DownloadDir", null) ?? "https://downloads.example/Downloads/");
		public const int DownloadTries = 4;

		#endregion

		#region Statics

		/// <summary>
		/// Machine-wide data folder. InitDirectories creates it, extracted .mdb databases live in
		/// it, and it is the backup target of FileBackup.
		/// </summary>
		public static string DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"QualaLin Software\QualaLin 4");
		/// <summary>
		/// Folder for videos, under the data folder. InitDirectories creates it.
		/// </summary>
		public static string VideoPath = Path.Combine(DataPath, "Videos");
		/// <summary>
		/// Per-user folder under the roaming application data. InitDirectories creates it.
		/// </summary>
		public static string UserPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"QualaLin Software\QualaLin 4");
		/// <summary>
		/// Destination for requirements flagged DAO, both when checking and when moving installed
		/// files.
		/// </summary>
		public static string DaoPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"Microsoft Shared\DAO");
		/// <summary>
		/// Registry.GetValue returns the default only when the value is missing. If the key itself
		/// is absent it returns null, which is why InitDirectories checks this for null again.
		/// </summary>
		public static string ProgramPath = (string) Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\QualaLin 4", "Path", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"DalraRio"));
		/// <summary>
		/// Staging folder for databases. The elevated -mv child moves databases here, the parent
		/// copies them on to DataPath, and -ct empties it.
		/// </summary>
		public static string TempPath = Path.Combine(DataPath, "temp");
		/// <summary>
		/// Assigned in InitDirectories. HandleMoveDatabases also scans it when Vista is true.
		/// </summary>
		public static string VirtualPath;

		/// <summary>
		/// Cleared by the -sp argument.
		/// </summary>
		public static bool ShowSplash = true;
		/// <summary>
		/// True only when the OS major version is exactly 6.
		/// </summary>
		public static bool Vista = Environment.OSVersion.Version.Major == 6;
		/// <summary>
		/// True for any OS major version above 5.
		/// </summary>
		public static bool PermissionRequired = Environment.OSVersion.Version.Major > 5;
		/// <summary>
		/// Taken from the second command-line argument. A non-numeric value leaves it at 0.
		/// </summary>
		public static int InstallFrom = 0;

		/// <summary>
		/// Built by InitRequirements. It must be filled before CheckRequirements or
		/// InstallRequirements runs, since both read it.
		/// </summary>
		private static List<Requirement> requirements;
		/// <summary>
		/// Created and checked in Main before any licensed requirement is built, because
		/// InitLicensedRequirements reads its Licensed flag and Features.
		/// </summary>
		public static License Lic;
		/// <summary>
		/// Caches the answer of GetInstallLocation for the rest of the process, so the user is
		/// asked at most once even when both requirements and licensed databases are missing.
		/// </summary>
		private static InstallLocation location = InstallLocation.None;
		#endregion

		#region Windows 7 Stuff

		// Allows the application to specify it's own unique AppUserModelID. This identifier is used by Windows 7 in the taskbar for several features including Pinning, Jump Lists, and Grouping.
		// Note: This function is available on Windows 7 onward
		[DllImport("shell32.dll")]
		internal static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)]string AppID);

		#endregion

		#region Entry point

		/// <summary>
		/// WinForms dialogs and the Prompt windows need a single-threaded apartment.
		/// </summary>
		[STAThread]

		static void Main(string[] args)
		{
			// Anything not handled further down ends here and is shown as a fatal error. Main then
			// still exits through Close(0).
			try
			{
				// Only set on Windows 7 and higher
				if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 1))
					SetCurrentProcessExplicitAppUserModelID("DalraRio");

				// Both calls must come before any form or prompt is created.
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				// Asks for shadow copying of the current domain's assemblies.
				AppDomain.CurrentDomain.SetupInformation.ShadowCopyFiles = "true";
		 
				#region Command line handling
				// IsIn checks whether the literal occurs among the arguments.
				if ("-sp".IsIn(args))
					ShowSplash = false;

				// Only a FormatException is caught. A non-numeric second argument resets
				// InstallFrom to 0.
				try
				{
					if (args.Length > 1)
						InstallFrom = Int32.Parse(args[1]);
				}
				catch (FormatException)
				{
					InstallFrom = 0;
				}
				#endregion

				#region Create directories
				// Must run first, since later steps read ProgramPath and VirtualPath and write
				// into the folders created here.
				InitDirectories();
				#endregion

				#region Cleanup
				// Cleanup any leftover .tmp files
				CleanTemps();
				#endregion

				#region Handle launch actions
				// Each of these two exits the process when its flag is present. An elevated child
				// started with -ct or -mv therefore never goes past this point.
				HandleCleanTemp(args);
				HandleMoveDatabases(args);
				#endregion

				#region Run database move if required
				// Runs in the normal instance. It may start the -mv and -ct children elevated and
				// wait for them.
				MoveDatabases();
				#endregion

				#region Initialize requirements
				// Must come before HandleRequirements and CheckRequirements, because both walk
				// this list.
				InitRequirements();
				#endregion

				#region Handle install requirements
				// In the elevated -il child this moves and registers the files and then exits. In
				// a normal run nothing happens here.
				HandleRequirements(args);
				#endregion

				#region Install requirements if any
				// An empty missing list makes InstallRequirements do nothing, so no prompt appears
				// when everything is already in place.
				InstallRequirements(CheckRequirements());
				#endregion

				#region Handle updates
				// The assembly's revision number is passed as the current version of the updater.
				var updater = new Updater("qualalin", Assembly.GetExecutingAssembly().GetName().Version.Revision);
				// Updates are applied only when a manifest is returned.
				var manifest = Updater.ReadManifest();
				if (manifest != null)
					updater.ApplyUpdates(manifest);
				#endregion

				#region Licensing
				try
				{
			 		// Check throws the licensing exceptions caught below. On a throw, no database
			 		// step runs and no splash is shown.
			 		Lic = new License();
					Lic.Check();

					// Builds the licensed or demo database list, then unpacks any .zlib already in
					// the data folder. If anything had to be downloaded or copied, it unpacks
					// again so the new files become .mdb.
					InitLicensedRequirements();
					ExtractDatabases();
					if (DownloadLicensedRequirements(CheckLicensedRequirements()))
						ExtractDatabases();

					// Hand control to the splash screen
					LaunchSplash();
				}
				catch (LicenseConfigException lcx)
				{
					// The message carries the exception's error number so support can identify the
					// case.
					Prompt.Show("A licensing error occured.", "Licensing error", PromptStandardButtons.OK, PromptStandardIcon.Blue, IntPtr.Zero, 0, "Licensing error #" + lcx.ErrorNumber);
				}
				catch (LicenseSystemClockException)
				{
					Prompt.Show("Incorrect system clock", "Invalid Clock", PromptStandardButtons.OK, PromptStandardIcon.Blue, IntPtr.Zero, 0, "Your system clock has been incorrectly adjusted. Please set your clock to the correct date/time and try again.");
				}
				#endregion

			}
			catch (Exception x)
			{
				// Shows the message and stack trace of any exception that escaped the steps above.
				MessageBox.Show(x.Message + Environment.NewLine + x.StackTrace, "A fatal error has occured.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

			}

			
			// Exits explicitly, which also stops any worker thread still running.
			Close(0);
		}

		/// <summary>
		/// Called to exit
		/// </summary>
		static void Close(int exitCode)
		{
			// Environment.Exit ends the process at once, so code after a Close call inside a
			// method does not run.
			Environment.Exit(exitCode);
		}

		#region Launch actions
		/// <summary>
		/// Handles -ct, which the parent sends elevated after a database move. It deletes the
		/// staged .mdb files in TempPath and exits. Files that are in use are skipped.
		/// </summary>
		static void HandleCleanTemp(string[] args)
		{
			if ("-ct".IsIn(args))
			{
				FileInfo[] temps = new DirectoryInfo(TempPath).GetFiles("*.mdb");
				foreach (FileInfo temp in temps)
				{
					try
					{
						temp.Delete();
					}
					catch (IOException) { }
				}
				// The process always ends here once -ct is present.
				Close(0);
			}
		}
		#endregion

		/// <summary>
		/// Launches the actual splash
		/// </summary>
		static void LaunchSplash()
		{
			// Application.Run blocks until the splash form closes, after which Main goes on to
			// Close(0).
			frmSplash splash = new frmSplash();
			Application.Run(splash);
		}

		#region Requirement Handling

		/// <summary>
		/// Shows up a question to the user asking them where to get required files - offers the option to go download them or copy them from the CD.
		/// This should be called before any attempt to download shit (basically, after checking if there's any required files - if there're no files to
		/// download, then what's the point?)
		/// </summary>
		/// <param name="downloads">The list of downloads; may be null, in which case the list of missing files won't be shown, which you don't want</param>
		/// <returns>Where to get 'em files</returns>
		static InstallLocation GetInstallLocation(System.Collections.IEnumerable downloads)
		{
			// Asks only when nothing is cached yet. A second call in the same run returns the
			// earlier choice without a prompt.
			if (location == InstallLocation.None)
			{
				var prompt = new Prompt("Files needed", "Some files still need to be installed") { ShowCancel = true, Minimizable = true, MainIcon = PromptStandardIcon.BlueShield, FooterIcon = PromptStandardIcon.BlueShield, FooterText = "If you need to request a CD, please call our office at " + PhoneOffice };
				prompt.Content = "Select where to get these files:";
				if (downloads != null)
				{
					prompt.ExpandoMode = PromptExpandoMode.Clickable;
					prompt.ExpandedControlText = "Hide missing files";
					prompt.CollapsedControlText = "See missing files";
					// When a list is given, the expandable area shows its items joined by commas.
					prompt.ExpandedContent = Explosives.Implode(downloads, ", ");
				}
				prompt.Buttons.Add(new PromptButton("internet", "Download", "The recommended method if you have a broadband connection"));
				prompt.Buttons.Add(new PromptButton("fromcd", "Copy from CD", "If you have a slow internet connection or none at all, you can copy the files from the installation CD"));
				
				PromptResult promptResult = prompt.Show();
				// Any result other than the two custom buttons, such as Cancel, leaves the
				// location at None.
				switch (promptResult.CustomButtonClicked)
				{
					case "internet":
						location = InstallLocation.Internet;
						break;
					case "fromcd":
						location = InstallLocation.CDRom;
						break;
					default:
						break;
				}
			}

			// Reached with None only if the user declined both options, and the process ends in
			// that case.
			if (location == InstallLocation.None)
				Close(0);

			return location;
		}

		/// <summary>
		/// Initializes the system requirements so they can be displayed to the user when there's missing files
		/// </summary>
		static void InitRequirements()
		{
			// Order decides the order of the missing-files list and the order of installation.
			requirements = new List<Requirement>(30);

			requirements.Add(new Requirement("bcprog4.exe", RequirementType.Executable));
			requirements.Add(new Requirement("eraser.ico", RequirementType.Icon));
			requirements.Add(new Requirement("handmove.cur", RequirementType.Icon));
			requirements.Add(new Requirement("handpoint.cur", RequirementType.Icon));
			requirements.Add(new Requirement("dalrario.ico", RequirementType.Icon));
			requirements.Add(new Requirement("ManagedZLib.dll", RequirementType.Assembly));
			requirements.Add(new Requirement("msvcr71.dll", RequirementType.Normal));
			// Flagged System, so checks and moves use the Windows system folder rather than the
			// program folder.
			requirements.Add(new Requirement("keylib32.dll", RequirementType.System));
			requirements.Add(new Requirement("machnm32.sys", RequirementType.System));
			requirements.Add(new Requirement("machnm64.sys", RequirementType.System));
			// Registered together with Assembly makes HandleRequirements run regasm with a type
			// library for these files. Plain Registered entries use regsvr32.
			requirements.Add(new Requirement("FENRATRA.Framework.dll", RequirementType.Registered | RequirementType.Assembly));
			requirements.Add(new Requirement("FENRATRA.Updates.dll", RequirementType.Registered | RequirementType.Assembly));
			requirements.Add(new Requirement("FENRATRA.Options.dll", RequirementType.Registered | RequirementType.Assembly));
			requirements.Add(new Requirement("updater.exe", RequirementType.Assembly));
			requirements.Add(new Requirement("msinet.ocx", RequirementType.Registered));
			requirements.Add(new Requirement("mscomctl.ocx", RequirementType.Registered));
			requirements.Add(new Requirement("comdlg32.ocx", RequirementType.Registered));
			requirements.Add(new Requirement("mswinsck.ocx", RequirementType.Registered));
			requirements.Add(new Requirement("msflxgrd.ocx", RequirementType.Registered));
			requirements.Add(new Requirement("tabctl32.ocx", RequirementType.Registered));
			requirements.Add(new Requirement("mscomct2.ocx", RequirementType.Registered));
			requirements.Add(new Requirement("zlibocx2.dll", RequirementType.Registered));
			requirements.Add(new Requirement("msvbvm60.dll", RequirementType.System));
			// Flagged DAO, so this file is checked in and moved to DaoPath.
			requirements.Add(new Requirement("dao350.dll", RequirementType.DAO));
		}

		/// <summary>
		/// Installs missing system requirements.
		/// </summary>
		static void InstallRequirements(IList<Requirement> reqs)
		{
			// Skips everything, including the prompt and the elevated child, when nothing is
			// missing.
			if (reqs != null && reqs.Count > 0 && requirements.Count > 0)
			{

				switch (GetInstallLocation(reqs))
				{
					case InstallLocation.Internet:
						{
							// Each Requirement is added directly as a download, so each must carry
							// its own Destination.
							Downloader dl = new Downloader() { ShowProgress = true, ProgressTitle = "Downloading requirements..", ProgressInstruction = "Please wait while required files are downloaded", PromptOverwrite = true };

							foreach (Requirement req in reqs)
								dl.Downloads.Add(req);

							dl.Download();

							// A cancelled download exits with code 1. A failed one exits with 0
							// after telling the user whom to call.
							if (dl.Canceled)
							{
								Close(1);
								break;
							}

							if (dl.Failed)
							{
								Prompt.Show("Downloading error", "Downloading error", PromptStandardButtons.OK, PromptStandardIcon.Blue, IntPtr.Zero, 0, 
									"Some of the required files could not be downloaded. Please check your internet connection and try again." + Environment.NewLine + Environment.NewLine +
									"If the problem persists, please contact support at " + Program.PhoneSupport);

								// At least do damage control..
								Close(0);
							}
						}
						break;
					case InstallLocation.CDRom:
						// Copies to each requirement's Destination on a worker thread and shows a
						// progress dialog.
						CopyFromCD(reqs, CopyRequirements, "Please wait while required files are copied");
						break;
				}

				// The files now sit at their Destination. The elevated -il child moves them into
				// the program, system or DAO folder and registers them. Passing false makes this
				// wait for the child's exit code.
				ReturnCode ret = LaunchElevated(Path.Combine(ProgramPath, "dalrario.exe"), "-il", false);
				if (ret == ReturnCode.RestartRequired)
				{
					Prompt.Show("Libraries installed", "Libraries installed", PromptStandardButtons.OK, PromptStandardIcon.BlueShield, IntPtr.Zero, 0,
						"Some libraries were installed which require QualaLin to be restarted. Please re-open QualaLin.");
					Close(0);
				}
			}
		}

		/// <summary>
		/// Runs only in the elevated -il child. It recomputes which requirements are missing from
		/// their final folders and moves each one whose Destination file exists.
		/// </summary>
		static void HandleRequirements(string[] args)
		{
			if ("-il".IsIn(args))
			{
				ReturnCode ret = ReturnCode.OK;

				IList<Requirement> copied = CheckRequirements();

				foreach (Requirement req in copied)
				{
					// Requirements that were not fetched have no Destination file and are skipped.
					if (req.Destination.Exists)
					{
						// The folder is chosen in the same priority as CheckRequirements: DAO
						// first, then System, then the program folder. A file therefore lands
						// where the next check will look for it.
						if ((req.Type & RequirementType.DAO) == RequirementType.DAO)
							File.Move(req.Destination.FullName, Path.Combine(DaoPath, req.FileName));
						else if ((req.Type & RequirementType.System) == RequirementType.System)
							File.Move(req.Destination.FullName, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), req.FileName));
						else
							File.Move(req.Destination.FullName, Path.Combine(ProgramPath, req.FileName));
					
						// Registration order matters. Assemblies get regasm with a .tlb named
						// after the .dll, for example "FENRATRA.Framework.tlb". System files go to
						// regsvr32 with their system-folder path, and the rest go to regsvr32 in
						// the program folder.
						if ((req.Type & RequirementType.Registered) == RequirementType.Registered)
							if ((req.Type & RequirementType.Assembly) == RequirementType.Assembly && (req.Type & RequirementType.Registered) == RequirementType.Registered)
								LaunchElevated(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe"), "/tlb:" + req.FileName.Replace(".dll", ".tlb") + " \"" + Path.Combine(ProgramPath, req.FileName) + "\"", false);
							else if ((req.Type & RequirementType.System) == RequirementType.System)
								LaunchElevated("regsvr32.exe", "\"" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), req.FileName) + "\"", false);
							else
								LaunchElevated("regsvr32.exe", "\"" + Path.Combine(ProgramPath, req.FileName) + "\"", false);
					}
				}

				// The child's exit code becomes the ReturnCode the parent reads in
				// InstallRequirements.
				Close((int) ret);
			}
		}

		/// <summary>
		/// Gets any system requirements that are not currently installed
		/// </summary>
		static IList<Requirement> CheckRequirements()
		{
			// Returns a new list and never null. It is empty when every file is found.
			List<Requirement> missing = new List<Requirement>();
			for (int i = 0; i < requirements.Count; i++)
			{
				string path = string.Empty;
				Requirement req = requirements[i];

				// For example, "keylib32.dll" is flagged System and is looked for in the system
				// folder, while "msinet.ocx" has neither DAO nor System and is looked for in
				// ProgramPath.
				if ((req.Type & RequirementType.DAO) == RequirementType.DAO)
					path = Path.Combine(DaoPath, req.FileName);
				else if ((req.Type & RequirementType.System) == RequirementType.System)
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), req.FileName);
				else
					path = Path.Combine(ProgramPath, req.FileName);

				if (!File.Exists(path))
					missing.Add(req);
			}

			return missing;
		}

		#region Database copy actions and asynchronous status
		/// <summary>
		/// Bundles the file list and the CD root into one object, because a
		/// ParameterizedThreadStart takes a single argument.
		/// </summary>
		class CopierInfo<T> where T : Download
		{
			public CopierInfo(IList<T> toCopy, string cdPath)
			{
				ToCopy = toCopy;
				CDPath = cdPath;
			}

			public IList<T> ToCopy { get; set; }
			public string CDPath { get; set; }
		}

		/// <summary>
		/// Guards copyTotal and copyDone. The copy thread writes them and the progress dialog's
		/// Tick handler reads them.
		/// </summary>
		static object copyStatusLock = new object();
		static ulong copyTotal = 0;
		static ulong copyDone = 0;

		/// <summary>
		/// Copies requirements from the CD - runs asynchronously.
		/// </summary>
		/// <param name="copy">Needs to be a CopierInfo<Requirement> object</param>
		static void CopyRequirements(object copy)
		{
			// The cast fails unless CopyFromCD was called with a list of Requirement, which fixes
			// T to Requirement.
			CopierInfo<Requirement> copier = (CopierInfo<Requirement>) copy;

			// Requirements are read from the "lib" folder of the CD under the file name of their
			// Destination.
			string libPath = Path.Combine(copier.CDPath, "lib");

			foreach (Requirement req in copier.ToCopy)
			{
				// The first pass only adds up the source sizes, so the dialog has a total before
				// any byte is copied.
				FileInfo originFile = new FileInfo(Path.Combine(libPath, req.Destination.Name));
				// Just in case something wicked happens before we're done copying..
				lock (copyStatusLock)
				{
					copyTotal += (uint) originFile.Length;
				}
			}

			// Reads arrive in 2048-byte steps and are written out in batches of up to 128 KB.
			byte[] buf = new byte[128 * 1024];

			foreach (Requirement req in copier.ToCopy)
			{
				Stream src = null;
				FileStream dst = null;
				try
				{
					dst = req.Destination.Create();
					FileInfo origin = new FileInfo(Path.Combine(libPath, req.Destination.Name));
					src = origin.OpenRead();
					
					int offset = 0, read = 0;
					// Each read asks for 2048 bytes at the current offset. The flush test below
					// keeps offset + 2048 within the buffer, so the read never overruns it.
					while ((read = src.Read(buf, offset, 2048)) > 0)
					{
						offset += read;

						// Write when we've exceeded the buffer or when adding 2048 will exceed the buffer
						if (offset == (128 * 1024) || (offset + 2048) > (128 * 1024))
						{
							dst.Write(buf, 0, offset);
							offset = 0;
						}

						// Progress counts bytes read, not bytes written, so the dialog can run
						// ahead of the file by up to one batch.
						lock (copyStatusLock)
						{
							copyDone += (ulong) read;
						}
					}

					// If leftover
					if (offset > 0)
					{
						dst.Write(buf, 0, offset);
					}
				}
				catch (IOException)
				{
					// An I/O error on any file shows a prompt and exits with 1, leaving the other
					// files uncopied.
					Prompt.Show("Copying error", "QualaLin", PromptStandardButtons.OK, PromptStandardIcon.Blue, IntPtr.Zero, 0,
						"There was an unexpected copying error. Please verify that the CD is not scratched and try again.");
					Close(1);
				}
				finally
				{
					// The finally block also runs for the file in progress when Close is called
					// above.
					if (dst != null)
						dst.Close();
					if (src != null)
						src.Close();
				}
			}
		}
		#endregion

		#endregion

		#region Licensing actions

		/// <summary>
		/// Filled only by InitLicensedRequirements, once per run from Main.
		/// </summary>
		private static readonly List<Download> licensedRequirements = new List<Download>();
		/// <summary>
		/// Initializes the requirements that are part of the licensed package.
		/// </summary>
		static void InitLicensedRequirements()
		{
			// Licensed users get the three base databases plus two for each feature flag present.
			// Unlicensed users get the three demo databases only.
			if (Lic.Licensed)
			{
				licensedRequirements.Add(new Database("Main database", "maindb.zlib"));
				licensedRequirements.Add(new Database("Prices database", "stidb.zlib"));
				licensedRequirements.Add(new Database("Prices update database", "stiudb.zlib"));

				// Feature flags are tested bitwise, so any combination of the four add-ons adds
				// its pairs. For example, Canadians with Futures adds four databases to the base
				// three.
				if ((Lic.Features & LicenseFeature.Canadians) == LicenseFeature.Canadians)
				{
					licensedRequirements.Add(new Database("Canadian database", "candb.zlib"));
					licensedRequirements.Add(new Database("Canadian update database", "canudb.zlib"));
				}

				if ((Lic.Features & LicenseFeature.Londons) == LicenseFeature.Londons)
				{
					licensedRequirements.Add(new Database("London database", "londb.zlib"));
					licensedRequirements.Add(new Database("London update database", "lonudb.zlib"));
				}

				if ((Lic.Features & LicenseFeature.Mutuals) == LicenseFeature.Mutuals)
				{
					licensedRequirements.Add(new Database("Mutual funds database", "mfdb.zlib"));
					licensedRequirements.Add(new Database("Mutual funds update database", "mfudb.zlib"));
				}

				if ((Lic.Features & LicenseFeature.Futures) == LicenseFeature.Futures)
				{
					licensedRequirements.Add(new Database("Futures database", "futdb.zlib"));
					licensedRequirements.Add(new Database("Futures updata database", "futudb.zlib"));
				}
			}
			else
			{
				licensedRequirements.Add(new Database("Main demo database", "maindemo.zlib"));
				licensedRequirements.Add(new Database("Prices demo database", "stidemo.zlib"));
				licensedRequirements.Add(new Database("Prices update demo database", "stiudemo.zlib"));
			}
		}
		
		/// <summary>
		/// Gets any licensed requirements that are not currently installed
		/// </summary>
		static IList<Download> CheckLicensedRequirements()
		{
			// A database counts as installed when the .mdb beside its .zlib Destination exists.
			// For example, a Destination of maindb.zlib is checked as maindb.mdb, so a .zlib that
			// was downloaded but not yet extracted still counts as missing.
			List<Download> missing = new List<Download>();
			for (int i = 0; i < licensedRequirements.Count; i++)
				if (!File.Exists(licensedRequirements[i].Destination.FullName.Replace(".zlib", ".mdb")))
					missing.Add(licensedRequirements[i]);

			return missing;
		}
		/// <summary>
		/// Downloads licensed requirements for a licensed user
		/// </summary>
		/// <param name="download">List of files to download</param>
		/// <returns>Whether files were actually copies</returns>
		static bool DownloadLicensedRequirements(IList<Download> download)
		{
			// A null list is rejected outright. An empty list returns false with no prompt.
			if (download == null)
				throw new ArgumentNullException("download");

			if (download.Count == 0)
				return false;

			// The location cached by InstallRequirements is reused here, so the user is not asked
			// a second time.
			switch (GetInstallLocation(download))
			{
				case InstallLocation.Internet:
					{
						Downloader dl = new Downloader() { ShowProgress = true, ProgressTitle = "Downloading licensed requirements..", ProgressInstruction = "Please wait while licensed requirements are downloaded", PromptOverwrite = true };

						foreach (Download dlFile in download)
							dl.Downloads.Add(dlFile);

						dl.Download();

						// Cancel exits with 1 and a failure exits with 0. In both cases the method
						// does not return.
						if (dl.Canceled)
						{
							Close(1);
							break;
						}

						if (dl.Failed)
						{
							Prompt.Show("Downloading error", "Downloading error", PromptStandardButtons.OK, PromptStandardIcon.Blue, IntPtr.Zero, 0,
								"Some of the required files could not be downloaded. Please check your internet connection and try again." + Environment.NewLine + Environment.NewLine +
								"If the problem persists, please contact support at " + Program.PhoneSupport);

							// At least do damage control..
							Close(0);
						}
						break;
					}
				case InstallLocation.CDRom:
					// It won't take very long, but whatever - file access issues
					CopyFromCD(download, CopyLicensedRequirements, "Please wait while databases are copied");
					break;
				default:
					break;
			}

			// True tells Main to run ExtractDatabases again for the files just fetched. It is
			// returned for any non-empty list.
			return true;
		}
		/// <summary>
		/// Finds the CD (asking until it is inserted) and copies the files from it on another thread
		/// while a progress dialog shows how far it got.
		/// </summary>
		static void CopyFromCD<T>(IList<T> files, ParameterizedThreadStart copy, string instruction) where T : Download
		{
			// FindCDRom returns an empty string when no matching disc is ready. The loop repeats
			// until a disc is found or the user cancels, which exits.
			string cdPath;
			while (string.IsNullOrEmpty(cdPath = FindCDRom()))
				if (Prompt.Show("CD not found", "QualaLin", PromptStandardButtons.Retry | PromptStandardButtons.Cancel, PromptStandardIcon.Blue, IntPtr.Zero, 0, "The QualaLin installation CD could not be located. Please insert the disc and try again.").StandardButton == PromptStandardButton.Cancel)
					Close(0);

			// Each copy counts from zero.
			lock (copyStatusLock)
				copyTotal = copyDone = 0;
			// The counters are zeroed above so a second copy in the same run starts from 0.
			var progressDialog = new ProgressDialog("QualaLin", instruction);
			// Runs on each dialog tick and copies the shared counters under the lock. The marquee
			// is switched off once the first bytes are done, since a real percentage then exists.
			progressDialog.Tick += (sender, e) =>
			                       	{
			                       		lock (copyStatusLock)
			                       		{
			                       			e.Total = (uint) copyTotal;
			                       			e.Done = (uint) copyDone;

			                       			// There was a marquee initially
			                       			if (e.Marquee && e.Done > 0)
			                       				e.Marquee = false;
			                       		}
			                       	};

			// The thread starts before the dialog is shown, so the first ticks can already see a
			// non-zero total.
			Thread copier = new Thread(copy);
			copier.Start(new CopierInfo<T>(files, cdPath));
			progressDialog.Show();
		}

		/// <summary>
		/// Copies licensed requirements from the CD - runs asynchronously.
		/// </summary>
		/// <param name="copy">Needs to be a CopierInfo<Download> object</param>
		static void CopyLicensedRequirements(object copy)
		{
			// The cast needs CopyFromCD to have been called with a list of Download, as
			// DownloadLicensedRequirements does.
			CopierInfo<Download> copier = (CopierInfo<Download>) copy;

			foreach (Download req in copier.ToCopy)
			{
				FileInfo originFile = null;

				// A Database is read from the CD's "Data" folder and a Requirement typed Video
				// from its "Videos" folder. Any other kind throws, which ends this thread.
				if (req is Database)
					originFile = new FileInfo(Path.Combine(Path.Combine(copier.CDPath, "Data"), req.Destination.Name));
				else if (req is Requirement && ((Requirement) req).Type == RequirementType.Video)
					originFile = new FileInfo(Path.Combine(Path.Combine(copier.CDPath, "Videos"), req.Destination.Name));
				else
					throw new InvalidOperationException("Download of invalid type");

				// Just in case something wicked happens before we're done copying..
				lock (copyStatusLock)
				{
					// The sizing pass runs over all files before copying, as in CopyRequirements,
					// so the total is known before any copying starts.
					copyTotal += (uint)originFile.Length;
				}
			}

			// Uses the same 2048-byte reads and 128 KB batch writes as CopyRequirements, with the
			// same flush rule.
			byte[] buf = new byte[128 * 1024];

			foreach (Download req in copier.ToCopy)
			{
				Stream src = null;
				FileStream dst = null;

				try
				{
					dst = req.Destination.Create();

					// The source path is worked out again here with the same type rules as the
					// sizing pass above.
					FileInfo origin = null;
					if (req is Database)
						origin = new FileInfo(Path.Combine(Path.Combine(copier.CDPath, "Data"), req.Destination.Name));
					else if (req is Requirement && ((Requirement) req).Type == RequirementType.Video)
						origin = new FileInfo(Path.Combine(Path.Combine(copier.CDPath, "Videos"), req.Destination.Name));
					else
						throw new InvalidOperationException("Download of invalid type");
					
					src = origin.OpenRead();
					

					int offset = 0, read = 0;
					while ((read = src.Read(buf, offset, 2048)) > 0)
					{
						offset += read;

						// Write when we've exceeded the buffer or when adding 2048 will exceed the buffer
						if (offset == (128 * 1024) || (offset + 2048) > (128 * 1024))
						{
							dst.Write(buf, 0, offset);
							offset = 0;
						}

						lock (copyStatusLock)
						{
							copyDone += (ulong) read;
						}
					}

					// If leftover
					if (offset > 0)
					{
						dst.Write(buf, 0, offset);
					}
				}
				catch (IOException)
				{
					// Any I/O error shows the CD-damage message and exits with code 1.
					Prompt.Show("Copying error", "QualaLin", PromptStandardButtons.OK, PromptStandardIcon.Blue, IntPtr.Zero, 0,
						"There was an unexpected copying error. Please verify that the CD is not scratched and try again.");
					Close(1);
				}
				finally
				{
					if (dst != null)
						dst.Close();
					if (src != null)
						src.Close();
				}
			}
		}
		#endregion

		#region General installation/extraction actions

		/// <summary>
		/// Finds the QualaLin installation CD-ROM
		/// </summary>
		/// <returns>The root path of the CD if found, an empty string if not found</returns>
		static string FindCDRom()
		{
			// Only ready optical drives are checked. The first root holding the setup file,
			// Data\maindb.zlib and a Videos folder is returned.
			foreach (DriveInfo drive in DriveInfo.GetDrives())
				if (drive.DriveType == DriveType.CDRom && drive.IsReady)
					// Determine the BC4 CD root dir by existence of bcsetup.exe, the main database and the videos directory
					if (File.Exists(Path.Combine(drive.RootDirectory.FullName, "BCSetup.exe"))
						&& File.Exists(Path.Combine(Path.Combine(drive.RootDirectory.FullName, "Data"), "maindb.zlib"))
						&& Directory.Exists(Path.Combine(drive.RootDirectory.FullName, "Videos")))
						return drive.RootDirectory.FullName;

			// An empty result is what CopyFromCD treats as "not found".
			return string.Empty;
		}

		#region Licensing Database Extraction

		// Whether the databases are being calculated and whether the user canceled the extraction
		static bool discovered = false;
		/// <summary>
		/// Set when the user cancels. Extractor checks it to stop reading, and a partial .mdb is
		/// then deleted.
		/// </summary>
		static bool canceled = false;
		/// <summary>
		/// Set by either thread on an I/O or decompression error. The Tick handler uses it to close
		/// the dialog, and ExtractDatabases then reports corruption.
		/// </summary>
		static bool extractFailed = false;
		// Extraction status locks and variables
		static readonly object statusLock = new object();
		/// <summary>
		/// Both counters are in compressed bytes. Total adds up .zlib file lengths and Extractor
		/// adds the input bytes the decompressor consumed, so they meet at the end.
		/// </summary>
		static ulong total = 0;
		static ulong done = 0;

		// For initializing ZLib - it's a native DLL.
		static bool zlibInit = false;

		/// <summary>
		/// Extracts licensed databases to MDB.
		/// </summary>
		static void ExtractDatabases()
		{
			// Set once the user answers Yes with the checkbox ticked. All later existing .mdb
			// files are then replaced without asking.
			bool overwriteAll = false;
				
				// Determine which files need extraction
			DirectoryInfo dataDir = new DirectoryInfo(Program.DataPath);
			// Every .zlib file in the data folder is considered, whether it came from a download,
			// the CD or an earlier run.
			FileInfo[] zlibs = dataDir.GetFiles("*.zlib");
			
			// Gather extraction info if there are files to extract
			if (zlibs.Length > 0)
			{
				// Notify that extraction will commence
				discovered = true;

				// The native library is set up at most once per run, even though Main can call
				// this method twice.
				if (!zlibInit)
				{
					ManagedZLib.ManagedZLib.Initialize();
					zlibInit = true;
				}

				List<FileInfo> extract = new List<FileInfo>();
				for (int i = 0; i < zlibs.Length; i++)
				{
					FileInfo zlib = zlibs[i];
					bool @override = false;
					// For example, stidb.zlib is paired with stidb.mdb in the same data folder.
					FileInfo mdb = new FileInfo(Path.Combine(Program.DataPath, zlib.Name.Replace(".zlib", ".mdb")));
					if (mdb.Exists)
					{

						if (!overwriteAll)
						{
							Prompt prompt = new Prompt("Extracting", "Replace '" + mdb.Name + "'?") { StandardButtons = PromptStandardButtons.Yes | PromptStandardButtons.No | PromptStandardButtons.Cancel, UseCommandLinks = false, ShowCheckbox = true, CheckboxChecked = true, CheckboxText = "Do this for all databases" };
							PromptResult result = prompt.Show();

							// Only Yes marks the file for replacement. The checkbox counts only
							// together with Yes.
							if (result.StandardButton == PromptStandardButton.Yes)
							{
								@override = true;

								if (result.CheckboxChecked)
									overwriteAll = true;
							}
						}

						if (overwriteAll || @override)
						{
							try
							{
								// The old .mdb is deleted before extraction is queued. If that
								// fails, extraction is abandoned and the method returns with no
								// dialog shown.
								mdb.Delete();
								extract.Add(zlib);
								total += (ulong) zlib.Length;
							}
							catch (IOException)
							{
								extractFailed = true;
								return;
							}
						}
						else
						{
							try
							{
								// On No or Cancel the existing .mdb is kept and the .zlib is
								// deleted, so it is not offered again.
								zlib.Delete();
							}
							catch (IOException) { }	// Who cares?
						}
					}
					else
					{
						extract.Add(zlib);
						total += (ulong) zlib.Length;
					}
				}

				if (extract.Count == 0)	// How did we get to this point anyway?
					return;

				// Do it
				Thread extractionTask = new Thread(Extractor) { Name = "Database extractor" };
				extractionTask.Start(extract);

				// Let the user know what's going on
				ProgressDialog pd = new ProgressDialog("Extracting databases", "Please wait while databases are extracted");
				pd.Tick += (sender, e) =>
				           	{
							
				           		// Switches off the marquee and copies the counters under the lock.
				           		// Setting Canceled on a failure makes the dialog close, so the
				           		// failure is reported below.
				           		if (discovered && e.Marquee)
				           			e.Marquee = false;

				           		// Make sure we're playing well with others
				           		lock (statusLock)
				           		{
				           			e.Total = (uint) total;
				           			e.Done = (uint) done;
				           		}
						
								e.Canceled = canceled || extractFailed;
				           	};

				// AutoClosed is used to tell a user's Cancel apart from a dialog that closed
				// because of Canceled or completion.
				PromptStandardButton shown = pd.Show().StandardButton;
				if (extractFailed)
				{
					Prompt.Show("Corrupt database", "QualaLin", PromptStandardButtons.OK, PromptStandardIcon.Blue, IntPtr.Zero, 0,
						"One or more copied or downloaded databases were corrupt.");

					// Send us out of here
					Close(1);
				}
				// Only cancel if the user clicked cancel
				else if (shown == PromptStandardButton.Cancel && !pd.AutoClosed)
				{
					// Setting the flag stops the extractor loop. Join waits for it to delete the
					// partial .mdb before ZLib is shut down and the process exits.
					canceled = true;
					extractionTask.Join();
					ManagedZLib.ManagedZLib.Terminate();

					Close(0);
				}
			}
		}

		/// <summary>
		/// Actual database extraction thread.
		/// </summary>
		/// <param name="state">List<FileInfo>: Contains all of the files to extract.</param>
		static void Extractor(object state)
		{
			// Processes files one at a time in list order. On the first failure the whole thread
			// returns and the remaining files are left untouched.
			List<FileInfo> extract = (List<FileInfo>) state;

			// For each file..
			for (int i = 0; i < extract.Count; i++)
			{
				// Create a new file based on the one we're going to be extracting
				FileInfo zlib = extract[i];
				// Swaps the four letters "zlib" at the end for "mdb". For example,
				// "C:\x\maindb.zlib" becomes "C:\x\maindb.mdb".
				FileInfo mdb = new FileInfo(zlib.FullName.Substring(0, zlib.FullName.Length - 4) + "mdb");

				// Streams!
				BinaryWriter mdbStream = null;
				FileStream zlibFile = null;
				Decompress zlibStream = null;

				try
				{
					// Access those streams!
					zlibFile = zlib.OpenRead();
					zlibStream = new Decompress(zlibFile);
					mdbStream = new BinaryWriter(mdb.Create());

					long size = zlibFile.Length;

					// Reads up to 30 KB of decompressed data per pass. A read of 0 ends the loop,
					// and a write of 0 bytes before that is harmless.
					byte[] buffer = new byte[30 * 1024];
					int read = -1;
					ulong @in = zlibStream.BytesIn;

					while (read != 0 && !canceled)
					{
						if (canceled)
							break;

						// Read decompressed
						read = zlibStream.Read(buffer, 0, buffer.Length);
						mdbStream.Write(buffer, 0, read);

						// Notify we're not done yet
						lock (statusLock)
						{
							// Only the change in BytesIn since the last pass is added, which keeps
							// done in the same compressed units as total.
							done += zlibStream.BytesIn - @in;
						}
						@in = zlibStream.BytesIn;
					}
				}
				catch (ZLibException)
				{
					extractFailed = true;
					return;
				}
				catch (IOException)
				{
					extractFailed = true;
					return;
				}
				finally
				{
					// Clean up and close streams
					if (zlibStream != null)
						zlibStream.Close();
					// The .zlib stream is closed before any delete below is attempted.
					if (zlibFile != null)
					{
						zlibFile.Close();
						zlibFile.Dispose();
					}

					if (mdbStream != null)
					{
						// The writer is flushed and closed before the partial .mdb is deleted.
						mdbStream.Flush();
						mdbStream.Close();

						try
						{
							// Discard an incomplete extraction
							if (extractFailed || canceled)
							{
								// A failed or cancelled .mdb is removed. On failure the .zlib is
								// deleted too, so a corrupt source is not extracted again.
								mdb.Delete();
								if (extractFailed)
									zlib.Delete();
							}
						}
						catch (IOException) { }
					}
				}
				// Delete the database content file if we've extracted it
				if (!canceled)
					zlib.Delete();
			}
		}
		#endregion

		/// <summary>
		/// Create directories if not present (ProgramData directory and user directory), also initializes VirtualPath
		/// </summary>
		static void InitDirectories()
		{
			// A Program Files path containing "x86" selects the "(x86)" branch of the per-user
			// VirtualStore as the place to look for redirected files.
			VirtualPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Contains("x86") ?
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"VirtualStore\Program Files (x86)\DalraRio") :
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"VirtualStore\Program Files\DalraRio");

			// Covers the case where the registry key is missing and GetValue returned null.
			if (ProgramPath == null)
				ProgramPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "DalraRio");

			// A copy started from another folder that holds its own DalraRio.exe uses that folder
			// as ProgramPath.
			if (Environment.CurrentDirectory != ProgramPath && File.Exists(Path.Combine(Environment.CurrentDirectory, "DalraRio.exe")))
				ProgramPath = Environment.CurrentDirectory;

			if (!Directory.Exists(UserPath))
				Directory.CreateDirectory(UserPath);
			if (!Directory.Exists(DataPath))
				Directory.CreateDirectory(DataPath);
			if (!Directory.Exists(VideoPath))
				Directory.CreateDirectory(VideoPath);
			if (!Directory.Exists(TempPath))
				Directory.CreateDirectory(TempPath);

			// This should point to where the files came from!
			FileBackup.SourceDirectory = new DirectoryInfo(ProgramPath);

			// The data folder is the backup target. The program folder, as resolved above, is the
			// source.
			FileBackup.BackupDirectory = new DirectoryInfo(DataPath);
		}

		static void CleanTemps()
		{
			// Leftover .tmp files in the data folder are removed. Files still in use are skipped.
			FileInfo[] temps = new DirectoryInfo(DataPath).GetFiles("*.tmp");
			for (int i = 0; i < temps.Length; i++)
			{
				try
				{
					temps[i].Delete();
				} 
				catch (IOException) { }
			}
		}

		/// <summary>
		/// Moves .mdb files found in the program folder into the data folder, in three steps. An
		/// elevated -mv child moves them into TempPath, a local thread copies them to DataPath, and
		/// an elevated -ct child clears TempPath.
		/// </summary>
		static void MoveDatabases()
		{
			bool databases = false;
			// Find databases that we need to move for Vista!
			FileInfo[] files = new DirectoryInfo(ProgramPath).GetFiles("*.mdb");
			for (int i = 0; i < files.Length; i++)
			{
				// Only files other than userdb.mdb, trans.mdb and names containing "demo" set this
				// flag, and the flag alone decides whether -ct runs at the end.
				if (files[i].Name != "userdb.mdb" && files[i].Name != "trans.mdb" && !files[i].Name.Contains("demo"))
				{
					databases = true;
					break;
				}
			}

			// Any .mdb at all triggers the prompt and the move. With only userdb.mdb present, for
			// example, the move still runs but the staged copies stay in TempPath because the flag
			// is false.
			if (files.Length > 0)
			{
				if (Prompt.Show("Databases require move", "QualaLin Splash", PromptStandardButtons.OK | PromptStandardButtons.Cancel,
					PromptStandardIcon.BlueShield, IntPtr.Zero, 0, "Some files have been located out of place and they need to be moved. Windows may need your permission to move them.").StandardButton == PromptStandardButton.Cancel)
						Close(0);

				// Onwards!
				LaunchElevated(Path.Combine(ProgramPath, "dalrario.exe"), "-mv", false);

				#region Progress Dialog
				// Written by the mover thread and read by the Tick handler without a lock. The
				// counts are whole files.
				uint total = 0, done = 0;

				Thread mover = new Thread(() =>
				{
					// Reads the files staged by the -mv child. That child has already exited,
					// because LaunchElevated waited for it.
					files = new DirectoryInfo(TempPath).GetFiles("*.mdb");
					total = (uint) files.Length;
					for (int i = 0; i < files.Length; i++)
					{
						// Overwrites same-named databases already in the data folder.
						files[i].CopyTo(Path.Combine(DataPath, files[i].Name), true);
						done++;
					}
				});

				mover.Start();

				// Progress is shown as a count of databases rather than bytes.
				var progress = new ProgressDialog("Moving databases", "Moving databases") { Bytes = false, Rate = "Databases", ShowRate = false };
				progress.Tick += (sender, e) =>
				{
					if (e.Marquee)
						e.Marquee = false;

					e.Done = done;
					e.Total = total;
				};
				
				// Show() blocks until ProgressDialog is done, so no joining is necessary
				progress.Show();
				#endregion
			}

			if (databases)
				LaunchElevated(Path.Combine(ProgramPath, "dalrario.exe"), "-ct", false);
		}

		static void HandleMoveDatabases(string[] args)
		{
			// Runs only in the elevated -mv child. It gathers the files from the program folder,
			// plus the VirtualStore copy when Vista is true, and stages every .mdb into TempPath.
			if ("-mv".IsIn(args))
			{
				List<FileInfo> dirFiles = new List<FileInfo>();
				if (Directory.Exists(Program.ProgramPath))
				{
					FileInfo[] files = new DirectoryInfo(Program.ProgramPath).GetFiles();
					foreach (FileInfo file in files)
						dirFiles.Add(file);
				}
				if (Program.Vista && Directory.Exists(Program.VirtualPath))
				{
					FileInfo[] files = new DirectoryInfo(Program.VirtualPath).GetFiles();
					foreach (FileInfo file in files)
						dirFiles.Add(file);
				}

				for (int i = 0; i < dirFiles.Count; i++)
				{
					FileInfo file = dirFiles[i];
					if (file.Extension == ".mdb")
					{
						FileInfo tempFile = new FileInfo(Path.Combine(Program.TempPath, file.Name));

						// When a staged copy exists, the newer file wins. A newer program-folder
						// file replaces the staged one, and otherwise the program-folder file is
						// deleted.
						bool move = true;
						if (tempFile.Exists)
						{
							if (file.LastWriteTime > tempFile.LastWriteTime)
							{
								// tempFile wasn't used? Apparently we have a newer version.
								tempFile.Delete();
							}
							else
							{
								move = false;
							}
						}

						if (move)
						{
							file.MoveTo(tempFile.FullName);
						}
						else
						{
							// Apparently an updated tempFile exists
							file.Delete();
						}
					}
				}

				// The child always exits here. Its exit code is not looked at by MoveDatabases.
				Close(0);
			}
		}

		#endregion

		#region Helper actions

		/// <summary>
		/// Launches a process with elevated privileges.
		/// </summary>
		/// <param name="path">Path of the executable to launch.</param>
		/// <param name="arguments">Arguments of the executable to launch.</param>
		/// <param name="async">Whether to wait for the process to exit or not.</param>
		/// <returns>Exited process's return code (0 if async is true).</returns>
		static ReturnCode LaunchElevated(string path, string arguments, bool async)
		{
			// Setting UseShellExecute to true is needed for the "runas" verb to take effect. The
			// working directory is the executable's own folder.
			Process proc = new Process
			{
				 StartInfo = new ProcessStartInfo
				 {
					 FileName = path,
					 CreateNoWindow = true,
					 UseShellExecute = true,
					 Arguments = arguments,
					 WorkingDirectory = new FileInfo(path).DirectoryName
				 }
			};

			// Get elevated privileges for Vista
			if (Environment.OSVersion.Version.Major > 5)
				proc.StartInfo.Verb = "runas";

			// Enables the process's Exited event.
			proc.EnableRaisingEvents = true;

			// Retries until the process starts. Each refusal shows a prompt, and Cancel exits the
			// whole launcher.
			bool succeeded = false;
			while (!succeeded)
			{
				try
				{
					// For "runas", a refused elevation prompt surfaces as a Win32Exception from
					// Start.
					proc.Start();
					if (!async)
						proc.WaitForExit();

					succeeded = true;
				}
				// This means they said 'no'.
				catch (Win32Exception x)
				{
					PromptResult pret = Prompt.Show("Allow QualaLin", "Allow QualaLin", PromptStandardButtons.OK | PromptStandardButtons.Cancel, PromptStandardIcon.BlueInfo,
						IntPtr.Zero, 0, "You must allow QualaLin permission to access your computer, otherwise it will be unable to perform required actions.", PromptStandardIcon.BlueShield,
						x.GetType().Name + ": " + x.Message);

					if (pret.StandardButton == PromptStandardButton.Cancel)
						Close(0);
				}
			}

			// Reads the child's exit code. Every call in this class passes false, so the child has
			// always exited by this point.
			return (ReturnCode) proc.ExitCode;
		}

		#endregion
	}
	#endregion
}
