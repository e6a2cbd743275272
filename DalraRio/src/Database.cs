/*
 * Passes the download directory plus the file name, and a path of that name under the data path,
 * to the base download, and keeps the formal name.
 */
using System.IO;

namespace Splash
{
	public class Database : FENRATRA.Net.Download
	{
		private string formal;

		public Database( string formal, string fileName )
			: base( Program.DownloadDir + fileName, Path.Combine( Program.DataPath, fileName ) )
		{
			this.formal = formal;
		}

		public string Formal
		{
			get
			{
				return this.formal;
			}
		}

	}
}
