/*
 * Turns Windows WMI device-change notifications (Win32_DeviceChangeEvent) into a DeviceChanged
 * event with empty arguments, delivered through a weak-event wrapper. One shared instance is
 * created and started by InitInstance, read through Instance, and disposed by DisposeInstance.
 * Instances can also be built and started directly. The WMI watcher is built in the constructor
 * but reports nothing until Start runs.
 */
using alroVel.Api;
using log4net;
using System;
using System.Management;

namespace alroVel.Device {
	public class DeviceChangeWatcher : IDisposable {
		private static DeviceChangeWatcher instance;
		private readonly ManagementEventWatcher wmiWatcher;


		private dravivioWeakEvent<EventHandler<EventArgs>> deviceChanged;
		public event EventHandler<EventArgs> DeviceChanged {
			add { deviceChanged += value; }
			remove { deviceChanged -= value; }
		}


		public DeviceChangeWatcher() {
			WqlEventQuery query = new WqlEventQuery( "SELECT * FROM Win32_DeviceChangeEvent" );
			this.wmiWatcher = new ManagementEventWatcher( query );
			wmiWatcher.EventArrived += WmiWatcher_EventArrived;
		}

		/// <summary>
		/// Throws instead of returning null before InitInstance or after DisposeInstance.
		/// </summary>
		public static DeviceChangeWatcher Instance {
			get { return instance ?? throw new NullReferenceException( "DeviceChangeWatcher not initialized." ); }
		}

		/// <summary>
		/// Calling it again is a no-op. Start may throw dravivioWmiException, and the instance
		/// stays assigned even if it does.
		/// </summary>
		public static void InitInstance() {
			if( instance != null )
				return;
			instance = new DeviceChangeWatcher();
			instance.Start();
		}

		public static void DisposeInstance() {
			if( instance == null )
				return;
			instance.Dispose();
			// Cleared so that a later InitInstance builds a new watcher instead of returning early
			// on the disposed one.
			instance = null;
		}

		public void Start() {
			try {
				wmiWatcher.Start();
			}
			catch( Exception e ) {
				throw new dravivioWmiException( "WqlEventQuery.Start failed", e );
			}
		}

		public void Stop() {
			wmiWatcher.Stop();
		}

		private void WmiWatcher_EventArrived( object sender, EventArrivedEventArgs e ) {
			deviceChanged?.Call( this, EventArgs.Empty );
		}

		public void Dispose() {
			wmiWatcher.Dispose();
		}
	}
}
