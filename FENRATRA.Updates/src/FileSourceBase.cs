using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	/// <summary>
	/// Defines the directories used to update various files.  This can be used for user-writeable or
	/// system-writeable files.
	/// </summary>
	[Guid("C6494E07-A5F0-4A6B-AFDD-9E65A09C74D4")]
	public enum FileSourceBase {
		/// <summary>
		/// Automatically pick the path where the file will most likely be found.  Used for application files.
		/// </summary>
		Current = 0,

		/// <summary>
		/// Uses Environment.SpecialFolder.CommonApplicationData as a base for file management.
		/// </summary>
		AllUsersData = 35, // CommonApplicationData

		/// <summary>
		/// Uses Environment.SpecialFolder.ApplicationData as a base for file management.
		/// </summary>
		RoamingData = 26, // ApplicationData

		/// <summary>
		/// Uses Environment.SpecialFolder.LocalApplicationData as a base for file management.
		/// </summary>
		LocalData = 28, // LocalApplicationData

		/// <summary>
		/// Uses Environment.SpecialFolder.System as a base for file management.
		/// </summary>
		SystemDir = 37, // System

		/// <summary>
		/// Uses Environment.SpecialFolder.CommonProgramFiles as a base for file management.
		/// </summary>
		CommonProgramFiles = 43// CommonProgramFiles
	}
}
