/*
 * Produces lowercase hex MD5 digests of strings, byte arrays, streams and files. Every path ends
 * in a per-thread hasher that init creates on first use.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace FENRATRA.Utils {
	/// <summary>
	/// Hex digest helpers with one lazily created hasher per thread, so concurrent callers never
	/// share an instance.
	/// </summary>
	public class MD5 {
		/// <summary>
		/// Each thread sees its own field, which is null until init runs on that thread, so init
		/// must come before every use.
		/// </summary>
		[ThreadStatic]
		static MD5CryptoServiceProvider hasher;

		public static string Encrypt( string toMD5 ) {
			// Uses the system's default code page, so the same string can hash differently on
			// machines with different code pages.
			return Encrypt( System.Text.Encoding.Default.GetBytes( toMD5 ) );
		}

		public static string Encrypt( Stream stream ) {
			init();
			byte[] buffer = hasher.ComputeHash( stream );
            // The stream is closed after hashing, including the one opened by the FileInfo
            // overload.
            stream.Close();
			return getFromBuffer( buffer );
		}

		public static string Encrypt( byte[] toMD5 ) {
			init();
			byte[] buffer = hasher.ComputeHash( toMD5 );
			return getFromBuffer( buffer );
		}

		public static string Encrypt( FileInfo file ) {
			init();
			if ( !file.Exists )
				throw new InvalidOperationException( "Can't MD5 a file that doesn't exist." );
			if ( ( file.Attributes & FileAttributes.Offline ) == FileAttributes.Offline )
				throw new InvalidOperationException( "Can't MD5 a file that is offline." );
			return Encrypt( file.OpenRead() );
		}

		private static void init() {
			if ( hasher == null )
				hasher = new MD5CryptoServiceProvider();
		}

		/// <summary>
		/// Each byte becomes two digits, with a leading zero below 16. For example, 0x0A gives "0a"
		/// and 0xAB gives "ab", so a 16-byte digest gives 32 characters.
		/// </summary>
		public static string getFromBuffer( byte[] buffer ) {
			string output = string.Empty;

			foreach ( byte b in buffer ) {
				if ( b < 16 ) {
					output += "0" + b.ToString( "x" );
				}else {
					output += b.ToString( "x" );
				}
			}
			return output;
		}
	}
}
