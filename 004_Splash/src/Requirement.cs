using System;
using System.IO;

namespace Splash {

	public class Requirement : FENRATRA.Net.Download {
		
		private readonly RequirementType type;

		public Requirement( String fileName, RequirementType type ) {

			// Videos are fetched from the Videos subfolder and saved in a Videos subfolder of the
			// data folder. Every other type goes straight into the data folder.
			if ( type == RequirementType.Video ) {
				this.Uri = new Uri( "https://downloads.example/Downloads/Videos/" + fileName );
				this.Destination = new FileInfo( Path.Combine( Path.Combine( Program.DataPath, "Videos" ), fileName ) );
			} else {
				this.Uri = new Uri( "https://downloads.example/Downloads/" + fileName );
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
