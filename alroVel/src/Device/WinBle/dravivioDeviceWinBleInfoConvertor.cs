/*
 * Turns a saved WinBleDevice record into a WinBleDeviceInfo by building its new ID from the local
 * Bluetooth radio address and the device address. The radio address is looked up once through WMI
 * in the constructor and formatted as colon-separated lowercase pairs. Convert copies the name,
 * service UUIDs and attributes, and returns null when no radio address or device address is
 * available.
 */
using System;
using System.Linq;
using System.Management;
using System.Reflection;
using alroVel.ComponentModel;
using log4net;

namespace alroVel.Device.WinBle
{
    [OldCode("5.3.2")]
    public class dravivioDeviceWinBleInfoConvertor
    {
        private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private string radioAddress;

        public dravivioDeviceWinBleInfoConvertor()
        {
            radioAddress = FormatAddress(GetRadioAddress());
        }

        /// <summary>
        /// False when no radio was found, in which case Convert always returns null.
        /// </summary>
        public bool CanConvert => (radioAddress != null);

        public WinBleDeviceInfo Convert(dravivioDeviceWinBleInfo oldInfo)
        {
            if (oldInfo == null)
            {
                return null;
            }

            string newId = ConvertId(oldInfo.GetBluetoothAddress());
            if (string.IsNullOrEmpty(newId))
            {
                return null;
            }

            var devInfo = new WinBleDeviceInfo(newId)
            {
                DeviceName = oldInfo.DeviceName,
                Services = oldInfo.Services.ToList()
            };

            // Attributes are copied into the new info's own list, not shared by reference.
            devInfo.SupportedAttributes.AddRange(oldInfo.SupportedAttributes);

            return devInfo;
        }

        private string ConvertId(string oldAddress)
        {
            // GetBluetoothAddress returns null for short IDs, which cannot be mapped.
            if (radioAddress == null || oldAddress == null)
            {
                return null;
            }

            oldAddress = oldAddress.ToLowerInvariant();

            // BluetoothLE<radio-mac-address>-<device-mac-address>
            return $"BluetoothLE#BluetoothLE{radioAddress}-{oldAddress}";
        }

        private static string GetRadioAddress()
        {
            ManagementBaseObject mo;
            using (var wmi = new ManagementObjectDisposer())
            {
                // Takes the first PnP entity whose ID starts with the Bluetooth radio prefix; the
                // backslashes are doubled once for C# and once for the WQL LIKE pattern.
                mo = wmi.Search("SELECT DeviceId FROM Win32_PnPEntity WHERE DeviceID like 'SWD\\\\RADIO\\\\BLUETOOTH_%'")
                        .FirstOrDefault();
            }

            if (mo == null)
            {
                return null;
            }

            try
            {
                // Drops the 20-character prefix matched by the query, leaving the part after it; a
                // missing or too short ID is logged and gives null.
                return (mo["DeviceId"] as string).Substring(20);
            }
            #pragma warning disable CS0168
            catch (Exception e)
            #pragma warning restore CS0168
            {
                log.Error("GetRadioAddress failed.", e);
            }

            return null;
        }

        /// <summary>
        /// Splits the text into two-character pairs joined by colons, for example "ABCDEF" gives
        /// "ab:cd:ef"; an odd last character is dropped.
        /// </summary>
        private static string FormatAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }

            return string.Join(":", Enumerable.Range(0, (address.Length / 2))
                                              .Select(i => address.Substring(i * 2, 2).ToLowerInvariant()));
        }
    }
}
