// Stand-in for the Windows BLE stack: a GATT characteristic of a simulated peripheral as seen
// through a BleDevice. Writes reach the peripheral on a worker thread, reads return its current
// value, and once subscribed its notifications arrive as ValueChanged.
using System;
using System.Threading.Tasks;

namespace WindowsBle
{
    public class BleGattCharacteristic
    {
        private readonly BleDevice device;
        private readonly BlePeripheralCharacteristic characteristic;

        internal BleGattCharacteristic(BleDevice device, BlePeripheralCharacteristic characteristic)
        {
            this.device = device;
            this.characteristic = characteristic;
        }

        public event EventHandler<byte[]> ValueChanged;

        /// <summary>The uuid of the service holding it.</summary>
        public Guid Service => characteristic.Service.Uuid;

        public Guid Uuid => characteristic.Uuid;

        /// <summary>The simulated stack reports every uuid in its full 128-bit form already.</summary>
        public Guid NormalizedUuid => characteristic.Uuid;

        public bool SupportWriteWithoutResponse => (characteristic.Flags & BleCharacteristicFlags.WriteWithoutResponse) != 0;

        public bool IsWritable => (characteristic.Flags & (BleCharacteristicFlags.Write | BleCharacteristicFlags.WriteWithoutResponse)) != 0;

        public bool IsNotifying => (characteristic.Flags & BleCharacteristicFlags.Notify) != 0;

        public Task<bool> WriteValueAsync(byte[] data, bool withResponse)
        {
            CheckUsable();
            return Task.Run(() => device.Peripheral.Write(characteristic.Uuid, data));
        }

        public Task<byte[]> ReadValueAsync()
        {
            CheckUsable();
            return Task.Run(() => device.Peripheral.Read(characteristic.Uuid));
        }

        public Task<bool> SubscribeAsync()
        {
            if (!device.Usable || !IsNotifying)
                return Task.FromResult(false);
            device.Subscribe(this);
            return Task.FromResult(true);
        }

        internal void OnNotified(BlePeripheralCharacteristic source, byte[] data)
        {
            if (source == characteristic)
                ValueChanged?.Invoke(this, data);
        }

        private void CheckUsable()
        {
            if (!device.Usable)
                throw new InvalidOperationException("The device is disconnected or disposed.");
        }
    }
}
