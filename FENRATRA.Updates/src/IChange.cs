using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	/// <summary>
	/// Defines a binary change in the system
	/// </summary>
	[Guid("3593C1B6-0320-4449-BB6B-0DE4A43E8E20")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IChange {
		/// <summary>
		/// Gets the content used by the change.
		/// </summary>
		string Content { get; }
	}
}
