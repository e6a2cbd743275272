using System;
using System.IO;

namespace Splash {

	public class Requirement : FENRATRA.Net.Download {
		
		private readonly RequirementType type;

		public Requirement( String fileName, RequirementType type ) {

			// Videos are fetched from the Videos subfolder and saved in a Videos subfolder of the
			// data folder. Every other type goes straight into the data folder.
			if ( type == RequirementType.Video ) {
				this.Uri = new Uri( Program.DownloadDir + "Videos/" + fileName );
				this.Destination = new FileInfo( Path.Combine( Path.Combine( Program.DataPath, "Videos" ), fileName ) );
			} else {
				this.Uri = new Uri( Program.DownloadDir + fileName );
				this.Destination = new FileInfo( Path.Combine( Program.DataPath, fileName ) );
			}

			this.type = type;
		}

		public RequirementType Type {
			get {
				return this.type;
			}
		}

		/// <summary>
		/// Read from the destination, so it holds only the last path component.
		/// </summary>
		public String FileName {
			get {
				return this.Destination.Name;
			}
		}

		public override String ToString() {
			return this.FileName;
		}

	}
}

namespace Splash {
	/// <summary>
	/// What a requirement is and where it goes; tested with masks, Video alone.
	/// </summary>
	[Flags]
	public enum RequirementType {
		Executable = 1 << 0,
		Icon = 1 << 1,
		Assembly = 1 << 2,
		Normal = 1 << 3,
		System = 1 << 4,
		Registered = 1 << 5,
		DAO = 1 << 6,
		Video = 1 << 7
	}

	/// <summary>
	/// Where missing files are taken from; None until the user chooses.
	/// </summary>
	public enum InstallLocation {
		None,
		Internet,
		CDRom
	}

	/// <summary>
	/// Exit codes of the launcher's elevated runs; RestartRequired is Windows' ERROR_SUCCESS_REBOOT_REQUIRED.
	/// </summary>
	public enum ReturnCode {
		OK = 0,
		RestartRequired = 3010
	}
}
