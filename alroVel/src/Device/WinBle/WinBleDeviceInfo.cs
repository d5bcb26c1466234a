using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace alroVel.Device.WinBle
{
    /// <summary>
    /// A device of the Windows BLE stack, known by its WinBLE device id.
    /// </summary>
    public class WinBleDeviceInfo : dravivioDeviceInfo
    {
        public WinBleDeviceInfo()
        {
        }

        public WinBleDeviceInfo(string id)
        {
            DeviceID = new dravivioDeviceID(id);
        }

        public string DeviceName { get; set; }

        /// <summary>
        /// Service uuids, as advertised and then as found on connect.
        /// </summary>
        public List<Guid> Services { get; set; } = new List<Guid>();

        public WinBleDeviceType DeviceTypeHint { get; set; }

        [XmlIgnore]
        public override dravivioDeviceConnectionInterface ConnectionInterface => dravivioDeviceConnectionInterface.WinBLE;
    }
}
