// Stand-in for the Windows BLE stack: a GATT service of a simulated peripheral as seen through
// a BleDevice.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WindowsBle
{
    public class BleGattService
    {
        private readonly BleDevice device;
        private readonly BlePeripheralService service;

        internal BleGattService(BleDevice device, BlePeripheralService service)
        {
            this.device = device;
            this.service = service;
        }

        public Guid Uuid => service.Uuid;

        /// <summary>Null when the device is no longer connected.</summary>
        public Task<IList<BleGattCharacteristic>> GetCharacteristicsAsync(bool cached)
        {
            IList<BleGattCharacteristic> found = device.Usable
                ? service.Characteristics.Select(c => new BleGattCharacteristic(device, c)).ToList()
                : null;
            return Task.FromResult(found);
        }
    }
}
