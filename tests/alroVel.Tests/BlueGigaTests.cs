using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.BlueGiga;
using alroVel.Device.Trainer;
using WindowsBle;
using Xunit;
using static alroVel.Device.Trainer.dravivioTrainerTypeClass;
using static alroVel.Device.dravivioDeviceConnectionStatus;

namespace alroVel.Tests
{
    // The dongle's devices reach it through its one Instance, so these run one at a time.
    [Collection(nameof(MachineCollection))]
    public class BlueGigaTests : IDisposable
    {
        static readonly Guid Sim = BleApi.GUID_CHAR_TECHNOGYM_ST_SIMULATION;
        static readonly Guid PowerChar = BleApi.GUID_CHAR_CYCLING_POWER_MEASUREMENT;
        static readonly Guid Heart = BleApi.GUID_CHAR_HEARTRATE_MEASUREMENT;

        readonly dravivioBlueGigaManager manager = new dravivioBlueGigaManager(dravivioBlueGigaHWController.Instance);

        public void Dispose()
        {
            manager.Dispose();
            dravivioBlueGigaHWController.Instance.Dispose();
        }

        public static dravivioTrainerType Type(dravivioTrainerTypeClass trainerClass) => new dravivioTrainerType { Model = trainerClass.Name, TrainerClass = trainerClass };

        public static dravivioDeviceInfoBlueGiga Info(BlePeripheral peripheral, dravivioTrainerType type = null)
        {
            var address = BitConverter.GetBytes(peripheral.BluetoothAddress).Take(6).ToArray();
            return new dravivioDeviceInfoBlueGiga { DeviceID = new dravivioDeviceBlueGigaID(address), DeviceName = peripheral.Name, Services = peripheral.AdvertisedServices.ToList(), RepresentedTrainerInfo = type };
        }

        static string Id(BlePeripheral peripheral) => Info(peripheral).DeviceID.IDValue;

        static BlePeripheral Advertising(string name, params Guid[] services)
        {
            var peripheral = BleRig.Peripheral(name, out _);
            peripheral.AdvertisedServices.AddRange(services);
            BlePeripherals.Register(peripheral);
            return peripheral;
        }

        [Fact]
        public void ScansCreatesConnectsAndDestroysATrainer()
        {
            var peripheral = BleRig.Peripheral("Technogym", out var writes);
            peripheral.AddService(BleApi.GUID_TECHNOGYM).AddCharacteristic(Sim, BleCharacteristicFlags.Write | BleCharacteristicFlags.Notify);
            peripheral.AddService(BleApi.GUID_POWER).AddCharacteristic(PowerChar, BleCharacteristicFlags.Notify);
            BlePeripherals.Register(peripheral);
            var rx = BleApi.GUID_CHAR_NORDIC_UART_RX;
            var remote = BleRig.Peripheral("O_SYNCE multiremote R2", out _);
            remote.AddService(BleApi.GUID_NORDIC_UART).AddCharacteristic(rx, BleCharacteristicFlags.Notify);
            BlePeripherals.Register(remote);
            var type = Type(TECHNOGYM);
            int finished = 0;
            var removed = new List<dravivioDevice>();
            manager.DeviceDiscoverFinished += m => finished++;
            manager.DeviceRemoved += removed.Add;

            Assert.False(manager.ScanForNewDevices(type));
            manager.CheckHwEnabled(true);
            Assert.True(manager.ScanForNewDevices(type));
            Assert.False(manager.ScanForNewDevices(type));
            BleRig.WaitFor(() => finished == 1);
            Assert.False(manager.ScanInProgress);
            var info = (dravivioDeviceInfoBlueGiga)manager.DiscoveredDevices.Single(i => i.DeviceID.IDValue == Id(peripheral));
            Assert.Same(type, info.RepresentedTrainerInfo);
            Assert.Equal(new[] { BleApi.GUID_TECHNOGYM, BleApi.GUID_POWER }, info.Services);

            // The loop connects the created device; its GATT traffic reaches the peripheral.
            var device = (dravivioDeviceBlueGiga)manager.CreateDevice(info);
            Assert.IsType<TechnogymBleController>(device.Controller);
            BleRig.WaitFor(() => device.ConnectionStatus == Connected);
            BleRig.Run(device, Device.Command.dravivioDeviceCommandType.SetPower, 200);
            byte[] written = null;
            BleRig.WaitFor(() => { peripheral.Notify(PowerChar, new byte[] { 0, 0, 120, 0 }); return writes.TryTake(out written, 100); });
            Assert.Equal(new byte[] { 0x00, 0x01, 200, 0 }, written);
            Assert.Equal(120, device.GetCurrentValueByAttribute(dravivioAttribute.Power).Value);

            Assert.True(manager.DestroyDevice(device));
            Assert.False(manager.DestroyDevice(device));
            Assert.Equal(new[] { device }, removed);
            Assert.Equal(Disconnected, device.ConnectionStatus);
            device.Connect();
            Assert.Equal(Disconnected, device.ConnectionStatus);
            Assert.Empty(manager.Devices);

            // The remote control heard is known by its name; its buttons raise actions.
            var remoteDevice = manager.CreateDevice(manager.DiscoveredDevices.Single(i => i.DeviceID.IDValue == Id(remote)));
            var actions = new List<RemoteControlActionType>();
            remoteDevice.RemoteControl.OnRemoteControlAction += (s, a) => actions.Add(a);
            BleRig.WaitFor(() => { remote.Notify(rx, new byte[] { 0x01 }); return actions.Count > 0; });
            Assert.Equal(RemoteControlActionType.Right, actions[0]);
        }

        [Fact]
        public void ScanFiltersByTrainerClassAndFallsBackToSensors()
        {
            var peripherals = new[]
            {
                Advertising("Technogym", BleApi.GUID_TECHNOGYM),
                Advertising("HR belt", BleApi.GUID_HEARTRATE),
                Advertising("Power", BleApi.GUID_POWER),
                Advertising("Uart power", BleApi.GUID_POWER, BleApi.GUID_NORDIC_UART),
                Advertising("PowerBeam", BleApi.GUID_POWERBEAM),
                Advertising("SRM trainer"),
                Advertising("Stages", BleApi.GUID_POWERBEAM)
            };
            // Per peripheral above: T reported as the trainer type, S as a sensor, - not at all.
            var expected = new Dictionary<dravivioTrainerTypeClass, string>
            {
                [CLASSIC_GENERAL] = "TTTS-T-",
                [TECHNOGYM] = "TSSS-S-",
                [WAHOO_SMART1] = "SSTS-S-",
                [SRM_TRAINER] = "SSSS-T-",
                [POWERMETER_GENERAL] = "TTTT-TT",
                [new dravivioTrainerTypeClass("ROWER")] = "SSSS-S-"
            };
            var scans = expected.Keys.Select(c => (Class: c, Hw: new dravivioBlueGigaHWController())).Select(s => (s.Class, s.Hw, Manager: new dravivioBlueGigaManager(s.Hw))).ToList();
            foreach (var scan in scans)
            {
                scan.Manager.CheckHwEnabled(true);
                Assert.True(scan.Manager.ScanForNewDevices(Type(scan.Class)));
            }

            foreach (var scan in scans)
            {
                BleRig.WaitFor(() => !scan.Manager.ScanInProgress);
                var found = scan.Manager.DiscoveredDevices;
                string reported = string.Concat(peripherals.Select(p => found.SingleOrDefault(i => i.DeviceID.IDValue == Id(p)))
                    .Select(i => i == null ? '-' : i.IsTrainer ? 'T' : 'S'));
                Assert.Equal(expected[scan.Class], reported);
                scan.Manager.Dispose();
                scan.Hw.Dispose();
            }
        }

        [Fact]
        public void CreatesTheControllerOfTheTrainerClassOnce()
        {
            Func<dravivioDeviceInfoBlueGiga, BleDeviceController> controller = i => ((dravivioDeviceBlueGiga)manager.CreateDevice(i))?.Controller;
            Func<dravivioTrainerType, Guid[], dravivioDeviceInfoBlueGiga> info = (type, services) =>
            {
                var i = Info(BleRig.Peripheral("Trainer", out _), type);
                i.Services.AddRange(services);
                return i;
            };

            var technogym = info(Type(TECHNOGYM), new Guid[0]);
            Assert.IsType<TechnogymBleController>(controller(technogym));
            Assert.IsType<FtmsBleController>(controller(info(Type(ELITE_SMART1), new[] { BleApi.GUID_FTMS })));
            Assert.IsType<EliteBleController>(controller(info(Type(ELITE_SMART1), new Guid[0])));
            var remote = info(null, new Guid[0]);
            remote.IsRemoteControl = true;
            Assert.IsType<RemoteControlBleController>(controller(remote));
            Assert.IsType<BleDeviceController>(controller(info(null, new Guid[0])));

            // A second device for the same device, or one of a trainer class the library doesn't drive, is refused.
            Assert.Null(controller(technogym));
            Assert.Null(manager.CreateDevice(new dravivioDeviceInfoBlueGiga { DeviceID = technogym.DeviceID }));
            Assert.Null(controller(info(Type(new dravivioTrainerTypeClass("ROWER")), new Guid[0])));
            Assert.Equal(5, manager.Devices.Count());
        }

        [Fact]
        public void PairingAsksForThePasskeyAndTheLoopReconnects()
        {
            var root = Directory.CreateTempSubdirectory("alroVel-bg");
            dravivioApplicationBackendConfig.DataDir = root;
            dravivioApplicationBackendConfig.AppDataLocalDir = root;
            var backend = new dravivioApplicationBackend();
            backend.PublishStartupMessages();
            var messages = new List<object>();
            backend.NewMessage += messages.Add;

            var peripheral = BleRig.Peripheral("Kettler", out _);
            peripheral.AddService(BleApi.GUID_HEARTRATE).AddCharacteristic(Heart, BleCharacteristicFlags.Notify);
            peripheral.RequiresPairing = true;
            peripheral.PairingKind = BleDevicePairingKinds.DisplayPin;
            peripheral.Passkey = "012345";
            BlePeripherals.Register(peripheral);
            manager.CheckHwEnabled(true);
            var device = (dravivioDeviceBlueGiga)manager.CreateDevice(Info(peripheral));

            BleRig.WaitFor(() => messages.Count == 1);
            var message = Assert.IsType<dravivioBlePairingPasskeyRequestMessage>(messages[0]);
            Assert.Same(device, message.Device);
            Assert.Same(manager, message.Sender);
            device.EnterPairingPasskey(12345);
            BleRig.WaitFor(() => device.ConnectionStatus == Connected);
            Assert.True(peripheral.IsPaired);
            Assert.Single(messages);
            peripheral.Notify(Heart, new byte[] { 0, 72 });
            Assert.Equal(72, device.GetCurrentValueByAttribute(dravivioAttribute.HeartRate).Value);

            // Out of range the device drops; back in range the loop connects it again.
            BlePeripherals.Remove(peripheral.DeviceId);
            Assert.Equal(Disconnected, device.ConnectionStatus);
            BlePeripherals.Register(peripheral);
            BleRig.WaitFor(() => device.ConnectionStatus == Connected);

            backend.Dispose();
            Assert.Equal(Disconnected, device.ConnectionStatus);
            BlePeripherals.Remove(peripheral.DeviceId);
            root.Delete(true);
        }
    }
}
