/*
 * Holds a saved snapshot of the device setup: the known device infos, the trainer's id and type,
 * and a BlueGiga switch. Update copies this from a running manager, and IsTrainer matches a device
 * against the saved trainer id. ConvertWinBleInfo rewrites older WinBle entries in place, and
 * ReportWinBle publishes an info or warning message depending on WinBle support.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using alroVel.Device.BlueGiga;
using log4net;
using alroVel.Device.Trainer;
using alroVel.User;
using System.Management;
using alroVel.Device.WinBle;
using alroVel.Message;

namespace alroVel.Device {
	public class dravivioDeviceMainManagerConfiguration {
		public List<dravivioDeviceInfo> Devices { get; } = new List<dravivioDeviceInfo>();

		public bool BlueGigaSwitch { get; set; }
		public string TrainerID { get; set; }
		public dravivioTrainerType TrainerTypeApi { get; set; }

		public void Update( dravivioDeviceMainManager m ) {
			// An uninitialized manager leaves the previous snapshot untouched instead of wiping
			// it.
			if( !m.Initialized )
				return;

			Devices.Clear();
			if( m.Trainer == null ) {
				TrainerID = null;
				TrainerTypeApi = null;
			} else {
				// Null when the trainer has no resistance controller device, and IsTrainer then
				// matches nothing.
				TrainerID = m.Trainer.ResistanceControllerDevice?.DeviceInfo.DeviceID.IDValue;
				TrainerTypeApi = m.Trainer.TrainerType;
			}
			Devices.AddRange( m.Devices.Select( d => d.DeviceInfo ) );
		}

		public bool IsTrainer( dravivioDeviceInfo devInfo ) {
			string trainerId = TrainerID;
			if( string.IsNullOrEmpty( trainerId ) )
				return false;
			if( devInfo.DeviceID.IDValue == trainerId )
				return true;
			// A saved id that contains a dash is compared in the older BlueGiga form, with the
			// device's address formatted the same way.
			if( trainerId.Contains( "-" ) && GetOldBlueGigaId( devInfo ) == trainerId )
				return true;
			return false;
		}

		/// <summary>
		/// Convert new BLE addresses (unique for VT group) to old BlueGiga addresses
		/// </summary>
		[OldCode( "5.3.1" )]
		private static string GetOldBlueGigaId( dravivioDeviceInfo devInfo ) {
			if( !( devInfo.DeviceID is dravivioDeviceBlueGigaID blueGigaId ) )
				return null;
			// BitConverter.ToString gives dash-separated hex pairs; for example, bytes {0x0A,
			// 0x1B} become "0A-1B", which is the form the dash test looks for.
			return BitConverter.ToString( blueGigaId.Address );
		}

		/// <summary>
		/// Converts old Win BLE devices (with address as string) to new one (byte array) stored in dravivioDeviceInfo.
		/// </summary>
		/// <returns>true if there is at least converted device</returns>
		[OldCode( "5.3.2" )]
		internal bool ConvertWinBleInfo() {
			var infos = Devices;
			if( infos == null || infos.Count <= 0 )
				return false;
			var oldInfos = infos.OfType<dravivioDeviceWinBleInfo>().ToList();
			if( oldInfos.Count <= 0 )
				return false;
			var converter = new dravivioDeviceWinBleInfoConvertor();
			foreach( var oldInfo in oldInfos ) {
				// Each entry is removed before it is converted, so an entry that fails to convert
				// is dropped and only logged. The loop runs over a copied list, so these removals
				// do not disturb it.
				infos.Remove( oldInfo );
				var newInfo = converter.Convert( oldInfo );
				if( newInfo == null ) {
					dravivioLogger.GetLogger( this ).Error( $"Cannot convert dravivioDeviceWinBleInfo name: {oldInfo.DeviceName}, id: {oldInfo.DeviceID.IDValue}" );
				} else {
					infos.Add( newInfo );
				}
			}
			// True whenever any old entry existed, even if every conversion failed.
			return true;
		}

		internal void ReportWinBle( bool isWinBleSupported ) {
			alroVelMessage message = null;
			if( !isWinBleSupported ) {
				message = alroVelMessage.CreateWithLink( alroVelMessageLevel.Warn, Properties.Resources.WinBleNotSuportedWarn, "https://bit.do/vt-ble-winble" );
			} else {
				message = alroVelMessage.CreateWithLink( alroVelMessageLevel.Info, Properties.Resources.WinBleConvertedInfo, "https://bit.do/vt-win-ble-transformation" );
			}
			if( message != null )
				dravivioApplicationBackend.PublishMessageLastInstance( message );
		}
	}
}
