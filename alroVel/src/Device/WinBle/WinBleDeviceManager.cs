/*
 * Finds and creates devices from the Windows BLE stack. The hardware controller's watcher feeds
 * Watcher_DeviceFound, which during a scan gives each device a type hint and reports it as a
 * discovered item, tagged with the trainer type scanned for when the hint fits. CreateDevice turns
 * a discovered info into a device only once, builds the controller for its hint, adds the device
 * to the shared list and raises DeviceAdded. Hints come from advertised services in table order,
 * so that order decides the hint of a device advertising several known services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.BLE;
using alroVel.Device.Trainer;

namespace alroVel.Device.WinBle
{
    /// <summary>
    /// The devices of the Windows BLE stack. A scan reports what the controller's watcher hears
    /// until StopScanningDevices; each device gets the controller its type hint needs.
    /// </summary>
    public class WinBleDeviceManager : dravivioDeviceManager
    {
        /// <summary>
        /// Type hints by advertised service, the first found wins.
        /// </summary>
        private static readonly (Guid Service, WinBleDeviceType Hint)[] serviceHints =
        {
            (BleApi.GUID_TECHNOGYM, WinBleDeviceType.TechnoGym),
            (BleApi.GUID_KETTLER_Service, WinBleDeviceType.Kettler),
            (BleApi.GUID_BKOOL_SERVICE, WinBleDeviceType.Bkool),
            (BleApi.GUID_JETBLACK_SERVICE, WinBleDeviceType.JetBlack),
            (BleApi.GUID_KICKER, WinBleDeviceType.WahooKickr),
            (BleApi.GUID_POWERBEAM, WinBleDeviceType.CycleOpsPowerBeam),
            (BleApi.GUID_SRM_TRAINER, WinBleDeviceType.SRMTrainer),
            (BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE, WinBleDeviceType.KineticInRide),
            (BleApi.GUID_KINETIC_SMART_POWERSERVICE, WinBleDeviceType.KineticSmart),
            (BleApi.GUID_FTMS, WinBleDeviceType.FTMS),
            (BleApi.GUID_ELITE_TRAINER, WinBleDeviceType.EliteTrainer),
            (BleApi.GUID_TACX_FEC, WinBleDeviceType.TacxTrainer),
            (BleApi.GUID_TACX_VORTEX, WinBleDeviceType.TacxTrainer)
        };

        /// <summary>
        /// The type hints that fit each trainer class, as the BlueGiga scan filters and
        /// controllers take them.
        /// </summary>
        private static readonly Dictionary<dravivioTrainerTypeClass, WinBleDeviceType[]> trainerHints = new Dictionary<dravivioTrainerTypeClass, WinBleDeviceType[]>
        {
            [dravivioTrainerTypeClass.BKOOL_SMART] = new[] { WinBleDeviceType.Bkool },
            [dravivioTrainerTypeClass.JETBLACK_SMART] = new[] { WinBleDeviceType.JetBlack },
            [dravivioTrainerTypeClass.ELITE_POWER1] = new[] { WinBleDeviceType.EliteTrainer, WinBleDeviceType.FTMS },
            [dravivioTrainerTypeClass.ELITE_SMART1] = new[] { WinBleDeviceType.EliteTrainer },
            [dravivioTrainerTypeClass.CYCLEOPS_POWERBEAM] = new[] { WinBleDeviceType.CycleOpsPowerBeam, WinBleDeviceType.CycleOpsMagnusOrHammer },
            [dravivioTrainerTypeClass.CYCLEOPS_HAMMERMAGNUS] = new[] { WinBleDeviceType.CycleOpsPowerBeam, WinBleDeviceType.CycleOpsMagnusOrHammer },
            [dravivioTrainerTypeClass.CYCLEOPS_PHANTOM5] = new[] { WinBleDeviceType.CycleOpsPowerBeam, WinBleDeviceType.CycleOpsPhantom5 },
            [dravivioTrainerTypeClass.SRM_TRAINER] = new[] { WinBleDeviceType.SRMTrainer },
            [dravivioTrainerTypeClass.WAHOO_SMART1] = new[] { WinBleDeviceType.WahooKickr },
            [dravivioTrainerTypeClass.TACX_SMART1] = new[] { WinBleDeviceType.TacxTrainer },
            [dravivioTrainerTypeClass.KINETIC_INRIDE] = new[] { WinBleDeviceType.KineticInRide, WinBleDeviceType.FTMS },
            [dravivioTrainerTypeClass.KINETIC_SMART] = new[] { WinBleDeviceType.KineticSmart, WinBleDeviceType.KineticInRide },
            [dravivioTrainerTypeClass.KETTLER_BLE] = new[] { WinBleDeviceType.Kettler },
            [dravivioTrainerTypeClass.FTMS_SMART] = new[] { WinBleDeviceType.FTMS },
            [dravivioTrainerTypeClass.TECHNOGYM] = new[] { WinBleDeviceType.TechnoGym },
            [dravivioTrainerTypeClass.POWERMETER_GENERAL] = new[] { WinBleDeviceType.General },
            [dravivioTrainerTypeClass.CLASSIC_GENERAL] = new[] { WinBleDeviceType.General },
        };

        private readonly WinBleHWController hw;
        /// <summary>
        /// Volatile, so a change is seen by Watcher_DeviceFound and by the ScanInProgress getter on
        /// other threads without a lock.
        /// </summary>
        private volatile bool scanInProgress;

        public WinBleDeviceManager(WinBleHWController hardwareController)
        {
            hw = hardwareController;
            // The handler stays attached for the manager's whole life and is removed in Dispose;
            // it ignores reports while no scan runs.
            if (hw.Watcher != null)
            {
                hw.Watcher.DeviceFound += Watcher_DeviceFound;
            }
        }

        public bool IsBleSupported => hw.IsBleSupported;

        public override bool ScanInProgress => scanInProgress;

        public void CheckHwEnabled(bool enable)
        {
            hw.CheckHwEnabled(enable);
        }

        public override dravivioDevice CreateDevice(dravivioDeviceInfo deviceInfo)
        {
            // Only Windows BLE infos are handled, each only once; null tells the caller that
            // nothing was created.
            if (!(deviceInfo is WinBleDeviceInfo bleInfo) || IsDeviceCreated(deviceInfo))
            {
                return null;
            }

            // An info with no hint, such as one converted from an old WinBLE info, is typed as a scan types it.
            if (bleInfo.DeviceTypeHint == WinBleDeviceType.General)
            {
                // Example: an info that advertises GUID_FTMS and no service listed earlier in the
                // table gets FTMS here, and so an FtmsBleController below.
                bleInfo.DeviceTypeHint = TypeHint(bleInfo);
            }

            // The device and its controller are built outside the lock, so two callers may both
            // build one; only the first to take the lock adds its device.
            var device = new WinBleDevice(bleInfo);
            CreateController(device, bleInfo);
            lock (internalDeviceList)
            {
                // This second check, under the lock, catches a device another caller added since
                // the first check; the later caller gets null and its device is dropped.
                if (IsDeviceCreated(deviceInfo))
                {
                    return null;
                }
                internalDeviceList.Add(device);
            }
            // Raised after the lock is released.
            CallEvent(_DeviceAdded, device);
            return device;
        }

        public override bool ScanForNewDevices(dravivioTrainerType trainerType)
        {
            // A second scan is refused while one runs, and none starts without BLE support.
            if (!IsBleSupported || scanInProgress)
            {
                return false;
            }

            base.ScanForNewDevices(trainerType);
            // The flag must be set before the replay below, because Watcher_DeviceFound drops
            // every report while it is false.
            scanInProgress = true;
            // Devices the watcher already knows are replayed, so they are reported as well as
            // those heard from now on.
            foreach (WinBleDeviceInfo info in hw.Watcher.Devices)
            {
                Watcher_DeviceFound(info);
            }
            return true;
        }

        public override void StopScanningDevices()
        {
            // The base stop always runs, but the finished event fires only when a scan was
            // running, so repeated stops raise it once.
            base.StopScanningDevices();
            if (!scanInProgress)
            {
                return;
            }
            scanInProgress = false;
            CallEvent(_DeviceDiscoverFinished, this);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Detaches the handler attached in the constructor, behind the same null check.
            if (hw.Watcher != null)
            {
                hw.Watcher.DeviceFound -= Watcher_DeviceFound;
            }
        }

        private static void CreateController(WinBleDevice device, WinBleDeviceInfo info)
        {
            // The controller is constructed but not stored by this class; hints without a case get
            // the plain BleDeviceController.
            switch (info.DeviceTypeHint)
            {
                case WinBleDeviceType.OSyncRemoteControl: new RemoteControlBleController(device); break;
                case WinBleDeviceType.WahooKickr: new KickrBleController(device); break;
                case WinBleDeviceType.TacxTrainer: new TacxBleController(device); break;
                case WinBleDeviceType.KineticInRide: new KineticInRideBleController(device); break;
                case WinBleDeviceType.KineticSmart: new KineticSmartBleController(device); break;
                case WinBleDeviceType.SRMTrainer: new SrmBleController(device); break;
                // Only this controller also receives the info's RepresentedTrainerInfo.
                case WinBleDeviceType.EliteTrainer: new EliteBleController(device, info.RepresentedTrainerInfo); break;
                case WinBleDeviceType.Bkool: new BkoolBleController(device); break;
                case WinBleDeviceType.JetBlack: new JetBlackBleController(device); break;
                // CycleOpsMagnusOrHammer falls through to the CycleOpsPowerBeam case, so both get
                // the same controller class.
                case WinBleDeviceType.CycleOpsMagnusOrHammer:
                case WinBleDeviceType.CycleOpsPowerBeam: new PowerBeamBleController(device); break;
                case WinBleDeviceType.CycleOpsPhantom5: new IC400BleController(device); break;
                case WinBleDeviceType.Kettler: new KettlerBleController(device); break;
                case WinBleDeviceType.FTMS: new FtmsBleController(device); break;
                case WinBleDeviceType.TechnoGym: new TechnogymBleController(device); break;
                default: new BleDeviceController(device); break;
            }
        }

        /// <summary>
        /// The remote control is known by its name, any other device by its services.
        /// </summary>
        private static WinBleDeviceType TypeHint(WinBleDeviceInfo info)
        {
            // The name test runs first, so a remote control is typed by its name even if it also
            // advertises a service from the table.
            if (RemoteControlBleController.IsRemoteControlName(info.DeviceName))
            {
                return WinBleDeviceType.OSyncRemoteControl;
            }
            // The first entry whose service the device advertises wins. Example: a device
            // advertising both GUID_FTMS and GUID_ELITE_TRAINER gets FTMS, which fits ELITE_POWER1
            // but not ELITE_SMART1. With no match, FirstOrDefault yields the default tuple, whose
            // Hint is the enum's zero value.
            return serviceHints.FirstOrDefault(h => info.Services.Contains(h.Service)).Hint;
        }

        /// <summary>
        /// While scanning, a device heard is reported with the type hint of its services (the
        /// remote control by its name); one whose hint fits the trainer class scanned for stands for
        /// that trainer type.
        /// </summary>
        private void Watcher_DeviceFound(WinBleDeviceInfo info)
        {
            // A report outside a scan, or for a device already created, is ignored.
            if (!scanInProgress || IsDeviceCreated(info))
            {
                return;
            }

            // The hint is recomputed on every report, overwriting any earlier hint on the same
            // info.
            info.DeviceTypeHint = TypeHint(info);
            // trainer is true only when a trainer type is being scanned for, its class is a key of
            // trainerHints, and the hint is in that class's list. Example: scanning for
            // KINETIC_SMART, a device advertising both of those power services gets KineticInRide,
            // which is listed, so it is tagged.
            bool trainer = discoverTrainerType != null && trainerHints.TryGetValue(discoverTrainerType.TrainerClass, out var hints) && hints.Contains(info.DeviceTypeHint);
            // A device that does not fit is still reported, just without a trainer type.
            AddDiscoveredItem(info, trainer ? discoverTrainerType : null);
        }
    }
}
