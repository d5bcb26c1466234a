using System;
using System.Collections.Generic;

namespace alroVel.Device.BlueGiga
{
    public class dravivioDeviceInfoBlueGiga : dravivioDeviceInfo
    {
        /// <summary>
        /// Service uuids the device advertises.
        /// </summary>
        public List<Guid> Services { get; set; } = new List<Guid>();
    }
}
