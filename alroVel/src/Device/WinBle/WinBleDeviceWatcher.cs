/*
 * Keeps the peripherals reported by BlePeripherals while started, keyed by DeviceId, and raises
 * DeviceFound once for each id it adds. Start subscribes to Registered and Removed, then replays
 * the peripherals already InRange through the same handler. Stop clears the list and unsubscribes.
 * The started flag and the dictionary share one lock, so a callback that lands after Stop is
 * dropped, and a repeated Start or Stop returns early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsBle;

namespace alroVel.Device.WinBle
{
    /// <summary>
    /// Watches the BLE advertisements of the Windows stack while started and keeps the devices
    /// heard since then; a device that stops advertising is dropped.
    /// </summary>
    public class WinBleDeviceWatcher
    {
        private readonly Dictionary<string, WinBleDeviceInfo> devices = new Dictionary<string, WinBleDeviceInfo>();
        private bool started;

        private dravivioWeakEvent<Action<WinBleDeviceInfo>> deviceFound;
        public event Action<WinBleDeviceInfo> DeviceFound
        {
            add { deviceFound += value; }
            remove { deviceFound -= value; }
        }

        public int DevicesCount
        {
            get
            {
                lock (devices)
                    return devices.Count;
            }
        }

        public WinBleDeviceInfo[] Devices
        {
            get
            {
                lock (devices)
                    return devices.Values.ToArray();
            }
        }

        public void Start()
        {
            lock (devices)
            {
                if (started)
                    return;
                started = true;
            }

            BlePeripherals.Registered += Peripheral_Advertised;
            BlePeripherals.Removed += Peripheral_Removed;
            // A peripheral registered between subscribing and this replay can arrive twice; the
            // ContainsKey check keeps only the first.
            foreach (var peripheral in BlePeripherals.InRange)
                Peripheral_Advertised(peripheral);
        }

        public void Stop()
        {
            lock (devices)
            {
                if (!started)
                    return;
                started = false;
                // Cleared on Stop, so a later Start reports every peripheral in range again
                // through DeviceFound.
                devices.Clear();
            }

            BlePeripherals.Registered -= Peripheral_Advertised;
            BlePeripherals.Removed -= Peripheral_Removed;
        }

        private void Peripheral_Advertised(BlePeripheral peripheral)
        {
            var info = new WinBleDeviceInfo(peripheral.DeviceId)
            {
                DeviceName = peripheral.Name,
                Services = peripheral.AdvertisedServices.ToList()
            };

            lock (devices)
            {
                if (!started || devices.ContainsKey(peripheral.DeviceId))
                    return;
                devices.Add(peripheral.DeviceId, info);
            }

            // Raised after the lock is released, so the device is already listed in Devices when
            // handlers run.
            deviceFound.CallEvent(info);
        }

        private void Peripheral_Removed(BlePeripheral peripheral)
        {
            lock (devices)
                devices.Remove(peripheral.DeviceId);
        }
    }
}
