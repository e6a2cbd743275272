using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	/// <summary>
	/// Describes an update to be applied to the software.
	/// </summary>
	[Guid("7999F9DB-8C43-4cb1-81E2-D1A46DF7704C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdate {
		// __Properties__

		/// <summary>
		/// Gets the version as specified by the update.
		/// </summary>
		[DispId(1)]
		Version Version { get; }

		/// <summary>
		/// Gets the changes comprising of the update.
		/// </summary>
		[DispId(2)]
		ChangeCollection Changes { get; }

		/// <summary>
		/// Gets the <see cref='DateTime' /> that the update was released.
		/// </summary>
		[DispId(3)]
		DateTime Date { get; }

		/// <summary>
		/// Gets the type of update.
		/// </summary>
		[DispId(4)]
		UpdateType Type { get; }

		/// <summary>
		/// Gets the update description.
		/// </summary>
		[DispId(5)]
		string Description { get; }
	}
}
