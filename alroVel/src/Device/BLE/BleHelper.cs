using System.Linq;

namespace alroVel.Device.BLE
{
    public static class BleHelper
    {
        /// <summary>
        /// Writes a hex address as colon-separated pairs: "A1B2C3D4E5F6" gives "A1:B2:C3:D4:E5:F6".
        /// </summary>
        public static string BluetoothAddressToString(string address)
        {
            return string.Join(":", Enumerable.Range(0, address.Length / 2).Select(i => address.Substring(i * 2, 2)));
        }
    }
}
