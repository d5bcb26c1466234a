/*
 * Tests how the main device manager is built from a saved configuration and how it keeps that
 * configuration in step. The trainer is chosen from the configured devices. A scan types the
 * devices it hears by their services. Switching between the Windows BLE and BlueGiga stacks
 * rewrites the saved trainer and device list, and old saved infos are converted or dropped when
 * loaded. Each test gets a fresh temporary data directory and a backend whose messages are
 * collected only after its startup messages. Dispose tears down the manager, the backend and the
 * WMI data in that order, then deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.BlueGiga;
using alroVel.Device.WinBle;
using alroVel.Message;
using WindowsBle;
using Xunit;
using static alroVel.Device.Trainer.dravivioTrainerTypeClass;
using static alroVel.Device.dravivioDeviceConnectionStatus;

namespace alroVel.Tests
{
    [Collection(nameof(MachineCollection))]
    public class MainManagerTests : IDisposable
    {
        /// <summary>
        /// Both data directory settings point here, so nothing the backend writes goes outside the
        /// temporary folder.
        /// </summary>
        readonly DirectoryInfo root = Directory.CreateTempSubdirectory("alroVel-mm");
        readonly dravivioApplicationBackend backend;
        readonly List<object> messages = new List<object>();
        readonly dravivioDeviceMainManagerConfiguration config = new dravivioDeviceMainManagerConfiguration();
        dravivioDeviceMainManager manager;

        public MainManagerTests()
        {
            dravivioApplicationBackendConfig.DataDir = dravivioApplicationBackendConfig.AppDataLocalDir = root;
            backend = new dravivioApplicationBackend();
            // Startup messages are published before the handler subscribes, so messages holds only
            // what the tests cause.
            backend.PublishStartupMessages();
            backend.NewMessage += messages.Add;
            DeviceChangeWatcher.InitInstance();
        }

        public void Dispose()
        {
            // Null-checked because a test may fail before it builds a manager.
            manager?.Dispose();
            backend.Dispose();
            ManagementRepository.Clear();
            dravivioApplicationBackendConfig.WinBleNotSupported = false;
            root.Delete(true);
        }

        /// <summary>
        /// Registers a peripheral with the given service plus a notifying heart-rate measurement
        /// characteristic. A scan types the device by that service.
        /// </summary>
        static BlePeripheral Registered(string name, Guid service)
        {
            var peripheral = BleRig.Peripheral(name, out _);
            peripheral.AddService(service).AddCharacteristic(BleApi.GUID_CHAR_HEARTRATE_MEASUREMENT, BleCharacteristicFlags.Notify);
            BlePeripherals.Register(peripheral);
            return peripheral;
        }

        [Fact]
        public void BuildsFromTheConfigurationAndSwitchesTheBleStack()
        {
            var technogym = Registered("Technogym", BleApi.GUID_TECHNOGYM);
            var belt = Registered("HR belt", BleApi.GUID_HEARTRATE);
            // The belt enters the configuration as a BlueGiga device info and the trainer as a
            // Windows BLE info, so both sub-managers get a device.
            var sensor = BlueGigaTests.Info(belt);
            var type = BlueGigaTests.Type(TECHNOGYM);
            config.TrainerID = technogym.DeviceId;
            config.TrainerTypeApi = type;
            config.Devices.Add(new WinBleDeviceInfo(technogym.DeviceId) { DeviceName = "Technogym", DeviceTypeHint = WinBleDeviceType.TechnoGym });
            config.Devices.Add(sensor);

            // Construction alone initialises every sub-manager. It also makes the device with the
            // configured TrainerID the resistance device, with its controller chosen from
            // DeviceTypeHint.
            manager = new dravivioDeviceMainManager(config);
            Assert.All(manager.SubManagers, m => Assert.True(m.Initialized));
            var trainer = (WinBleDevice)manager.Trainer.ResistanceControllerDevice;
            Assert.IsType<TechnogymBleController>(trainer.Controller);
            Assert.Same(type, manager.Trainer.TrainerType);
            var sensorDevice = (dravivioDeviceBlueGiga)manager.BlueGiga.Devices.Single();
            manager.Initialized = true;
            // The environment set on the main manager reaches the devices it already holds.
            var environment = new dravivioDeviceManualEnvironment(80, 2.3, 1);
            manager.Settings = environment;
            Assert.All(manager.Devices, d => Assert.Same(environment, d.Settings));
            int finished = 0;
            manager.DeviceDiscoverFinished += m => finished++;

            // Windows BLE scans, and types what it hears by its services; only a fitting one stands
            // for the trainer scanned for.
            var kickr = Registered("Kickr", BleApi.GUID_KICKER);
            var bike = Registered("FTMS bike", BleApi.GUID_FTMS);
            var wahoo = BlueGigaTests.Type(WAHOO_SMART1);
            // True means the scan started. With BlueGiga off, only the Windows BLE side scans.
            Assert.True(manager.ScanForNewDevices(wahoo));
            Assert.True(manager.ScanInProgress && !manager.BlueGiga.ScanInProgress);
            // Looks up a scanned peripheral among the discovered infos by device ID, giving null
            // until it has been heard.
            WinBleDeviceInfo Found(BlePeripheral peripheral) => (WinBleDeviceInfo)manager.DiscoveredDevices.SingleOrDefault(i => i.DeviceID.IDValue == peripheral.DeviceId);
            BleRig.WaitFor(() => Found(kickr) != null && Found(bike) != null);
            Assert.Equal((WinBleDeviceType.WahooKickr, wahoo), (Found(kickr).DeviceTypeHint, Found(kickr).RepresentedTrainerInfo));
            Assert.Equal((WinBleDeviceType.FTMS, null), (Found(bike).DeviceTypeHint, Found(bike).RepresentedTrainerInfo));
            manager.StopScanningDevices();
            // A scan for a power meter takes any device but a Kickr or PowerBeam for it.
            var powerMeter = BlueGigaTests.Type(POWERMETER_GENERAL);
            Assert.True(manager.ScanForNewDevices(powerMeter));
            BleRig.WaitFor(() => Found(belt) != null && Found(kickr) != null);
            // The belt stands for the power meter, but the Kickr gets no trainer info in this
            // scan.
            Assert.Equal((powerMeter, null), (Found(belt).RepresentedTrainerInfo, Found(kickr).RepresentedTrainerInfo));
            manager.StopScanningDevices();
            // Each stopped scan raised DeviceDiscoverFinished once, so two scans give 2.
            Assert.Equal(2, finished);

            // Switching to BlueGiga destroys the Windows BLE devices, the trainer's too.
            manager.SwitchUseBlueGiga = true;
            Assert.True(config.BlueGigaSwitch);
            Assert.Null(manager.Trainer);
            Assert.Equal((null, null), (config.TrainerID, config.TrainerTypeApi));
            Assert.Equal(new[] { sensor }, config.Devices);
            // The BlueGiga sensor that was already configured now connects.
            BleRig.WaitFor(() => sensorDevice.ConnectionStatus == Connected);
            Assert.True(manager.ScanForNewDevices(null));
            Assert.True(manager.BlueGiga.ScanInProgress && !manager.BLEManager.ScanInProgress);
            // The BlueGiga scan is never stopped here; it finishes by itself and raises the third
            // finish event.
            BleRig.WaitFor(() => finished == 3);

            // A trainer device added becomes the trainer and enters the configuration.
            var kickrDevice = manager.CreateDevice(BlueGigaTests.Info(kickr, wahoo));
            Assert.Same(kickrDevice, manager.Trainer.ResistanceControllerDevice);
            Assert.Equal((kickrDevice.DeviceInfo.DeviceID.IDValue, wahoo), (config.TrainerID, config.TrainerTypeApi));
            // The new info is appended after the sensor, and TrainerID takes the device's ID
            // value.
            Assert.Equal(new[] { sensor, kickrDevice.DeviceInfo }, config.Devices);
        }

        [Fact]
        public void FindsTheTrainerByItsOldBlueGigaIdOrHasNone()
        {
            var info = BlueGigaTests.Info(BleRig.Peripheral("Elite", out _));
            config.Devices.Add(info);
            config.TrainerTypeApi = BlueGigaTests.Type(ELITE_POWER1);
            // TrainerID is stored in the old form, the BlueGiga address bytes as dashed
            // BitConverter hex, and it is still matched to the info.
            config.TrainerID = BitConverter.ToString(((dravivioDeviceBlueGigaID)info.DeviceID).Address);
            manager = new dravivioDeviceMainManager(config);
            // The match also copies the configured trainer type into the info's
            // RepresentedTrainerInfo.
            Assert.Same(config.TrainerTypeApi, info.RepresentedTrainerInfo);
            Assert.Same(info, manager.Trainer.ResistanceControllerDevice.DeviceInfo);
            // Disposed here because the field is reused, and the class's Dispose disposes only the
            // last manager.
            manager.Dispose();

            config.Devices.Clear();
            config.Devices.Add(BlueGigaTests.Info(BleRig.Peripheral("Sensor", out _)));
            manager = new dravivioDeviceMainManager(config);
            // When no device matches TrainerID there is still a Trainer: it has the configured
            // type but no resistance device, and the unmatched sensor stays as an ordinary device.
            Assert.Null(manager.Trainer.ResistanceControllerDevice);
            Assert.Same(config.TrainerTypeApi, manager.Trainer.TrainerType);
            Assert.Single(manager.Devices);
        }

        [Fact]
        public void ConvertsOldWinBleInfosOnLoadAndReportsIt()
        {
            // An old-style Windows BLE info. The last twelve hex digits of its ID become the
            // device half of the new ID, lowercased and separated by colons.
            var old = new dravivioDeviceWinBleInfo { DeviceName = "Trainer", DeviceID = new dravivioDeviceID(@"BluetoothLE#BluetoothLE{x}_C8FD19A2B3C4") };
            old.SupportedServices.Add(new dravivioDeviceWinBLEService { ServiceGUID = BleApi.GUID_TECHNOGYM.ToString() });
            old.AddSupportedAttribute(dravivioAttribute.Power);
            config.Devices.Add(old);
            // One whose ID is too short to hold an address is dropped.
            config.Devices.Add(new dravivioDeviceWinBleInfo { DeviceName = "Short", DeviceID = new dravivioDeviceID("C8FD19") });
            // The Bluetooth radio address comes from this PnP entity's DeviceID and forms the
            // first half of the new ID.
            ManagementRepository.Add("Win32_PnPEntity", new Dictionary<string, object> { ["DeviceID"] = @"SWD\RADIO\BLUETOOTH_001A7DDA7113" });
            manager = new dravivioDeviceMainManager(config);
            // Single, because the short-ID info was dropped and the old info was replaced by a
            // WinBleDeviceInfo.
            var info = (WinBleDeviceInfo)config.Devices.Single();
            Assert.Equal("BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c8:fd:19:a2:b3:c4", info.DeviceID.IDValue);
            Assert.Equal("Trainer", info.DeviceName);
            // Service GUID strings become Guid values, and the supported attributes carry over.
            Assert.Equal(new[] { BleApi.GUID_TECHNOGYM }, info.Services);
            Assert.Equal(new[] { dravivioAttribute.Power }, info.SupportedAttributes.ToArray());
            // The converted trainer is typed by its services, as a scan types it, and drives the slope.
            var device = manager.BLEManager.Devices.Single();
            Assert.Same(info, device.DeviceInfo);
            Assert.True(device.SupportCommandType(Device.Command.dravivioDeviceCommandType.SetSlope));
            // Exactly one message is collected: the Info notice about the conversion.
            var message = Assert.IsType<alroVelMessage>(messages.Single());
            Assert.Equal((alroVelMessageLevel.Info, Properties.Resources.WinBleConvertedInfo), (message.Level, message.Text));
            manager.Dispose();

            // With no Bluetooth radio in WMI the old info can't be converted and is dropped; without
            // Windows BLE, BlueGiga takes over.
            ManagementRepository.Clear();
            // The controller singleton is disposed so that the next manager builds a new one, and
            // that one sees WinBleNotSupported.
            WinBleHWController.DisposeInstance();
            dravivioApplicationBackendConfig.WinBleNotSupported = true;
            config.Devices.Clear();
            config.Devices.Add(old);
            manager = new dravivioDeviceMainManager(config);
            // With no radio, the old info is removed from the configuration rather than kept
            // unconverted.
            Assert.Empty(config.Devices);
            Assert.True(manager.SwitchUseBlueGiga);
            // The warning is the latest message collected.
            message = (alroVelMessage)messages.Last();
            Assert.Equal((alroVelMessageLevel.Warn, Properties.Resources.WinBleNotSuportedWarn), (message.Level, message.Text));
        }
    }
}
