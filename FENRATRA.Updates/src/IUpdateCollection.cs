using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	/// <summary>
	/// Defines a set of updates for the system.
	/// </summary>
	[Guid("70233267-6873-4e84-A515-F83A82677479")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateCollection {
		// __Methods__

		/// <summary>
		/// Adds an <see cref="Update"/> to the <see cref="UpdateCollection"/>
		/// </summary>
		/// <param name="update"></param>
		[DispId(3)]
		void Add(Update update);

		/// <summary>
		/// Removes the specified update and returns true if successful.
		/// </summary>
		/// <param name="update"></param>
		/// <returns></returns>
		[DispId(4)]
		bool Remove(Update update);

		/// <summary>
		/// Removes an <see cref="Update"/> at the specified zero-based index.
		/// </summary>
		/// <param name="index"></param>
		[DispId(5)]
		void RemoveAt(int index);

		// __Properties__

		/// <summary>
		/// Gets the number of items contained in the <see cref="UpdateCollection"/>.
		/// </summary>
		[DispId(1)]
		int Count { get; }

		/// <summary>
		/// Gets or sets the <see cref="Update"/> at the specified index in the <see cref="UpdateCollection"/>.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		[DispId(2)]
		Update this[int index] { get; set; }

	}
}
