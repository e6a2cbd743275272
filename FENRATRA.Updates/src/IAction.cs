using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates {
	/// <summary>
	/// Describes actions that perform functions in an <see cref='Update'/>.
	/// </summary>
	[Guid("29E7DA4F-0E03-4a93-9046-1A6045D54E7E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IAction {
		// __Methods__

		/// <summary>
		/// Executes the <see cref='IAction'/> action.
		/// </summary>
		/// <returns>True on success, false on failure.</returns>
		bool Execute(object extra);

		/// <summary>
		/// Rolls back the <see cref='IAction'/> action.
		/// </summary>
		/// <returns>True on success, false on failure.</returns>
		bool Rollback();

		// __Properties__

		/// <summary>
		/// Gets the content for the <see cref='IAction'/>.
		/// </summary>
		string Content { get; }

		/// <summary>
		/// Gets an <see cref='Exception'/> if one is thrown during execution.
		/// </summary>
		Exception ExecuteException { get; }

		/// <summary>
		/// Gets an <see cref='Exception'/> if one is thrown during rollback.
		/// </summary>
		Exception RollbackException { get; }
	}
}
