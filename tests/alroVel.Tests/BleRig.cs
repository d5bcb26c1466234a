using System;
using System.Collections.Concurrent;
using System.Threading;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.Command;
using alroVel.Device.WinBle;
using WindowsBle;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>
    /// Builds devices as the managers do: a WinBleDevice on a registered simulated peripheral,
    /// with the controller its trainer type needs.
    /// </summary>
    static class BleRig
    {
        static int lastId;

        public static BlePeripheral Peripheral(string name, out BlockingCollection<byte[]> writes)
        {
            int n = Interlocked.Increment(ref lastId);
            var peripheral = new BlePeripheral($"BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c0:ff:ee:00:00:{n:x2}", 0xC0FFEE000000UL + (ulong)n, name);
            var received = writes = new BlockingCollection<byte[]>();
            peripheral.WriteHandler = (c, data) => received.Add(data);
            return peripheral;
        }

        /// <summary>
        /// Registers the peripheral and connects a device to it; ready once the characteristic is set up.
        /// </summary>
        public static WinBleDevice Connect(BlePeripheral peripheral, Func<WinBleDevice, BleDeviceController> controller, Guid ready, bool tryPairing = false)
        {
            if (!peripheral.InRange)
                BlePeripherals.Register(peripheral);
            var device = new WinBleDevice(new WinBleDeviceInfo(peripheral.DeviceId) { DeviceName = peripheral.Name }, tryPairing);
            controller?.Invoke(device);
            device.Connect();
            WaitFor(() => device.ConnectionStatus == dravivioDeviceConnectionStatus.Connected && device.SupportCharacteristic(ready));
            return device;
        }

        public static void WaitFor(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        public static byte[] NextWrite(BlockingCollection<byte[]> writes)
        {
            Assert.True(writes.TryTake(out var data, 5000));
            return data;
        }

        public static void NoWrite(BlockingCollection<byte[]> writes)
        {
            Assert.False(writes.TryTake(out _, 300));
        }

        /// <summary>
        /// Runs a command that its controller finishes at once and returns its result.
        /// </summary>
        public static dravivioDeviceCommandResult Run(dravivioDevice device, dravivioDeviceCommandType type, object parameter = null)
        {
            dravivioDeviceCommandResult result = null;
            device.StartCommand(new dravivioDeviceCommand(type, parameter, (d, r) => result = r));
            return result;
        }

        public static T Value<T>(dravivioDevice device, dravivioDeviceCommandType type)
        {
            return ((dravivioDeviceCommandResult<T>)Run(device, type)).Value;
        }
    }
}
