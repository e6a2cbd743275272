/*
 * Holds the updates and database adapters read from a manifest file, so they can be passed back to
 * the updater and applied.
 */
using System;
using System.Data.Common;
using System.Runtime.InteropServices;
using FENRATRA.Data;

namespace FENRATRA.Updates {
	[ComDefaultInterface(typeof(IUpdaterManifest))]
	[Guid("2BC940E1-2EB2-4f2e-8C91-B70FD56F5EAF")]
	[ClassInterface(ClassInterfaceType.None)]
	public class UpdaterManifest : IUpdaterManifest {
		public UpdaterManifest() { }

		/// <summary>
		/// Stores both references as given, without checking them.
		/// </summary>
		public UpdaterManifest(UpdateCollection updates, AdapterCollection adapters) {
			Updates = updates;
			Adapters = adapters;
		}

		public UpdateCollection Updates { get; set; }
		public AdapterCollection Adapters { get; set; }
	}
}
