using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	[ComVisible(true)]
	[Guid("A88FEA86-6CB0-4bf2-95C6-67BE685D3531")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdaterManifest {
	}
}
