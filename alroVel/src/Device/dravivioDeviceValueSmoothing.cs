/*
 * Moving average of recent values, limited both by count (winSize) and by age (timeLimit).
 * RecordValue drops expired values under a lock, adds the new value, evicting the oldest if the
 * window is full, and returns the mean.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
namespace alroVel.Device {
	public class dravivioDeviceValueSmoothing {
		private List<double> window;
		private List<DateTime> timestamps;
		private TimeSpan timeLimit;

		public dravivioDeviceValueSmoothing( int winSize, TimeSpan timeLimit ) {
			this.window = new List<double>( winSize );
			this.timestamps = new List<DateTime>( winSize );
			this.timeLimit = timeLimit;
		}

		private void RemoveOldest() {
			window.RemoveAt( 0 );
			timestamps.RemoveAt( 0 );
		}

		private void AddNew( double v ) {
			window.Add( v );
			timestamps.Add( DateTime.Now );
		}

		private void RemoveOld() {
			while( window.Count > 0 && DateTime.Now.Subtract( timestamps[0] ) > timeLimit )
				RemoveOldest();
		}

		public double RecordValue( double value ) {
			lock( window ) {
				RemoveOld();
				// Capacity serves as the window size and never grows, because a full window
				// removes one value before adding.
				if( window.Count < window.Capacity ) {
					AddNew( value );
				} else {
					RemoveOldest();
					AddNew( value );
				}
				return window.Average();
			}
		}
	}
}
