using System;
using System.Runtime.InteropServices;
using FENRATRA.Utils;

namespace FENRATRA.Updates {
	/// <summary>
	/// Defines the different actions that can be performed on a file.
	/// </summary>
	[Guid("830F82F1-9EB4-4786-9A00-E88357E80630")]
	public enum FileChangeAction {
		/// <summary>
		/// Add a file to the application.
		/// </summary>
		Add = 1,

		/// <summary>
		/// Update an existing file in the application.
		/// </summary>
		Update = 2,

		/// <summary>
		/// Delete a file from the application.
		/// </summary>
		Delete = 3
	}
}
