/*
 * Measures elapsed time with the Windows performance counter. Start stores a counter reading. The
 * indexer reads the counter again, converts the difference to nanoseconds using the counter
 * frequency, then divides it down to the requested unit. long.MinValue in startTime means not
 * started.
 */
using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Utils {
	public enum TimerFormat {
		Hours,
		Minutes,
		Seconds,
		Milliseconds,
		Microseconds,
		Nanoseconds
	}

	public class PreciseTimer {
		[DllImport( "kernel32" )]
		private static extern bool QueryPerformanceCounter( ref long lpPerformanceCount );
		
		[DllImport( "kernel32" )]
		private static extern bool QueryPerformanceFrequency( ref long lpFrequency );

		public PreciseTimer() {
		}

		public PreciseTimer( bool start ) {
			if ( start ) Start();
		}

		private long startTime = long.MinValue;

		public double this[TimerFormat format] {
			get {
				long endTime = 0;
				long nFreq = 0;

				QueryPerformanceCounter( ref endTime );
				QueryPerformanceFrequency( ref nFreq );
				double d;
				
				try {
				// When not started, startTime is long.MinValue and the unchecked subtraction wraps
				// negative for any positive reading, so the getter returns 0.
				if ( endTime - startTime < 0 ) return 0;
				else
					d = ( endTime - startTime ) * ( 1000000000.0 / nFreq );
				} catch( OverflowException ) {
					return 0;
				}

				switch ( format ) {
					case TimerFormat.Hours:
						return d / 1000000000 / 60 / 60;
					case TimerFormat.Minutes:
						return d / 1000000000 / 60;
					case TimerFormat.Seconds:
						return d / 1000000000;
					case TimerFormat.Milliseconds:
						return d / 1000000;
					case TimerFormat.Microseconds:
						return d / 1000;
					case TimerFormat.Nanoseconds:
						return d;
				}

				return 0;
			}
		}

		public double Elapsed {
			get {
				return this[TimerFormat.Nanoseconds];
			}
		}

		public string Time {
			get {
				return Language.GetTime( this[TimerFormat.Seconds], Language.TimeFormat.ShortTime );
			}
		}

		public bool Started {
			get {
				return ( startTime != long.MinValue );
			}
		}

		public void Start() {
			Reset();
			QueryPerformanceCounter( ref startTime );
		}

		/// <summary>
		/// Returns nanoseconds, then leaves the timer not started.
		/// </summary>
		public double Close() {
			double t = Elapsed;
			Reset();
			return t;
		}

		public void Reset() {
			startTime = long.MinValue;
		}

		public void Restart() {
			Reset();
			Start();
		}
	}
}
