using System;
using System.Runtime.InteropServices;
using FENRATRA.Data;

namespace FENRATRA.Updates {
	/// <summary>
	/// Defines a set of database adapters that can be used for SQL based updates.
	/// </summary>
	[Guid("BC1640EA-61E8-4ed4-9475-902C92128344")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IAdapterCollection {
		/// <summary>
		/// Gets the number of adapters in the <see cref="AdapterCollection"/>.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// Adds an <see cref="IDBAdapter"/> to the <see cref="AdapterCollection"/> with the specified key.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		void Add(String key, IDBAdapter value);
	}
}
