using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	/// <summary>
	/// Defines how the updater is configured from COM clients.
	/// </summary>
	[ComVisible(true)]
	[Guid("1F160525-8A5E-4e0d-BAD2-CDBB13E4F568")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdater {
		/// <summary>
		/// Sets the root URI used to find update files.
		/// </summary>
		/// <param name="uri"></param>
		void SetRootUri(String uri);

		/// <summary>
		/// Sets the backup directory.
		/// </summary>
		/// <param name="backupdir"></param>
		void SetBackupDir(String backupdir);

		/// <summary>
		/// Sets the source directory.
		/// </summary>
		/// <param name="sourcedir"></param>
		void SetSourceDir(String sourcedir);

		/// <summary>
		/// Sets the mode the updater is in.
		/// </summary>
		/// <param name="mode"></param>
		void SetMode(UpdaterMode mode);

		/// <summary>
		/// Inform the updater's parent window.
		/// </summary>
		/// <param name="hWnd"></param>
		void SetParentWindow(int hWnd);
	}
}
