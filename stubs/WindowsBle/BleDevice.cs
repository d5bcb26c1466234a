// Stand-in for the Windows BLE stack: a BLE device as the stack hands it to an application,
// opened on a simulated peripheral (see BlePeripherals). The connection opens when the GATT
// services are first asked for, as on Windows, and drops when the peripheral goes out of range.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WindowsBle
{
    public class BleDevice
    {
        private readonly BlePeripheral peripheral;
        private readonly List<BleGattCharacteristic> subscribed = new List<BleGattCharacteristic>();
        private bool disposed;

        private BleDevice(BlePeripheral peripheral)
        {
            this.peripheral = peripheral;
        }

        public event EventHandler<BleDevicePairingRequestedEventArgs> PairingRequested;

        public event EventHandler<object> ConnectionStatusChanged;

        public bool IsConnected { get; private set; }

        public bool NeedPairing => peripheral.RequiresPairing && !peripheral.IsPaired;

        /// <summary>The device for this id, or null when no such peripheral is in range.</summary>
        public static Task<BleDevice> FromIdAsync(string deviceId)
        {
            var peripheral = BlePeripherals.Find(deviceId);
            return Task.FromResult(peripheral == null ? null : new BleDevice(peripheral));
        }

        public static void DisposeImmediatelly(ref BleDevice device)
        {
            device?.Dispose();
            device = null;
        }

        /// <summary>
        /// Raises PairingRequested with the peripheral's pairing kind on a worker thread and pairs
        /// if the handler accepted (with the peripheral's passkey for DisplayPin).
        /// </summary>
        public async Task<bool> PairAsync()
        {
            var handler = PairingRequested;
            if (disposed || !peripheral.InRange || handler == null)
                return false;

            var args = new BleDevicePairingRequestedEventArgs(peripheral.PairingKind);
            await Task.Run(() => handler(this, args));

            // A passkey is a number: 048213 is entered as 48213.
            bool paired = args.Accepted && (peripheral.PairingKind != BleDevicePairingKinds.DisplayPin
                || uint.TryParse(args.Pin, out uint pin) && uint.TryParse(peripheral.Passkey, out uint passkey) && pin == passkey);
            if (paired)
                peripheral.IsPaired = true;
            return paired;
        }

        /// <summary>Connects to the peripheral; null when it is out of range.</summary>
        public Task<IList<BleGattService>> GetServicesAsync(bool cached)
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(BleDevice));
            if (!peripheral.InRange)
                return Task.FromResult<IList<BleGattService>>(null);

            if (!IsConnected)
            {
                IsConnected = true;
                peripheral.Connect(this);
                ConnectionStatusChanged?.Invoke(this, null);
            }
            IList<BleGattService> services = peripheral.Services.Select(s => new BleGattService(this, s)).ToList();
            return Task.FromResult(services);
        }

        internal BlePeripheral Peripheral => peripheral;

        internal bool Usable => !disposed && IsConnected;

        internal void Subscribe(BleGattCharacteristic characteristic)
        {
            lock (subscribed)
                subscribed.Add(characteristic);
            peripheral.Notified += characteristic.OnNotified;
        }

        internal void ConnectionLost()
        {
            IsConnected = false;
            ConnectionStatusChanged?.Invoke(this, null);
        }

        private void Dispose()
        {
            disposed = true;
            IsConnected = false;
            peripheral.Disconnect(this);
            lock (subscribed)
            {
                foreach (var characteristic in subscribed)
                    peripheral.Notified -= characteristic.OnNotified;
                subscribed.Clear();
            }
        }
    }
}
