/*
 * Holds the numeric code returned by a failing key-library call, exposed through ErrorNumber.
 */
namespace Splash {
	public class LicenseConfigException : LicenseException {
		
		private readonly int errorNumber;

		public LicenseConfigException( int errorNumber ) {
			this.errorNumber = errorNumber;
		}

		public int ErrorNumber {
			get {
				return this.errorNumber;
			}
		}
	}
}
