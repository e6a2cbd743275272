namespace MS.WindowsAPICodePack.Internal
{
    public static class CoreErrorHelper
    {
        const int FACILITY_WIN32 = 7;
        public const int IGNORED = 0;

        /// <summary>
        /// Performs the equivalent of the C++ HRESULT_FROM_WIN32 macro on an int.
        /// Takes a WIN32 error code and converts it to an equivalent HRESULT.
        /// </summary>
        /// <param name="win32ErrorCode">A WIN32 error code.</param>
        /// <returns>The converted HRESULT value.</returns>
        public static int HResultFromWin32( int win32ErrorCode )
        {
            // Only positive codes are converted; zero and negative values, including existing
            // HRESULTs, pass through unchanged.
            if ( win32ErrorCode > 0 )
            {
                // Keeps the low 16 bits, puts facility 7 in bits 16 and up, and sets the failure
                // bit. For example, 5 becomes 0x80070005.
                win32ErrorCode =
                    ( win32ErrorCode & 0x0000FFFF ) | ( FACILITY_WIN32 << 16 ) | unchecked( ( int )0x80000000 );
            }
            return win32ErrorCode;
        }

        /// <summary>
        /// Determines if a HRESULT is successful or not.
        /// </summary>
        /// <param name="hresult">The HRESULT value to test.</param>
        /// <returns>True if the HRESULT is a success code, false if not.</returns>
        public static bool Succeeded( int hresult )
        {
            // Any non-negative value counts, so 1 is a success as well as 0.
            return hresult >= 0;
        }

        /// <summary>
        /// Determines if the HRESULT represents a failure.
        /// </summary>
        /// <param name="hResult">HRESULT to test</param>
        /// <returns>True if hresult is a failure code</returns>
        public static bool Failed(HRESULT hResult)
        {
            return ((int)hResult < 0);
        }

        /// <summary>
        /// Determines if the given HRESULT is equivalent to the given win32 error code.
        /// </summary>
        /// <param name="hresult">The HRESULT value to test.</param>
        /// <param name="win32ErrorCode">A Win32 error code to test.</param>
        /// <returns>
        /// True if the given win32ErrorCode translates to an equivalent HRESULT, false if it does not.
        /// </returns>
        public static bool Matches( int hresult, int win32ErrorCode )
        {
            // Compares against the converted code, so a win32 code of 0 matches only an hresult of
            // 0.
            return hresult == CoreErrorHelper.HResultFromWin32( win32ErrorCode );
        }
    }
}
