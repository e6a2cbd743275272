using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	/// <summary>
	/// Defines how the updater is configured from COM clients.
	/// The interface GUID and each DispId are what late-bound COM clients bind to, so changing
	/// either breaks existing callers.
	/// </summary>
	[ComVisible(true)]
	[Guid("74E039CD-2621-4507-A376-490EE9E40EEF")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdater {
		[DispId(1)] string Product { get; set; }
		[DispId(2)] string Exe { get; set; }
		[DispId(3)] int Frequency { get; set; }
		[DispId(4)] int Revision { get; set; }

		/// <summary>
		/// Overloads are distinct to IDispatch only by DispId, so each overload needs its own
		/// number.
		/// </summary>
		[DispId(5)] void StartListener();
		[DispId(6)] void StartListener(int frequency);
		[DispId(7)] void StopListener();

		[DispId(8)] UpdateCollection CheckUpdates();
		[DispId(9)] UpdateCollection CheckUpdates(bool displayErrors);
		/// <summary>
		/// The out parameter reaches COM clients as a by-reference argument.
		/// </summary>
		[DispId(10)] UpdateCollection CheckUpdates(bool displayErrors, out bool errors);

		[DispId(11)] void Update(
			UpdateCollection updates,
			AdapterCollection adapters);

		[DispId(12)] bool DownloadUpdates(
			UpdateCollection updates,
			AdapterCollection adapters);
		[DispId(13)] bool DownloadUpdates(
			UpdateCollection updates,
			AdapterCollection adapters,
			bool showDialog);

		[DispId(14)] void ApplyUpdates(
			UpdateCollection updates,
			AdapterCollection adapters);

		/// <summary>
		/// Sets the root URI used to find update files.
		/// </summary>
		/// <param name="uri"></param>
		[DispId(15)] void SetRootUri(String uri);

		/// <summary>
		/// Sets the source directory.
		/// </summary>
		/// <param name="sourcedir"></param>
		[DispId(16)] void SetSourceDir(String sourcedir);

		/// <summary>
		/// Sets the backup directory.
		/// </summary>
		/// <param name="backupdir"></param>
		[DispId(17)] void SetBackupDir(String backupdir);

		/// <summary>
		/// Sets the mode the updater is in.
		/// </summary>
		/// <param name="mode"></param>
		[DispId(18)] void SetMode(UpdaterMode mode);

		/// <summary>
		/// Inform the updater's parent window.
		/// The handle is taken as a 32-bit int, so it carries only the low half of a window handle
		/// in a 64-bit process.
		/// </summary>
		/// <param name="hWnd"></param>
		[DispId(19)] void SetParentWindow(int hWnd);
	}

	/// <summary>
	/// Event sink interface; clients handling these events must match these DispIds.
	/// </summary>
	[Guid("1ED9B0DC-3776-4a72-AAB9-3D69B5B5D8EA")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] 
	public interface IUpdaterEvents
	{
		[DispId(1)]
		void UpdatesAvailable(UpdateCollection updates);

		[DispId(2)]
		void UpdatesDownloaded(UpdateCollection updates, AdapterCollection adapters);
	}
}
