namespace FENRATRA.Updates 
{
	using System;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Exposed as IDispatch, so script clients reach the collections by name.
	/// </summary>
	[Guid("1FBDC4A6-BA60-41f8-ACDC-843CBB5D8E09")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdaterManifest
	{
        UpdateCollection Updates { get; set; }
        AdapterCollection Adapters { get; set; }
	}
}
