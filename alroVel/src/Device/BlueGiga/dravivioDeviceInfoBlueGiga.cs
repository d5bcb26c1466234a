using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace alroVel.Device.BlueGiga
{
    public class dravivioDeviceInfoBlueGiga : dravivioDeviceInfo
    {
        /// <summary>
        /// The name the device advertises.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Service uuids the device advertises.
        /// </summary>
        public List<Guid> Services { get; set; } = new List<Guid>();

        [XmlIgnore]
        public override dravivioDeviceConnectionInterface ConnectionInterface => dravivioDeviceConnectionInterface.BlueGiga;

        public override string ToString() => DeviceName;
    }
}
