/*
 * Holds a saved WinBLE device record (name, ID, list of service GUID strings) read by XML
 * serialization, and derives a Bluetooth address from the end of its ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using alroVel.Device.BLE;

namespace alroVel.Device.WinBle
{
    [OldCode("5.3.2")]
    public class dravivioDeviceWinBleInfo : dravivioDeviceInfo
    {
        public string DeviceName { get; set; }

        [XmlIgnore]
        public override dravivioDeviceConnectionInterface ConnectionInterface => dravivioDeviceConnectionInterface.WinBLE;

        /// <summary>
        /// Each ServiceGUID string is parsed when enumerated; Guid.Parse throws on a null or
        /// malformed string.
        /// </summary>
        public IEnumerable<Guid> Services => SupportedServices.Select(a => Guid.Parse(a.ServiceGUID));

        /// <summary>
        /// Uses the last 12 characters of an ID longer than 12; IDs of 12 characters or fewer give
        /// null.
        /// </summary>
        public string GetBluetoothAddress()
        {
            string id = DeviceID.IDValue;
            if (id.Length > 12)
            {
                return BleHelper.BluetoothAddressToString(id.Substring(id.Length - 12));
            }

            return null;
        }

        /// <summary>
        /// A get-only list, which XmlSerializer fills by adding items instead of replacing it.
        /// </summary>
        [XmlArray]
        public List<dravivioDeviceWinBLEService> SupportedServices { get; } = new List<dravivioDeviceWinBLEService>();
    }

    public class dravivioDeviceWinBLEService
    {
        public string DeviceServicePath { get; set; }

        public string ServiceGUID { get; set; }
    }
}
