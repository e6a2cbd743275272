/*
 * Exposes to late-bound COM clients the update list and database adapters that together form an
 * update manifest.
 */
using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	[ComVisible(true)]
	[Guid("1FBDC4A6-BA60-41f8-ACDC-843CBB5D8E09")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdaterManifest {
		UpdateCollection Updates { get; set; }
		AdapterCollection Adapters { get; set; }
	}
}
