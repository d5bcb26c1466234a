/*
 * Combines per-transport sub-managers into one device manager. It forwards their device events,
 * fans out create, destroy and scan calls, and keeps a single trainer. The constructor stores the
 * configuration, creates and registers sub-managers through LoadManagers, then creates the
 * configured devices with trainer info attached. If no trainer results, it creates one without a
 * device. It enables hardware on only one of blueGigaManager and winBleManager, then marks every
 * sub-manager Initialized. SwitchUseBlueGiga chooses which of those two paths is active. The Use*
 * properties create or dispose individual sub-managers. Device add and remove events update the
 * trainer and write state back through configuration.Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.ANT;
using alroVel.Device.BlueGiga;
using alroVel.Device.COM;
using alroVel.Device.IP;
using alroVel.Device.Trainer;
using alroVel.Device.WinBle;
using log4net;

namespace alroVel.Device
{
    public class dravivioDeviceMainManager : dravivioDeviceManager
    {
        /// <summary>
        /// Each sub-manager field is null while its Use* flag is off; SubManagers skips the nulls.
        /// </summary>
        protected dravivioDeviceAntManager antManager;
        protected WinBleDeviceManager winBleManager;
        protected dravivioDeviceComManager comManager;
        protected dravivioBlueGigaManager blueGigaManager;
        protected dravivioDeviceIPManager ipManager;

        private dravivioDeviceMainManagerConfiguration configuration = null;

        private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Current trainer. SetupNewTrainer replaces it, and it is cleared when its resistance
        /// controller device is removed.
        /// </summary>
        private dravivioDeviceTrainer trainer;

        public dravivioDeviceMainManager(dravivioDeviceMainManagerConfiguration configuration)
        {
            Preconditions.CheckArgumentNotNull(configuration, nameof(configuration));

            // Runs before the managers exist. Its result only decides whether Windows BLE support
            // is reported at the end, once winBleManager can be queried.
            bool reportWinBleSupport = configuration.ConvertWinBleInfo();

            log.Info("Device main manager creating started");
            this.configuration = configuration;

            // Virtual call from the constructor. configuration is already assigned, which
            // LoadManagers needs because SwitchUseBlueGiga reads it.
            LoadManagers();


            foreach (var devInfo in configuration.Devices)
            {
                // Trainer info is attached before CreateDevice, so the created device's info
                // already reports IsTrainer, which subManager_DeviceAdded uses to set up the
                // trainer.
                if (configuration.TrainerTypeApi != null && configuration.IsTrainer(devInfo))
                {
                    devInfo.RepresentedTrainerInfo = configuration.TrainerTypeApi;
                }
                CreateDevice(devInfo);
            }
            // Ensures a configured trainer type still yields a trainer when no configured device
            // became one.
            if (trainer == null && configuration.TrainerTypeApi != null)
            {
                CreateTrainerWithoutDevice(configuration.TrainerTypeApi);
            }

            // The two calls use opposite flags, so hardware is enabled on exactly one of the two
            // BLE paths.
            blueGigaManager.CheckHwEnabled(configuration.BlueGigaSwitch);
            winBleManager.CheckHwEnabled(!configuration.BlueGigaSwitch);

            foreach (var manager in SubManagers)
                manager.Initialized = true;
            log.Info("Device main manager creating finished");

            if (reportWinBleSupport)
                configuration.ReportWinBle(winBleManager.IsBleSupported);
        }



        /// <summary>
        /// A same-value assignment does nothing. Otherwise the flag is stored and devices of the
        /// path being turned off are destroyed: Windows BLE devices when switching to BlueGiga,
        /// BlueGiga devices otherwise. Hardware is then toggled and a property change is raised.
        /// </summary>
        public bool SwitchUseBlueGiga
        {
            get { return configuration.BlueGigaSwitch; }
            set
            {
                if (configuration.BlueGigaSwitch == value)
                {
                    // no change
                    return;
                }
                configuration.BlueGigaSwitch = value;
                var devicesToDestroy = configuration.BlueGigaSwitch
                    ? winBleManager.Devices
                    : blueGigaManager.Devices;
                foreach (var dev in devicesToDestroy)
                    DestroyDevice(dev);
                BlueGigaWinSwitchCheckHw(configuration.BlueGigaSwitch);
                OnPropertyChanged(nameof(SwitchUseBlueGiga));
            }
        }

        public WinBleDeviceManager BLEManager => winBleManager;
        // only for informative purposes. If BLE should be actually used, check SwitchUseBlueGiga
        public bool BleManagerSupported => winBleManager.IsBleSupported;

        /// <summary>
        /// Set-once: null is ignored, a second non-null value throws, and the first value is
        /// registered for event forwarding.
        /// </summary>
        public dravivioDeviceIPManager IPManager
        {
            get { return ipManager; }
            set
            {
                if (value == null)
                    return;
                if (ipManager != null)
                {
                    throw new InvalidOperationException("cannot rewrite IP manager !!!");
                }

                ipManager = value;
                RegisterManager(ipManager);
            }
        }

        public dravivioBlueGigaManager BlueGiga => blueGigaManager;
        public dravivioDeviceComManager COMManager
        {
            get { return comManager; }
            set
            {
                if (value == null)
                    return;
                if (comManager != null)
                {
                    throw new InvalidOperationException("cannot rewrite COM manager !!!");
                }

                comManager = value;
                RegisterManager(comManager);
            }
        }

        /// <summary>
        /// True creates and registers a new manager; false disposes it, unregisters it and clears
        /// the field. UseIP, UseBlueGiga, UseWinBLE and UseANT follow the same pattern.
        /// </summary>
        public bool UseCOM
        {
            get { return comManager != null; }
            set
            {
                if (UseCOM == value)
                    return;
                if (comManager != null)
                {
                    comManager.Dispose();
                    UnRegisterManager(comManager);
                    comManager = null;
                }
                else
                {
                    comManager = new dravivioDeviceComManager();
                    RegisterManager(comManager);
                }
            }
        }

        public bool UseIP
        {
            get { return ipManager != null; }
            set
            {
                if (UseIP == value)
                    return;
                if (ipManager != null)
                {
                    ipManager.Dispose();
                    UnRegisterManager(ipManager);
                    ipManager = null;
                }
                else
                {
                    ipManager = new dravivioDeviceIPManager();
                    RegisterManager(ipManager);
                }
            }
        }

        public bool UseBlueGiga
        {
            get { return blueGigaManager != null; }
            set
            {
                if (UseBlueGiga == value)
                    return;
                if (blueGigaManager != null)
                {
                    blueGigaManager.Dispose();
                    UnRegisterManager(blueGigaManager);
                    blueGigaManager = null;
                }
                else
                {
                    blueGigaManager = new dravivioBlueGigaManager(dravivioBlueGigaHWController.Instance);
                    RegisterManager(blueGigaManager);
                }
            }
        }

        public bool UseWinBLE
        {
            get { return winBleManager != null; }
            set
            {
                if (UseWinBLE == value)
                    return;
                if (winBleManager != null)
                {
                    winBleManager.Dispose();
                    UnRegisterManager(winBleManager);
                    winBleManager = null;
                }
                else
                {
                    winBleManager = new WinBleDeviceManager(WinBleHWController.Instance);
                    RegisterManager(winBleManager);
                }
            }
        }

        /// <summary>
        /// Wires the sub-manager's events to this manager's forwarding handlers and passes on the
        /// shared settings environment. UnRegisterManager removes the same handlers but leaves
        /// Settings as it is.
        /// </summary>
        protected void RegisterManager(dravivioDeviceManager manager)
        {
            manager.NewDeviceDiscovered += subManager_NewDeviceDiscovered;
            manager.DeviceDiscoverFinished += subManager_DeviceDiscoverFinished;
            manager.DeviceRemoved += subManager_DeviceRemoved;
            manager.DeviceAdded += subManager_DeviceAdded;
            manager.DeviceConnectionStatusChanged += subManager_DeviceConnectionStatusChanged;
            manager.NewValue += subManager_NewValue;
            manager.Settings = settings;
        }

        protected void UnRegisterManager(dravivioDeviceManager manager)
        {
            manager.NewDeviceDiscovered -= subManager_NewDeviceDiscovered;
            manager.DeviceDiscoverFinished -= subManager_DeviceDiscoverFinished;
            manager.DeviceRemoved -= subManager_DeviceRemoved;
            manager.DeviceAdded -= subManager_DeviceAdded;
            manager.DeviceConnectionStatusChanged -= subManager_DeviceConnectionStatusChanged;
            manager.NewValue -= subManager_NewValue;
        }

        public dravivioDeviceAntManager ANTManager
        {
            get { return antManager; }
            set
            {
                // fixed ANT manager type for the complete lifetime of the object.
                if (value == null)
                    return; // nothing to do
                if (antManager != null)
                {
                    throw new InvalidOperationException("cannot rewrite ANT manager !!!");
                }

                antManager = value;
                RegisterManager(antManager);
            }
        }

        /// <summary>
        /// The old trainer's resistance device is destroyed only when it is non-null and differs
        /// from trainerDevice. Example: the trainer uses device A and device B is added as a
        /// trainer, so A is destroyed; A added again keeps A. A new trainer is then built and the
        /// configuration is updated.
        /// </summary>
        private void SetupNewTrainer(dravivioTrainerType trainerType, dravivioDevice trainerDevice = null)
        {
            if (trainer != null && trainer.ResistanceControllerDevice != trainerDevice && Trainer.ResistanceControllerDevice != null)
            {
                DestroyDevice(trainer.ResistanceControllerDevice);
            }
            trainer = new dravivioDeviceTrainer(trainerType, this);
            if (configuration != null)
                this.configuration.Update(this);
        }

        // virtual metod called across constructor
        protected virtual void LoadManagers()
        {
            // Order matters: UseWinBLE must run before BleManagerSupported is read, because that
            // property dereferences winBleManager.
            UseANT = true;
            UseWinBLE = true;
            UseCOM = true;
            UseBlueGiga = true;
            UseIP = true;
            // Without Windows BLE support the BlueGiga path is forced on. The setter's destroy
            // loop finds no Windows BLE devices yet at this point.
            if (!BleManagerSupported)
                SwitchUseBlueGiga = true;
        }

        protected override void Initialize()
        {
            // Initialization is delegated to the trainer, if one exists.
            if (trainer != null)
            {
                trainer.InitFromManager(this);
            }
        }

        public dravivioDeviceTrainer Trainer
        {
            get { return trainer; }
            set
            {
                // The trainer can be replaced through this setter only before this manager is
                // Initialized; internal paths assign the field directly.
                if (Initialized)
                {
                    throw new InvalidOperationException("cannot set trainer");
                }
                trainer = value;
            }
        }



        /// <summary>
        /// A new array is built on each call in a fixed order. That order decides which sub-manager
        /// gets the first chance to create or destroy a device.
        /// </summary>
        public override dravivioDeviceManager[] SubManagers
            => new dravivioDeviceManager[]{
                antManager,
                winBleManager,
                comManager,
                blueGigaManager,
                ipManager}.Where(m => m != null).ToArray();


        public bool UseANT
        {
            get { return antManager != null; }
            set
            {
                if (UseANT == value)
                    return;
                if (antManager != null)
                {
                    antManager.Dispose();
                    UnRegisterManager(antManager);
                    antManager = null;
                }
                else
                {
                    antManager = new dravivioDeviceAntManager();
                    RegisterManager(antManager);
                }
            }
        }

        private void subManager_NewValue(dravivioDeviceAttributeValue val)
        {
            CallEvent(_NewValue, val);
        }

        private void subManager_DeviceConnectionStatusChanged(dravivioDevice dev)
        {
            CallEvent(_DeviceConnectionStatusChanged, dev);
        }

        public override dravivioDevice CreateDevice(dravivioDeviceInfo deviceInfo)
        {
            // Each sub-manager is offered the info in SubManagers order, and the first non-null
            // device is returned. Null means no sub-manager accepted it.
            log.Info($"Creating device: {deviceInfo.Name} isTrainer: {deviceInfo.IsTrainer}");
            dravivioDevice dev = null;

            foreach (var manager in SubManagers)
            {
                dev = manager.CreateDevice(deviceInfo);
                if (dev != null)
                    return dev;
            }

            return null;
        }
        public override bool DestroyDevice(dravivioDevice dev)
        {

            // Stops at the first sub-manager that reports it destroyed the device; false if none
            // did.
            foreach (var manager in SubManagers)
            {
                if (manager.DestroyDevice(dev))
                    return true;
            }
            return false;
        }

        public void CreateTrainerWithoutDevice(dravivioTrainerType trainerType)
        {
            SetupNewTrainer(trainerType);
        }

        public override dravivioDeviceInfo[] DiscoveredDevices
        {
            get
            {
                // Concatenates every sub-manager's discovered list in SubManagers order into a new
                // array.
                List<dravivioDeviceInfo> devs = new List<dravivioDeviceInfo>();
                foreach (var manager in SubManagers)
                {
                    devs.AddRange(manager.DiscoveredDevices);
                }
                return devs.ToArray();
            }
        }

        public override bool ScanForNewDevices(dravivioTrainerType trainerType)
        {
            // The inactive BLE path is skipped: with SwitchUseBlueGiga true, winBleManager is not
            // asked. The non-short-circuit |= still asks every remaining manager, and the result
            // is true if any of them started a scan.
            bool result = false;

            log.Info($"Starting scan for devices trainerType: {trainerType?.Name}");

            // Workaround to scan for or BlueGiga and BLE
            // hacky mark for future refactoring
            foreach (var manager in SubManagers)
            {
                if (manager == winBleManager && SwitchUseBlueGiga)
                    continue;
                if (manager == blueGigaManager && !SwitchUseBlueGiga)
                    continue;
                result |= manager.ScanForNewDevices(trainerType);
            }
            return result;
        }

        public override void StopScanningDevices()
        {
            // Stops scanning on every sub-manager, including the inactive BLE path.
            foreach (var manager in SubManagers)
            {
                manager.StopScanningDevices();
            }
        }

        private void subManager_DeviceAdded(dravivioDevice dev)
        {
            //Update trainer when we use a trainer for this device
            if (dev.DeviceInfo.IsTrainer)
            {
                // A device whose info marks it as a trainer becomes the new trainer's device,
                // which may destroy the previous trainer device.
                SetupNewTrainer(dev.DeviceInfo.RepresentedTrainerInfo, dev);
            }
            //update the configuration
            configuration?.Update(this);
            CallEvent(_DeviceAdded, dev);
        }

        private void subManager_DeviceRemoved(dravivioDevice dev)
        {
            // The trainer is dropped without raising an event when its resistance device goes
            // away; no replacement is created here.
            if (trainer != null && trainer.ResistanceControllerDevice == dev)
            {
                //do not call any event. just destroy
                trainer = null;
            }
            //update the configuration
            configuration?.Update(this);
            CallEvent(_DeviceRemoved, dev);
        }

        /// <summary>
        /// True while any sub-manager is scanning.
        /// </summary>
        public override bool ScanInProgress => SubManagers.Count(obj => obj.ScanInProgress) > 0;

        private void BlueGigaWinSwitchCheckHw(bool blueGiga)
        {
            blueGigaManager.CheckHwEnabled(blueGiga);
            winBleManager.CheckHwEnabled(!blueGiga);
        }

        private void subManager_DeviceDiscoverFinished(dravivioDeviceManager manager)
        {
            // Only the last finishing sub-manager triggers the combined event. Example: two
            // managers are scanning; the first finishes while the other still scans, so nothing is
            // raised; when the second finishes, the event fires. This relies on the finishing
            // manager already reporting ScanInProgress as false.
            if (SubManagers.Count(obj => obj.ScanInProgress) == 0)
                CallEvent(_DeviceDiscoverFinished, this);
        }

        private void subManager_NewDeviceDiscovered(dravivioDeviceInfo deviceInfo)
        {
            CallEvent(_NewDeviceDiscovered, deviceInfo);
        }

    }
}
