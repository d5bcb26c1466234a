/*
 * Tests drive a WinBleDevice against simulated peripherals registered with BlePeripherals,
 * checking each step through the device's status, events and BleRig helpers. The first test
 * follows one connection from start to end: service discovery, notifications, reads, writes,
 * disconnect and loss of range. The second test covers passkey pairing, which can end four ways:
 * no handler, the user disconnects, a wrong passkey, or the right one.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.WinBle;
using WindowsBle;
using Xunit;

namespace alroVel.Tests
{
    public class WinBleDeviceTests
    {
        static readonly Guid Heart = BleApi.GUID_CHAR_HEARTRATE_MEASUREMENT;
        static readonly Guid Feature = BleApi.GUID_CHAR_FITNESS_MACHINE_FEATURE;
        static readonly Guid ControlPoint = BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT;

        [Fact]
        public void ConnectsNotifiesWritesReadsAndDisconnects()
        {
            // The writes collection records what the peripheral receives; BleRig.NextWrite takes
            // the next entry so the test can check the exact bytes sent.
            var peripheral = BleRig.Peripheral("FTMS bike", out var writes);
            peripheral.AddService(BleApi.GUID_HEARTRATE).AddCharacteristic(Heart, BleCharacteristicFlags.Notify);
            var ftms = peripheral.AddService(BleApi.GUID_FTMS);
            ftms.AddCharacteristic(Feature, BleCharacteristicFlags.None, new byte[] { 0x02, 0x40, 0, 0, 0x08, 0x20, 0, 0 });
            ftms.AddCharacteristic(ControlPoint, BleCharacteristicFlags.Write | BleCharacteristicFlags.Notify);
            var unknown = new Guid("0f6e6b8e-5b2f-4f6e-9d7c-4c8f3b1a2d90");
            // An unrecognised service that reuses the heart-rate characteristic UUID checks that
            // only known services are taken up.
            peripheral.AddService(unknown).AddCharacteristic(Heart, BleCharacteristicFlags.Notify);

            var info = new WinBleDeviceInfo(peripheral.DeviceId) { DeviceName = peripheral.Name };
            var device = new WinBleDevice(info);
            // The controller is never stored; the test relies on the device itself to deliver
            // parsed values such as heart rate.
            new FtmsBleController(device);
            var received = new ConcurrentQueue<Guid>();
            device.BleDataReceived += (d, characteristic, data) => received.Enqueue(characteristic);
            // Writes fail before connecting, and the peripheral is not registered yet, so nothing
            // can reach it.
            Assert.False(device.WriteCharacteristicData(ControlPoint, new byte[] { 0 }));
            BlePeripherals.Register(peripheral);

            device.Connect();
            BleRig.WaitFor(() => device.SupportCharacteristic(ControlPoint));
            Assert.Equal(dravivioDeviceConnectionStatus.Connected, device.ConnectionStatus);
            // Info.Services lists every discovered service in order, the unknown one included,
            // even though SupportService rejects it.
            Assert.Equal(new[] { BleApi.GUID_HEARTRATE, BleApi.GUID_FTMS, unknown }, info.Services);
            Assert.True(device.SupportCharacteristic(Feature) && device.SupportService(BleApi.GUID_FTMS) && !device.SupportService(unknown));

            // Notifications of the subscribed characteristics reach the controller.
            peripheral.Notify(Heart, new byte[] { 0, 72 });
            Assert.Equal(72, device.GetCurrentValueByAttribute(dravivioAttribute.HeartRate).Value);
            device.ReadCharacteristicData(Feature);
            BleRig.WaitFor(() => received.Contains(Feature));
            Assert.True(device.WriteCharacteristicData(ControlPoint, new byte[] { 0x00 }));
            Assert.Equal(new byte[] { 0x00 }, BleRig.NextWrite(writes));

            device.Disconnect();
            Assert.Equal(dravivioDeviceConnectionStatus.Disconnected, device.ConnectionStatus);
            Assert.False(device.WriteCharacteristicData(ControlPoint, new byte[] { 0 }));
            peripheral.Notify(Heart, new byte[] { 0, 80 });
            // The notification sent after Disconnect must not reach the device, so heart rate
            // keeps its last value of 72.
            Assert.Equal(72, device.GetCurrentValueByAttribute(dravivioAttribute.HeartRate).Value);

            // A peripheral going out of range disconnects the device.
            device.Connect();
            BleRig.WaitFor(() => device.SupportCharacteristic(ControlPoint));
            // Removing the peripheral alone must flip the status to Disconnected, with no
            // Disconnect call.
            BlePeripherals.Remove(peripheral.DeviceId);
            Assert.Equal(dravivioDeviceConnectionStatus.Disconnected, device.ConnectionStatus);
        }

        [Fact]
        public void PairsWithThePasskey()
        {
            var peripheral = BleRig.Peripheral("Kettler", out _);
            peripheral.AddService(BleApi.GUID_HEARTRATE).AddCharacteristic(Heart, BleCharacteristicFlags.Notify);
            peripheral.PairingKind = BleDevicePairingKinds.DisplayPin;
            // The peripheral's passkey is the six-digit string "048213"; the uint 48213 entered
            // later is the same number without its leading zero.
            peripheral.Passkey = "048213";
            BlePeripherals.Register(peripheral);

            uint passkey = 0;
            bool? bonded = null;
            var device = new WinBleDevice(new WinBleDeviceInfo(peripheral.DeviceId) { DeviceName = peripheral.Name }, true);
            device.BondingFinished += (d, ok) => bonded = ok;
            // With nobody to give the passkey the pairing is declined, and so it is when the user
            // disconnects instead of giving it.
            device.Connect();
            // No PairingPasskeyRequest handler is attached yet, so the pairing is declined and
            // BondingFinished reports false.
            BleRig.WaitFor(() => bonded == false && device.ConnectionStatus == dravivioDeviceConnectionStatus.Disconnected);
            // One handler covers both later cases: while passkey is 0 it disconnects, as a user
            // who gives up would, and otherwise it enters the current passkey.
            device.PairingPasskeyRequest += d => { if (passkey == 0) device.Disconnect(); else device.EnterPairingPasskey(passkey); };
            bonded = null;
            device.Connect();
            BleRig.WaitFor(() => bonded == false && device.ConnectionStatus == dravivioDeviceConnectionStatus.Disconnected);

            // 111111 does not match the peripheral's passkey, so the bond must fail and the
            // peripheral stays unpaired.
            passkey = 111111;
            bonded = null;
            device.Connect();
            BleRig.WaitFor(() => bonded != null);
            Assert.False(bonded);
            Assert.False(peripheral.IsPaired);

            // A failed pairing leaves the device disconnected, so it can try again.
            BleRig.WaitFor(() => device.ConnectionStatus == dravivioDeviceConnectionStatus.Disconnected);
            passkey = 48213;
            bonded = null;
            device.Connect();
            // Both the bond result and the Connected status are awaited, since BondingFinished
            // alone does not show that the connection is complete.
            BleRig.WaitFor(() => bonded != null && device.ConnectionStatus == dravivioDeviceConnectionStatus.Connected);
            Assert.True(bonded);
            Assert.True(peripheral.IsPaired);
        }
    }
}
