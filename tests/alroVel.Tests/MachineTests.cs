/*
 * Tests code that acts on machine-wide state: the hardware fingerprint built from WMI data, the
 * device-change watcher singleton, and the Windows BLE controller reacting to adapter state and to
 * a Bluetooth LE enumerator appearing. MachineCollection places these tests and other classes in
 * one xUnit collection that never runs in parallel, because they share static state. The
 * constructor and Dispose both clear the ManagementRepository. Dispose also resets the adapter
 * state, the WinBleNotSupported flag and the watcher instance, so every test starts from the same
 * machine.
 */
using System;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using alroVel.Device;
using alroVel.Device.WinBle;
using WindowsBle;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>
    /// Tests that change the machine (WMI repository, adapter state, device-change watcher) run one
    /// at a time.
    /// </summary>
    [CollectionDefinition(nameof(MachineCollection), DisableParallelization = true)]
    public class MachineCollection { }

    /// <summary>
    /// Joining the collection keeps these tests from overlapping other tests that change WMI data
    /// or BLE state.
    /// </summary>
    [Collection(nameof(MachineCollection))]
    public class MachineTests : IDisposable
    {
        public MachineTests()
        {
            ManagementRepository.Clear();
        }

        public void Dispose()
        {
            ManagementRepository.Clear();
            BlePeripherals.AdapterState = BleState.Available;
            dravivioApplicationBackendConfig.WinBleNotSupported = false;
            DeviceChangeWatcher.DisposeInstance();
        }

        /// <summary>
        /// Turns name-value pairs into the dictionary that ManagementRepository.Add takes. It
        /// returns the created object so that a test can later pass it to Remove.
        /// </summary>
        static ManagementObject Add(string wmiClass, params (string, object)[] properties)
        {
            return ManagementRepository.Add(wmiClass, properties.ToDictionary(p => p.Item1, p => p.Item2));
        }

        static string FreshFingerPrint()
        {
            // Once computed, the fingerprint is kept in a private static field. Resetting that
            // field by reflection makes the next FingerPrint call read WMI again; without the
            // reset, a test would get the print an earlier test kept.
            typeof(dravivioHwFingerPrint).GetField("_fingerPrint", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
            return dravivioHwFingerPrint.FingerPrint();
        }

        [Fact]
        public void FingerPrintHashesProcessorBiosAndBoard()
        {
            // The expected print is the lowercase hex SHA-256 of three labelled lines joined by
            // newlines, with "_VTWIN" appended. The BIOS line joins manufacturer and serial
            // number; the board line joins model and serial number.
            string Expected(string cpu) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("CPU >> " + cpu + "\nBIOS >> AcmeB-1\nBASE >> M1S-1"))).ToLowerInvariant() + "_VTWIN";

            Add("Win32_Processor", ("Name", "CPU 3"), ("MaxClockSpeed", 3600));
            Add("Win32_BIOS", ("Manufacturer", "Acme"), ("SerialNumber", "B-1"));
            Add("Win32_BaseBoard", ("Model", "M1"), ("SerialNumber", "S-1"));
            string print = FreshFingerPrint();
            // With no UniqueId, the processor line is the name followed directly by the clock
            // speed, so "CPU 3" and 3600 give "CPU 33600".
            Assert.Equal(Expected("CPU 33600"), print);

            // A unique processor id wins over its name and clock speed, once the kept print is cleared.
            Add("Win32_Processor", ("UniqueId", "U-1"), ("Name", "CPU 4"));
            Assert.Equal(print, dravivioHwFingerPrint.FingerPrint());
            Assert.Equal(Expected("U-1"), FreshFingerPrint());
        }

        [Fact]
        public void DeviceChangeWatcherRaisesDeviceChangedUntilDisposed()
        {
            DeviceChangeWatcher.InitInstance();
            var watcher = DeviceChangeWatcher.Instance;
            // A second InitInstance keeps the existing instance instead of replacing it.
            DeviceChangeWatcher.InitInstance();
            Assert.Same(watcher, DeviceChangeWatcher.Instance);

            int changes = 0;
            watcher.DeviceChanged += (s, e) => changes++;
            // Adding and then removing a PnP entity each count as one device change, which gives
            // 2.
            var usb = Add("Win32_PnPEntity", ("DeviceID", @"USB\VID_2458&PID_0001"));
            ManagementRepository.Remove(usb);
            Assert.Equal(2, changes);

            // After DisposeInstance the watcher raises nothing more, even though the test still
            // holds the old object and its handler.
            DeviceChangeWatcher.DisposeInstance();
            Add("Win32_PnPEntity", ("DeviceID", @"USB\VID_2458&PID_0002"));
            Assert.Equal(2, changes);
        }

        [Fact]
        public void AdapterStateDrivesTheWatcher()
        {
            dravivioApplicationBackendConfig.WinBleNotSupported = true;
            // While WinBleNotSupported is set, a controller reports no BLE support. The flag is
            // restored before the controller under test is built.
            Assert.False(new WinBleHWController(new DeviceChangeWatcher()).IsBleSupported);
            dravivioApplicationBackendConfig.WinBleNotSupported = false;

            // The adapter starts Off, so the state the controller first reads is Off.
            BlePeripherals.AdapterState = BleState.Off;
            DeviceChangeWatcher.InitInstance();
            var controller = new WinBleHWController();
            Assert.True(controller.IsBleSupported);
            BleRig.WaitFor(() => controller.BleState == BleState.Off);
            int stateChanges = 0;
            controller.BleStateChanged += (c, o) => stateChanges++;

            var peripheral = BleRig.Peripheral("Sensor", out _);
            BlePeripherals.Register(peripheral);
            controller.CheckHwEnabled(true);
            // Enabling discovery finds nothing while the state is Off, even though a peripheral is
            // registered.
            Assert.Empty(controller.Watcher.Devices);

            // The Bluetooth LE enumerator appearing is a device change; after its delay the Off
            // state is read again and overridden to Available.
            Add("Win32_PnPEntity", ("DeviceID", @"BTH\MS_BTHLE\1"), ("Service", "BthLEEnum"));
            BleRig.WaitFor(() => controller.Watcher.Devices.Any(d => d.DeviceID.IDValue == peripheral.DeviceId && d.DeviceName == "Sensor"));
            Assert.Equal(BleState.Available, controller.BleState);
            // Exactly one state-change event is raised, for the move from Off to Available.
            Assert.Equal(1, stateChanges);
            Assert.StartsWith("Windows BLE: state: Available, unused devices: ", controller.GetSystemInfo());

            // Disabling empties the watcher's device list. The peripheral is then removed so that
            // later tests do not see it.
            controller.CheckHwEnabled(false);
            Assert.Equal(0, controller.Watcher.DevicesCount);
            controller.Dispose();
            BlePeripherals.Remove(peripheral.DeviceId);
        }
    }
}
