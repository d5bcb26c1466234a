// Stand-in for the Windows BLE stack: one simulated BLE peripheral, its GATT services and
// characteristics, its pairing, and what it does with writes (what its registrar makes it do).
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsBle
{
    [Flags]
    public enum BleCharacteristicFlags
    {
        None = 0,
        Write = 1,
        WriteWithoutResponse = 2,
        Notify = 4
    }

    public class BlePeripheral
    {
        private readonly List<BlePeripheralService> services = new List<BlePeripheralService>();
        private readonly List<BleDevice> connections = new List<BleDevice>();

        public BlePeripheral(string deviceId, ulong bluetoothAddress, string name)
        {
            DeviceId = deviceId;
            BluetoothAddress = bluetoothAddress;
            Name = name;
        }

        public string DeviceId { get; }

        /// <summary>The 48-bit device address.</summary>
        public ulong BluetoothAddress { get; }

        public string Name { get; }

        /// <summary>The service uuids the peripheral advertises.</summary>
        public List<Guid> AdvertisedServices { get; } = new List<Guid>();

        public IReadOnlyList<BlePeripheralService> Services => services;

        public BleDevicePairingKinds PairingKind { get; set; } = BleDevicePairingKinds.JustWorks;

        /// <summary>A peripheral that requires pairing asks for it until it is paired.</summary>
        public bool RequiresPairing { get; set; }

        /// <summary>The passkey a DisplayPin pairing must be accepted with.</summary>
        public string Passkey { get; set; }

        public bool IsPaired { get; set; }

        public bool InRange => BlePeripherals.Find(DeviceId) == this;

        /// <summary>Called with each write that reaches the peripheral; it may answer by Notify.</summary>
        public Action<BlePeripheralCharacteristic, byte[]> WriteHandler { get; set; }

        /// <summary>Raised with every notification the peripheral sends; centrals listen here.</summary>
        public event Action<BlePeripheralCharacteristic, byte[]> Notified;

        public BlePeripheralService AddService(Guid uuid, bool advertised = true)
        {
            var service = new BlePeripheralService(uuid);
            services.Add(service);
            if (advertised)
                AdvertisedServices.Add(uuid);
            return service;
        }

        public BlePeripheralCharacteristic GetCharacteristic(Guid uuid)
            => services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid == uuid);

        /// <summary>Sends a notification: the value becomes the current one and reaches the subscribers.</summary>
        public void Notify(Guid characteristic, byte[] data)
        {
            var c = GetCharacteristic(characteristic) ?? throw new ArgumentException("no such characteristic: " + characteristic);
            c.Value = data;
            Notified?.Invoke(c, data);
        }

        /// <summary>A central's read: the current value, or null if the peripheral is out of range.</summary>
        public byte[] Read(Guid characteristic)
            => InRange ? GetCharacteristic(characteristic)?.Value : null;

        /// <summary>A central's write: false if out of range or the characteristic takes no writes.</summary>
        public bool Write(Guid characteristic, byte[] data)
        {
            var c = GetCharacteristic(characteristic);
            if (!InRange || c == null || (c.Flags & (BleCharacteristicFlags.Write | BleCharacteristicFlags.WriteWithoutResponse)) == 0)
                return false;
            WriteHandler?.Invoke(c, data);
            return true;
        }

        internal void Connect(BleDevice device)
        {
            lock (connections)
                connections.Add(device);
        }

        internal void Disconnect(BleDevice device)
        {
            lock (connections)
                connections.Remove(device);
        }

        internal void DropConnections()
        {
            BleDevice[] dropped;
            lock (connections)
            {
                dropped = connections.ToArray();
                connections.Clear();
            }
            foreach (var device in dropped)
                device.ConnectionLost();
        }
    }

    public class BlePeripheralService
    {
        private readonly List<BlePeripheralCharacteristic> characteristics = new List<BlePeripheralCharacteristic>();

        internal BlePeripheralService(Guid uuid)
        {
            Uuid = uuid;
        }

        public Guid Uuid { get; }

        public IReadOnlyList<BlePeripheralCharacteristic> Characteristics => characteristics;

        public BlePeripheralCharacteristic AddCharacteristic(Guid uuid, BleCharacteristicFlags flags, byte[] value = null)
        {
            var characteristic = new BlePeripheralCharacteristic(this, uuid, flags) { Value = value };
            characteristics.Add(characteristic);
            return characteristic;
        }
    }

    public class BlePeripheralCharacteristic
    {
        internal BlePeripheralCharacteristic(BlePeripheralService service, Guid uuid, BleCharacteristicFlags flags)
        {
            Service = service;
            Uuid = uuid;
            Flags = flags;
        }

        public BlePeripheralService Service { get; }

        public Guid Uuid { get; }

        public BleCharacteristicFlags Flags { get; }

        /// <summary>The current value, what a read returns.</summary>
        public byte[] Value { get; set; }
    }
}
