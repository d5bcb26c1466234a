// Stand-in for the BlueGiga USB BLE dongle and its driver: the dongle is plugged in; its radio
// reaches the simulated peripherals in range of the WindowsBle stand-in (BlePeripherals), the
// same ones the Windows BLE stack sees.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WindowsBle;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// The one dongle controller of the process, made on first use of Instance; Dispose releases
    /// it, so the next Instance opens a new one. Connections are known by their handle, as the
    /// driver knows them.
    /// </summary>
    public class dravivioBlueGigaHWController : IDisposable
    {
        /// <summary>What Connect gives while a peripheral waits for the passkey it displays.</summary>
        public const int PasskeyRequested = -2;

        /// <summary>How long a scan listens, in ms.</summary>
        private const int ScanTime = 1000;

        private static dravivioBlueGigaHWController instance;

        private readonly Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
        private int lastConnection;
        private CancellationTokenSource scan;
        private bool accessible;

        public dravivioBlueGigaHWController()
        {
            BlePeripherals.Removed += Peripheral_Removed;
        }

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        public static dravivioBlueGigaHWController Instance
        {
            get { return instance ?? (instance = new dravivioBlueGigaHWController()); }
        }

        /// <summary>Whether the dongle's port is open.</summary>
        public bool IsAccessible
        {
            get
            {
                lock (connections)
                    return accessible;
            }
        }

        public event Action<bool> AccessibleChanged;

        public event Action ScanFinished;

        public event Action<dravivioDeviceInfoBlueGiga> DeviceDiscovered;

        /// <summary>Looks for the dongle once, which opens its port.</summary>
        public void CheckHwOneTime()
        {
            SetAccessible(true);
        }

        /// <summary>Opens the dongle's port, or closes it, which ends the scan and every connection.</summary>
        public void CheckHwEnable(bool enable)
        {
            SetAccessible(enable);
        }

        /// <summary>
        /// Starts a scan: the peripherals in range are reported on a worker thread, and
        /// ScanFinished follows after the scan time or StopScan. False if the port is closed or a
        /// scan runs.
        /// </summary>
        public bool BeginScan()
        {
            var thisScan = new CancellationTokenSource();
            lock (connections)
            {
                if (!accessible || scan != null)
                    return false;
                scan = thisScan;
            }
            Task.Run(() => Scan(thisScan));
            return true;
        }

        public void StopScan()
        {
            lock (connections)
                scan?.Cancel();
        }

        public string GetSystemInfo()
        {
            lock (connections)
                return $"BlueGiga: accessible: {accessible}, connections: {connections.Count}";
        }

        /// <summary>
        /// Connects to the peripheral with this address (least significant byte first), pairing
        /// with it first if it asks for that: the connection's handle, or -1 if the port is closed,
        /// the peripheral is out of range or the passkey is wrong. A peripheral pairing with a
        /// passkey gives PasskeyRequested while none is given. The peripheral's notifications go
        /// to notified; lost is called when the connection drops.
        /// </summary>
        public int Connect(byte[] address, uint? passkey, Action<Guid, byte[]> notified, Action lost)
        {
            var peripheral = BlePeripherals.InRange.FirstOrDefault(p => AddressOf(p).SequenceEqual(address));
            if (!IsAccessible || peripheral == null)
                return -1;

            if (peripheral.RequiresPairing && !peripheral.IsPaired)
            {
                if (peripheral.PairingKind != BleDevicePairingKinds.JustWorks && peripheral.PairingKind != BleDevicePairingKinds.ConfirmOnly)
                {
                    if (passkey == null)
                        return PasskeyRequested;
                    if (passkey.Value.ToString("D6") != peripheral.Passkey)
                        return -1;
                }
                peripheral.IsPaired = true;
            }

            var connection = new Connection { Peripheral = peripheral, Notified = notified, Lost = lost };
            int handle;
            lock (connections)
            {
                if (!accessible)
                    return -1;
                handle = ++lastConnection;
                connections.Add(handle, connection);
            }
            peripheral.Notified += connection.OnNotified;
            return handle;
        }

        public void Disconnect(int handle)
        {
            Close(handle);
        }

        /// <summary>The characteristics of the connected peripheral with their services.</summary>
        public IList<(Guid Service, Guid Characteristic)> DiscoverCharacteristics(int handle)
        {
            var peripheral = Find(handle);
            if (peripheral == null)
                return new List<(Guid, Guid)>();
            return peripheral.Services.SelectMany(s => s.Characteristics.Select(c => (s.Uuid, c.Uuid))).ToList();
        }

        public bool Write(int handle, Guid characteristic, byte[] data)
        {
            return Find(handle)?.Write(characteristic, data) == true;
        }

        public byte[] Read(int handle, Guid characteristic)
        {
            return Find(handle)?.Read(characteristic);
        }

        public void Dispose()
        {
            BlePeripherals.Removed -= Peripheral_Removed;
            SetAccessible(false);
            if (instance == this)
                instance = null;
        }

        private static byte[] AddressOf(BlePeripheral peripheral)
        {
            return BitConverter.GetBytes(peripheral.BluetoothAddress).Take(6).ToArray();
        }

        private async Task Scan(CancellationTokenSource thisScan)
        {
            foreach (var peripheral in BlePeripherals.InRange)
            {
                DeviceDiscovered?.Invoke(new dravivioDeviceInfoBlueGiga
                {
                    DeviceID = new dravivioDeviceBlueGigaID(AddressOf(peripheral)),
                    DeviceName = peripheral.Name,
                    Services = peripheral.AdvertisedServices.ToList()
                });
            }

            try
            {
                await Task.Delay(ScanTime, thisScan.Token);
            }
            catch (TaskCanceledException)
            {
            }

            lock (connections)
                scan = null;
            ScanFinished?.Invoke();
        }

        private void SetAccessible(bool value)
        {
            int[] open;
            lock (connections)
            {
                if (accessible == value)
                    return;
                accessible = value;
                scan?.Cancel();
                open = value ? new int[0] : connections.Keys.ToArray();
            }
            foreach (int handle in open)
                Close(handle)?.Lost();
            AccessibleChanged?.Invoke(value);
        }

        private BlePeripheral Find(int handle)
        {
            lock (connections)
                return connections.TryGetValue(handle, out var c) ? c.Peripheral : null;
        }

        private Connection Close(int handle)
        {
            Connection connection;
            lock (connections)
            {
                if (!connections.TryGetValue(handle, out connection))
                    return null;
                connections.Remove(handle);
            }
            connection.Peripheral.Notified -= connection.OnNotified;
            return connection;
        }

        private void Peripheral_Removed(BlePeripheral peripheral)
        {
            int[] lost;
            lock (connections)
                lost = connections.Where(c => c.Value.Peripheral == peripheral).Select(c => c.Key).ToArray();
            foreach (int handle in lost)
                Close(handle)?.Lost();
        }

        private class Connection
        {
            public BlePeripheral Peripheral;
            public Action<Guid, byte[]> Notified;
            public Action Lost;

            public void OnNotified(BlePeripheralCharacteristic characteristic, byte[] data)
            {
                Notified(characteristic.Uuid, data);
            }
        }
    }
}
