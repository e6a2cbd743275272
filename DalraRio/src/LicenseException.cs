using System;

namespace Splash {
	/// <summary>
	/// Base of the licensing errors that the launcher reports to the user.
	/// </summary>
	public class LicenseException : Exception {
		public LicenseException() : base( "A licensing error occured." ) {
		}
	}

	/// <summary>
	/// The licence store says the system clock was set back.
	/// </summary>
	public class LicenseSystemClockException : LicenseException {
	}
}
