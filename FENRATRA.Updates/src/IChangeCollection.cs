using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	/// <summary>
	/// Defines a collection of binary <see cref="Change"/>s.
	/// </summary>
	[Guid("3B735B37-839C-4cd6-8C00-179DEEF15E9B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IChangeCollection {
		// __Properties__

		/// <summary>
		/// Gets the number of items contained in the <see cref="ChangeCollection"/>.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// Gets or sets the <see cref="Change"/> at the specified index in the <see cref="ChangeCollection"/>.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		Change this[int index] { get; set; }
	}
}
