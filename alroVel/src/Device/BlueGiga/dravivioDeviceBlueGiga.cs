/*
 * Keeps one device's link to the dongle's shared hardware controller: a handle that is negative
 * when not connected, the service and characteristic pairs found at connect, and the pairing
 * flags, all changed only under sync. Events are raised after the lock is released, so no handler
 * runs while sync is held. Notifications and reads both reach OnReceivedData, which feeds
 * subscribers and then the attached Controller. Writes and the support checks go by the
 * characteristic list, which is empty whenever the device is disconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// A BLE device reached through the BlueGiga dongle. Connect opens the connection at once or
    /// fails; a device that pairs with a passkey asks for it once and connects with it on the
    /// next Connect.
    /// </summary>
    public class dravivioDeviceBlueGiga : BleDeviceBase, dravivioIBleBondableDevice
    {
        /// <summary>
        /// Every device uses the hardware controller's single Instance.
        /// </summary>
        private readonly dravivioBlueGigaHWController hw = dravivioBlueGigaHWController.Instance;
        private readonly object sync = new object();
        /// <summary>
        /// -1 means no connection. Reads and writes copy it into a local first, so each call uses
        /// one handle value throughout.
        /// </summary>
        private int connection = -1;
        /// <summary>
        /// Filled by DiscoverCharacteristics on connect and replaced with an empty list on
        /// disconnect.
        /// </summary>
        private IList<(Guid Service, Guid Characteristic)> characteristics = new List<(Guid, Guid)>();
        private dravivioDeviceConnectionStatus connectionStatus = dravivioDeviceConnectionStatus.Disconnected;
        private bool destroyed;
        /// <summary>
        /// Set from a PasskeyRequested answer until EnterPairingPasskey clears it; Connect does
        /// nothing in between.
        /// </summary>
        private bool waitingForPasskey;
        /// <summary>
        /// Offered to the next Connect only, then cleared whatever that attempt returns.
        /// </summary>
        private uint? passkey;
        private dravivioWeakEvent<CharacteristicDataEvent> dataReceived;
        private dravivioWeakEvent<Action<dravivioIBleBondableDevice>> pairingPasskeyRequest;

        public dravivioDeviceBlueGiga(dravivioDeviceInfoBlueGiga info)
        {
            devInfo = info;
        }

        public override event CharacteristicDataEvent BleDataReceived
        {
            add { dataReceived += value; }
            remove { dataReceived -= value; }
        }

        public event Action<dravivioIBleBondableDevice> PairingPasskeyRequest
        {
            add { pairingPasskeyRequest += value; }
            remove { pairingPasskeyRequest -= value; }
        }

        public override dravivioDeviceConnectionStatus ConnectionStatus => connectionStatus;

        public override dravivioDeviceMainType MainType => dravivioDeviceMainType.BlueGiga;

        private dravivioDeviceInfoBlueGiga BlueGigaInfo => (dravivioDeviceInfoBlueGiga)devInfo;

        public override void Connect()
        {
            int handle;
            bool askPasskey;
            lock (sync)
            {
                // Repeated Connect calls therefore never open a second handle.
                if (destroyed || waitingForPasskey || connection >= 0)
                    return;

                // OnReceivedData is handed over for incoming data and Disconnect as the other
                // callback. The passkey is null unless EnterPairingPasskey set one.
                handle = hw.Connect(((dravivioDeviceBlueGigaID)devInfo.DeviceID).Address, passkey, OnReceivedData, Disconnect);
                passkey = null;
                // Example: a PasskeyRequested answer sets both flags. The handle is kept only if
                // it is non-negative, and after the lock the request event fires instead of a
                // status change.
                askPasskey = waitingForPasskey = handle == dravivioBlueGigaHWController.PasskeyRequested;
                if (handle >= 0)
                {
                    // The list is filled before the handle is published, so a write that sees the
                    // new handle also finds the characteristics.
                    characteristics = hw.DiscoverCharacteristics(handle);
                    connection = handle;
                    connectionStatus = dravivioDeviceConnectionStatus.Connected;
                }
            }

            // A failed attempt that is not a passkey request raises no event and leaves the device
            // disconnected.
            if (askPasskey)
                pairingPasskeyRequest.CallEvent(this);
            else if (handle >= 0)
                OnConnectionStatusChanged();
        }

        public override void Disconnect()
        {
            // The base Disconnect runs every time, even when this device holds no handle.
            base.Disconnect();
            lock (sync)
            {
                // If already disconnected, there is no hardware call and no status event, so a
                // second Disconnect does nothing more.
                if (connection < 0)
                    return;
                hw.Disconnect(connection);
                connection = -1;
                // A fresh empty list makes SupportService and SupportCharacteristic answer false
                // until the next connect.
                characteristics = new List<(Guid, Guid)>();
                connectionStatus = dravivioDeviceConnectionStatus.Disconnected;
            }
            OnConnectionStatusChanged();
        }

        /// <summary>
        /// Disconnects for good: Connect does nothing afterwards.
        /// </summary>
        public void Destroy()
        {
            // The flag is set first, so any Connect after this point returns early, and the
            // Disconnect below closes a link opened just before.
            lock (sync)
                destroyed = true;
            Disconnect();
        }

        /// <summary>
        /// The passkey the device asked for; the next Connect pairs with it.
        /// </summary>
        public void EnterPairingPasskey(uint pass)
        {
            lock (sync)
            {
                // A key given when none was asked for is dropped, so it cannot reach a later
                // connect.
                if (!waitingForPasskey)
                    return;
                passkey = pass;
                waitingForPasskey = false;
            }
        }

        public override void ReadCharacteristicData(Guid characteristic)
        {
            // The value arrives later on a worker task through OnReceivedData, like a
            // notification; a disconnected device does nothing.
            int handle = connection;
            if (handle >= 0)
                Task.Run(() => OnReceivedData(characteristic, hw.Read(handle, characteristic)));
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            // Both the base and the attached Controller must accept the command; with no
            // Controller the answer is false.
            if (!base.StartCommand(cmd))
                return false;
            return Controller?.StartCommand(cmd) ?? false;
        }

        public override bool SupportCharacteristic(Guid characteristic)
        {
            return characteristics.Any(c => c.Characteristic == characteristic);
        }

        public override bool SupportService(Guid service)
        {
            return characteristics.Any(c => c.Service == service);
        }

        public override string ToString()
        {
            if (devInfo.RepresentedTrainerInfo == null)
                return $"BlueGiga [{BlueGigaInfo.DeviceName}]";
            return $"BlueGiga {devInfo.RepresentedTrainerInfo.GetFullName(true)} [{BlueGigaInfo.DeviceName}]";
        }

        public override bool WriteCharacteristicData(Guid characteristic, byte[] data)
        {
            // The default is a write with response that waits for the outcome.
            return WriteCharacteristicData(characteristic, data, true, true);
        }

        /// <summary>
        /// The dongle writes on a worker thread; wait blocks until the write is done.
        /// </summary>
        public override bool WriteCharacteristicData(Guid characteristic, byte[] data, bool withResponse, bool wait)
        {
            int handle = connection;
            // The write fails at once when the device is disconnected or the characteristic was
            // not discovered.
            if (handle < 0 || !SupportCharacteristic(characteristic))
                return false;
            Task<bool> write = Task.Run(() => hw.Write(handle, characteristic, data));
            // With wait false the call returns true once the write task is started, without its
            // outcome. With wait true it blocks this thread on the task's result.
            return !wait || write.Result;
        }

        protected override void SetSupportedCommands()
        {
            // With no Controller, the supported commands stay as they were.
            if (Controller != null)
                supportedCommands = Controller.GetSupportedCommands();
        }

        private void OnReceivedData(Guid characteristic, byte[] data)
        {
            // A null payload reaches neither subscribers nor the Controller.
            if (data == null)
                return;

            dataReceived.CallEvent(this, characteristic, data);
            // Every payload goes to subscribers first. Then advanced pedal data takes the
            // Controller's packet path, and every other characteristic goes to ReceiveData.
            if (characteristic == BleApi.GUID_CHAR_AdvancePedalData)
                Controller?.ReceivePedalDataPacket(data);
            else
                Controller?.ReceiveData(characteristic, data);
        }

        private void OnConnectionStatusChanged()
        {
            // Raises the device's own event first, then the property change for ConnectionStatus.
            _ConnectionStatusChanged.CallEvent(this);
            OnPropertyChanged(nameof(ConnectionStatus));
        }
    }
}
