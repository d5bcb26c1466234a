using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// How a characteristic's client configuration descriptor is set when subscribing.
    /// </summary>
    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None,
        Notify,
        Indicate
    }

    /// <summary>
    /// The BLE services and characteristics the devices use. Standard ones have the Bluetooth SIG
    /// 16-bit ids on the base uuid; Tacx FE-C and the Nordic UART have their makers' published
    /// uuids; the other vendor ones are fixed values of this project.
    /// </summary>
    public static class BleApi
    {
        /// <summary>
        /// Converts km/h to the unit device speeds are recorded in (m/s).
        /// </summary>
        public const float KMH2TRAINERSPEED = 1f / 3.6f;

        // standard services
        public static readonly Guid GUID_HEARTRATE = Sig(0x180D);
        public static readonly Guid GUID_DEVICE_INFO_SERVICE = Sig(0x180A);
        public static readonly Guid GUID_BATTERY_SERVICE = Sig(0x180F);
        public static readonly Guid GUID_COMBO = Sig(0x1816);
        public static readonly Guid GUID_POWER = Sig(0x1818);
        public static readonly Guid GUID_FTMS = Sig(0x1826);

        // standard characteristics
        public static readonly Guid GUID_CHAR_HEARTRATE_MEASUREMENT = Sig(0x2A37);
        public static readonly Guid GUID_CHAR_CSC_MEASUREMENT = Sig(0x2A5B);
        public static readonly Guid GUID_CHAR_CYCLING_POWER_MEASUREMENT = Sig(0x2A63);
        public static readonly Guid GUID_CHAR_FITNESS_MACHINE_FEATURE = Sig(0x2ACC);
        public static readonly Guid GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT = Sig(0x2AD9);
        public static readonly Guid GUID_CHAR_FITNESS_MACHINE_STATUS = Sig(0x2ADA);

        // published vendor uuids
        public static readonly Guid GUID_TACX_FEC = new Guid("6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E");
        public static readonly Guid GUID_NORDIC_UART = new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        /// <summary>
        /// The data the application receives: the UART's notifying (TX) characteristic.
        /// </summary>
        public static readonly Guid GUID_CHAR_NORDIC_UART_RX = new Guid("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");

        // vendor services and characteristics: this project's own values
        public static readonly Guid GUID_BKOOL_SERVICE = new Guid("2F2BFEC7-F3CD-454A-B23E-26C4144470A2");
        public static readonly Guid GUID_CHAR_BKOOL_MAGNITUDES = new Guid("47AAF77B-0481-4694-915F-D95266A3D5BB");
        public static readonly Guid GUID_JETBLACK_SERVICE = new Guid("88B11092-D600-45D3-BC7E-906448A8916C");
        public static readonly Guid GUID_CHAR_JETBLACK_FAST_CHANGE = new Guid("14DE6AF6-0A3E-4AE7-A89A-B3833109E636");
        public static readonly Guid GUID_CHAR_JETBLACK_SLOW_CHANGE = new Guid("E33C06F3-5DE8-437C-B583-A53AE7B4F2E1");
        public static readonly Guid GUID_POWERBEAM = new Guid("3B14865D-E4F1-4C50-B481-2EF6F9FC8534");
        public static readonly Guid GUID_CHAR_CYCLEOPS_CONTROLPOINT = new Guid("83DBD497-7831-425B-8EE4-89B04DA69580");
        public static readonly Guid GUID_CYCLEOPS_BOOTLOADER = new Guid("1D025802-5E78-48C0-87C4-62F0F5CE6C98");
        public static readonly Guid GUID_KICKER = new Guid("00856605-1605-488E-9572-90B4F9C971EC");
        public static readonly Guid GUID_TACX_VORTEX = new Guid("74C5BCE9-B2F8-4F2C-812C-136A41595477");
        public static readonly Guid GUID_SRM_TRAINER = new Guid("ED9CCA02-7720-4373-B71B-FCA427BC1828");
        public static readonly Guid GUID_ELITE_TRAINER = new Guid("52902EA6-6BDA-4BEE-B42A-85815BDA8352");
        public static readonly Guid GUID_KINETIC_IN_RIDE_POWERSERVICE = new Guid("2E635666-3502-4DA2-B525-60B49486D8AA");
        public static readonly Guid GUID_KINETIC_SMART_POWERSERVICE = new Guid("F151B353-27D9-4FF0-9C78-3837D6881183");
        public static readonly Guid GUID_KETTLER_Service = new Guid("ADFE3669-3AEF-49DE-9D76-F92E8B6513C1");
        public static readonly Guid GUID_TECHNOGYM = new Guid("AF01145B-993E-465A-969E-FDFF789FDF07");
        public static readonly Guid GUID_CHAR_TECHNOGYM_ST_SIMULATION = new Guid("011202E6-011D-48FA-A246-0F2EAB46C2D7");
        public static readonly Guid GUID_CHAR_AdvancePedalData = new Guid("50AF8C4F-A847-4A76-BBB2-2D381D2BBD43");

        /// <summary>
        /// Every characteristic a device reads, writes or listens to.
        /// </summary>
        public static readonly HashSet<Guid> ALL_CHARS = new HashSet<Guid>
        {
            GUID_CHAR_HEARTRATE_MEASUREMENT,
            GUID_CHAR_CSC_MEASUREMENT,
            GUID_CHAR_CYCLING_POWER_MEASUREMENT,
            GUID_CHAR_FITNESS_MACHINE_FEATURE,
            GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT,
            GUID_CHAR_FITNESS_MACHINE_STATUS,
            GUID_CHAR_NORDIC_UART_RX,
            GUID_CHAR_BKOOL_MAGNITUDES,
            GUID_CHAR_JETBLACK_FAST_CHANGE,
            GUID_CHAR_JETBLACK_SLOW_CHANGE,
            GUID_CHAR_CYCLEOPS_CONTROLPOINT,
            GUID_CHAR_TECHNOGYM_ST_SIMULATION,
            GUID_CHAR_AdvancePedalData
        };

        /// <summary>
        /// The fitness machine feature is only read; its control point answers by indication;
        /// every other characteristic notifies.
        /// </summary>
        public static GattClientCharacteristicConfigurationDescriptorValue GetCharacteristicConfigurationDescriptorValue(Guid characteristic, string deviceName)
        {
            if (characteristic == GUID_CHAR_FITNESS_MACHINE_FEATURE)
                return GattClientCharacteristicConfigurationDescriptorValue.None;
            if (characteristic == GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT)
                return GattClientCharacteristicConfigurationDescriptorValue.Indicate;
            return GattClientCharacteristicConfigurationDescriptorValue.Notify;
        }

        private static Guid Sig(ushort id)
        {
            return new Guid(id, 0x0000, 0x1000, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB);
        }
    }
}
