using System;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// A BLE address as the ID: written most significant byte first, "C0:FF:EE:00:00:01".
    /// </summary>
    public class dravivioDeviceBlueGigaID : dravivioDeviceID
    {
        public dravivioDeviceBlueGigaID()
        {
        }

        public dravivioDeviceBlueGigaID(byte[] address)
            : base(string.Join(":", address.Reverse().Select(b => b.ToString("X2"))))
        {
        }

        /// <summary>
        /// The address as the dongle gives it, least significant byte first.
        /// </summary>
        [XmlIgnore]
        public byte[] Address => IDValue.Split(':').Reverse().Select(b => Convert.ToByte(b, 16)).ToArray();
    }
}
