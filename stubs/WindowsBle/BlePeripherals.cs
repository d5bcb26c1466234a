// Stand-in for the Windows BLE stack: the BLE peripherals in radio range of the machine and the
// state of its adapter. A caller (a test, an example, another stand-in) registers simulated
// peripherals here; the stack's types below, and the BlueGiga dongle stand-in, reach them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsBle
{
    /// <summary>
    /// The peripherals in range, by WinBLE device id. Registering one brings it in range, removing
    /// it takes it out of range and drops every connection to it.
    /// </summary>
    public static class BlePeripherals
    {
        private static readonly Dictionary<string, BlePeripheral> inRange = new Dictionary<string, BlePeripheral>();

        /// <summary>The state BleChecker reports for the adapter.</summary>
        public static BleState AdapterState { get; set; } = BleState.Available;

        /// <summary>Raised when a peripheral comes in range (it starts advertising).</summary>
        public static event Action<BlePeripheral> Registered;

        /// <summary>Raised when a peripheral goes out of range, after its connections are dropped.</summary>
        public static event Action<BlePeripheral> Removed;

        /// <summary>A snapshot of the peripherals in range.</summary>
        public static BlePeripheral[] InRange
        {
            get
            {
                lock (inRange)
                    return inRange.Values.ToArray();
            }
        }

        public static void Register(BlePeripheral peripheral)
        {
            lock (inRange)
                inRange.Add(peripheral.DeviceId, peripheral);
            Registered?.Invoke(peripheral);
        }

        public static bool Remove(string deviceId)
        {
            BlePeripheral peripheral;
            lock (inRange)
            {
                if (!inRange.TryGetValue(deviceId, out peripheral))
                    return false;
                inRange.Remove(deviceId);
            }
            peripheral.DropConnections();
            Removed?.Invoke(peripheral);
            return true;
        }

        /// <summary>The peripheral in range with this id, or null.</summary>
        public static BlePeripheral Find(string deviceId)
        {
            lock (inRange)
                return inRange.TryGetValue(deviceId, out var peripheral) ? peripheral : null;
        }
    }
}
