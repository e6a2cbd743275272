/*
 * Wraps a native key library to decide whether this machine holds a licence and which modules it
 * turns on. The constructor opens a licence store kept in the registry and reads the
 * computer-number algorithm and the copy-check threshold from it. It then picks a computer number,
 * trying the working drive, then drive C, and then, on Windows before version 6, a BIOS plus
 * disk-serial number. Check must be called afterwards to fill Licensed, Expires and Features.
 * Until then the instance reports Demo.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using FENRATRA.Utils;
using Microsoft.Win32;

namespace Splash {
	public class License {
		private const short PP_SUCCESS = 1;
		private const short PP_FAILURE = 0;
		private const short PP_FALSE = 0;
		private const short PP_TRUE = 1;
		private const short VAR_UDEF_NUM_1 = 9;
		private const short VAR_UDEF_NUM_2 = 10;
		private const short VAR_UDEF_NUM_3 = 11;
		private const short VAR_EXPIRE_TYPE = 9;
		private const short VAR_UDEF_CHAR_1 = 10;
		private const short VAR_UDEF_CHAR_2 = 11;
		private const short VAR_UDEF_CHAR_3 = 12;
		private const short VAR_UDEF_CHAR_4 = 13;
		private const short VAR_UDEF_CHAR_5 = 14;
		private const short VAR_UDEF_CHAR_6 = 15;
		private const short VAR_UDEF_CHAR_7 = 16;
		private const short VAR_UDEF_CHAR_8 = 17;
		private const short VAR_UDEF_CHAR_9 = 18;
		private const short VAR_UDEF_CHAR_10 = 19;
		private const short VAR_EXP_DATE_SOFT = 1;
		private const short VAR_EXP_DATE_HARD = 2;
		
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#53" )]
		private static extern int pp_lfopen ( string fileName, LicenseFileFlags lfFlags, LicenseFileType lfType, string password, ref int handle );
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#15" )]
		private static extern int pp_copycheckth ( int handle, int action, int comp_num, int threshold );
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#40" )]
		private static extern int pp_getvarnum ( int handle, int var_no, ref LicenseAlgorithm value );
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#40" )]
		private static extern int pp_getvarnum ( int handle, int var_no, out int value );
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#39" )]
		private static extern int pp_getvardate ( int handle, int var_no, out int months_hours, out int day_minutes, out int year_seconds );
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#38" )]
		public static extern int pp_getvarchar ( int handle, int var_no, [MarshalAs( UnmanagedType.VBByRefStr )] ref String buffer );
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#11" )]
		private static extern int pp_compno ( LicenseAlgorithm algs, string fileName, string hardDrive );
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#4" )]
		private static extern int pp_bittest ( int bitField, int bitNumber );
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#81" )]
		private static extern int pp_validate ( int handle );
		[DllImport( "KeyLib32.dll", CharSet = CharSet.Ansi, EntryPoint = "#24" )]
		private static extern int pp_expired ( int handle );

		private readonly int threshold;
		private readonly Int32 handle;
		private readonly Int32 computerID;
		private readonly Boolean developer;
		private readonly Boolean beta;
		private Boolean licensed;
		private DateTime expires = Unix.Epoch;
		private LicenseFeature features;
		
		public License() {
			// Every later call uses the handle filled here, so any result other than PP_SUCCESS
			// aborts construction with the library's code.
			int iError = License.pp_lfopen( "VBStock", LicenseFileFlags.CreateMissing, LicenseFileType.Registry, "LICENSE_FILE_PASSWORD", ref this.handle );

			if ( iError != PP_SUCCESS ) {
				throw new LicenseConfigException( iError );
			}

			LicenseAlgorithm algorithm = LicenseAlgorithm.None;
			License.pp_getvarnum( this.handle, VAR_UDEF_NUM_2, ref algorithm );

			// A stored value of None (0) falls back to hard-disk serial plus Windows product ID.
			if ( algorithm == LicenseAlgorithm.None ) {
				algorithm = LicenseAlgorithm.HDSERIAL | LicenseAlgorithm.WINPRODID;
			}

			License.pp_getvarnum( this.handle, VAR_UDEF_NUM_3, out this.threshold );

			// A zero threshold is replaced by 255.
			if ( threshold == 0 ) {
				this.threshold = 255;
			}

			// The first character of the working directory is its drive letter, for example 'D'
			// for D:\Data.
			this.computerID = License.pp_compno( algorithm, "VBStock", Environment.CurrentDirectory[0].ToString() );

			int i4 = License.pp_copycheckth( this.handle, 0, this.computerID, this.threshold );

			// If the working drive's number fails the copy check, drive C is tried. If that also
			// fails on Windows below major version 6, the BIOS plus disk-serial number is kept
			// without another check. Otherwise the drive C number stays.
			if ( i4 != PP_SUCCESS ) {
				this.computerID = License.pp_compno( algorithm, "VBStock", "C" );
				i4 = License.pp_copycheckth( this.handle, 0, this.computerID, this.threshold );
				if ( i4 != PP_SUCCESS ) {
					if ( Environment.OSVersion.Version.Major < 6 ) {
						this.computerID = License.pp_compno( LicenseAlgorithm.BIOS | LicenseAlgorithm.HDSERIAL, "VBStock", "C" );
					}
				}
			}

		}

		public Int32 ComputerID {
			get {
				return this.computerID;
			}
		}

		public Boolean Demo {
			get {
				return !this.licensed;
			}
		}

		public Boolean Licensed {
			get {
				return this.licensed;
			}
		}

		public Boolean Beta {
			get {
				return this.beta;
			}
		}

		public Boolean Developer {
			get {
				return this.developer;
			}
		}

		public DateTime Expires {
			get {
				return this.expires;
			}
		}

		public LicenseFeature Features {
			get {
				return this.features;
			}
		}

		public void Check() {

			// GetValue returns the "0" default when the value is missing, and null when the key is
			// missing; neither equals "1". This path only clears features and leaves licensed as
			// it was.
			if ( (string)Registry.GetValue( @"HKEY_CURRENT_USER\SOFTWARE\VB and VBA Program Settings\DalraRio\Program Options", "Run BC In Demo Mode", "0" ) == "1" ) {

				this.features = LicenseFeature.None;

			} else {
				
				int i1 = License.pp_copycheckth( this.handle, 0, this.computerID, this.threshold );
				
				// A result of 1 goes on to licensing, 0 leaves the instance unlicensed, and any
				// other value is thrown with its code.
				if ( i1 == PP_SUCCESS ) {

					String s1 = "'";
					License.pp_getvarchar( this.handle, VAR_EXPIRE_TYPE, ref s1 );

					// Only the first character of the expiry type is read. 'P' takes the dated
					// path, and any other type is licensed without setting Expires.
					if ( s1[0] == 'P' ) {
						int month, day, year;
						// The three out slots come back as month, day and year, in that order.
						License.pp_getvardate( this.handle, VAR_EXP_DATE_HARD, out month, out day, out year );
						int i2 = License.pp_expired( this.handle );

						// A result of 0 licenses, 1 leaves the instance unlicensed, and any other
						// value is thrown as a LicenseConfigException.
						if ( i2 == 0 ) {

							// A zero here throws before licensed is set.
							if ( License.pp_validate ( this.handle ) == 0 ) {
								throw new LicenseSystemClockException();
							}

							this.licensed = true;

							this.CheckModules();

							// The DateTime constructor throws ArgumentOutOfRangeException on an
							// impossible date, but licensed and features are already set by then.
							this.expires = new DateTime( year, month, day );

						} else if ( i2 != 1 ) {
							throw new LicenseConfigException( i2 );
						}
					} else {

						this.licensed = true;

						this.CheckModules();

					}
				} else if ( i1 != 0 ) {
					throw new LicenseConfigException( i1 );
				}
			}
		}

		/// <summary>
		/// Tests bit numbers 1 to 14 of the first user-defined number and ORs in the matching flag;
		/// bits 7 to 12 match no case. For example, bits 3 and 14 give Futures | Developer, that is
		/// 4 | 128 = 132. Flags are only added here, so a second licensed Check keeps those already
		/// set.
		/// </summary>
		private void CheckModules() {

			int i1;
			License.pp_getvarnum( this.handle, VAR_UDEF_NUM_1, out i1);

			for ( int i2 = 1; i2 < 15; i2++ ) {

				if ( License.pp_bittest( i1, i2 ) == 1 ) {

					switch ( i2 ) {
						case 1: this.features |= LicenseFeature.Accounting; break;
						case 2: this.features |= LicenseFeature.Canadians; break;
						case 3: this.features |= LicenseFeature.Futures; break;
						case 4: this.features |= LicenseFeature.Mutuals; break;
						case 5: this.features |= LicenseFeature.Options; break;
						case 6: this.features |= LicenseFeature.Londons; break;
						case 13: this.features |= LicenseFeature.Beta; break;
						case 14: this.features |= LicenseFeature.Developer; break;
						default: break;
					}
				}
			}
		}

	}

}

namespace Splash {
	/// <summary>
	/// The modules a licence turns on (License.CheckModules).
	/// </summary>
	[Flags]
	public enum LicenseFeature {
		None = 0,
		Accounting = 1 << 0,
		Canadians = 1 << 1,
		Futures = 1 << 2,
		Mutuals = 1 << 3,
		Options = 1 << 4,
		Londons = 1 << 5,
		/// <summary>
		/// Beta and Developer come from bits 13 and 14, and they are apart from the Beta and
		/// Developer properties, which read their own fields.
		/// </summary>
		Beta = 1 << 6,
		Developer = 1 << 7
	}

	/// <summary>
	/// Flags of pp_lfopen, as in the key library's header.
	/// </summary>
	[Flags]
	public enum LicenseFileFlags {
		CreateMissing = 8
	}

	/// <summary>
	/// Where pp_lfopen keeps the licence store, as in the key library's header.
	/// </summary>
	public enum LicenseFileType {
		Registry = 2
	}

	/// <summary>
	/// What pp_compno builds the computer number from, as in the key library's header.
	/// </summary>
	[Flags]
	public enum LicenseAlgorithm {
		None = 0,
		BIOS = 0x1,
		HDSERIAL = 0x2,
		WINPRODID = 0x80
	}
}
