/*
 * Manages BLE devices reached through a BlueGiga hardware controller. Discovery callbacks from the
 * controller are filtered by the services each device advertises, either for the requested trainer
 * type or as a general sensor, and matches go to AddDiscoveredItem. CreateDevice turns a
 * discovered info into a device, attaches a protocol controller chosen by trainer class, stores
 * the device in internalDeviceList and raises the device-added event. ManagerLoop, driven by
 * tmrLoop, calls Connect on each device from GetDevices. The volatile scanInProgress flag, set by
 * ScanForNewDevices and cleared by hw_ScanFinished, pauses that loop so connections and scanning
 * do not overlap.
 */
using alroVel.Device.BLE;
using alroVel.Device.Trainer;
using alroVel.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace alroVel.Device.BlueGiga
{
    public class dravivioBlueGigaManager : dravivioDeviceManager
    {
        #region Events

        /// <summary>
        /// Backed by the _inserted weak event; hw_AccessibleChanged raises it with null arguments
        /// on every accessibility change, whether the dongle appeared or vanished.
        /// </summary>
        public event EventHandler<Object> BlueGigaInsertedOrEjected { add { _inserted += value; } remove { _inserted -= value; } }

        /// <summary>
        /// Reads the controller's live state on each call, so it can change between the event and
        /// the read.
        /// </summary>
        public Boolean IsBlueGigaInserted { get { return hw.IsAccessible; } }

        #endregion Events

        #region Private member data

        private alroVel.Device.BlueGiga.dravivioBlueGigaHWController hw;

        /// <summary>
        /// Holds the subscribers added through BlueGigaInsertedOrEjected; raised through CallEvent.
        /// </summary>
        private dravivioWeakEvent<EventHandler<Object>> _inserted = new dravivioWeakEvent<EventHandler<object>>();

        private dravivioCollectionNotificator<dravivioDeviceBlueGiga> devices = new dravivioCollectionNotificator<dravivioDeviceBlueGiga>();

        private OneTickTimer tmrLoop;

        /// <summary>
        /// Volatile so the timer-driven ManagerLoop sees writes made by ScanForNewDevices and by
        /// the hardware's scan-finished callback.
        /// </summary>
        private volatile bool scanInProgress = false;

        private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        #endregion Private member data

        #region Constructor - destructor

        public dravivioBlueGigaManager(dravivioBlueGigaHWController hardwareController)
        {
            // All three handlers are attached before the timer starts, so discovery and
            // accessibility changes are handled from the start.
            hw = hardwareController ?? throw new ArgumentNullException("hardwareController");
            hw.ScanFinished += hw_ScanFinished;
            hw.AccessibleChanged += hw_AccessibleChanged;
            hw.DeviceDiscovered += hw_DeviceDiscovered;

            // Dispose disposes this timer and sets it to null, which ScanForNewDevices treats as
            // "manager disposed".
            tmrLoop = new OneTickTimer(ManagerLoop, 1000);
            tmrLoop.Start(0);
        }

        #endregion Constructor - destructor

        #region Public functions

        public void CheckHwOneTime()
        {
            hw.CheckHwOneTime();
        }

        public void CheckHwEnabled(bool enable)
        {
            hw.CheckHwEnable(enable);
        }

        /// <summary>
        /// The value argument is ignored; subscribers read the current state through
        /// IsBlueGigaInserted, which is also announced as a changed property.
        /// </summary>
        private void hw_AccessibleChanged(bool value)
        {
            CallEvent(_inserted, this, null);
            OnPropertyChanged(() => IsBlueGigaInserted);
        }

        /// <summary>
        /// Returns early during a scan, so devices that ScanForNewDevices disconnected are not
        /// reconnected until hw_ScanFinished clears the flag.
        /// </summary>
        private void ManagerLoop(object state)
        {
            if (scanInProgress)
                return;

            foreach (dravivioDevice dev in GetDevices())
            {
                dev.Connect();
            }
        }

        /// <summary>
        /// Returns false when the device is not in internalDeviceList. The cast holds because
        /// CreateDevice adds only dravivioDeviceBlueGiga instances. The passkey handler is detached
        /// before Destroy so a destroyed device cannot publish pairing requests.
        /// </summary>
        public override bool DestroyDevice(dravivioDevice dev)
        {
            lock (internalDeviceList)
            {
                if (!internalDeviceList.Contains(dev))
                    return false;

                dravivioDeviceBlueGiga deviceBlueGiga = (dravivioDeviceBlueGiga)dev;
                deviceBlueGiga.PairingPasskeyRequest -= BleDevice_PairingPasskeyRequest;
                deviceBlueGiga.Destroy();
                internalDeviceList.Remove(dev);
                return true;
            }
        }

        /// <summary>
        /// Returns null for info that is not BlueGiga info, for a device already created, or for a
        /// trainer class with no controller here. Without RepresentedTrainerInfo, IsRemoteControl,
        /// set from the name in hw_DeviceDiscovered, picks RemoteControlBleController or
        /// BleDeviceController. Each controller is built around newDevice and no reference to it is
        /// kept here.
        /// </summary>
        public override dravivioDevice CreateDevice(dravivioDeviceInfo deviceInfo)
        {
            if (!(deviceInfo is dravivioDeviceInfoBlueGiga infoBlueGiga))
                return null;

            if (IsDeviceCreated(deviceInfo))
                return null;

            dravivioDeviceBlueGiga newDevice = new dravivioDeviceBlueGiga(infoBlueGiga);

            if (infoBlueGiga.RepresentedTrainerInfo == null)
            {
                if (infoBlueGiga.IsRemoteControl == true)
                    new RemoteControlBleController(newDevice);
                else
                    new BleDeviceController(newDevice);
            }
            else
            {
                if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.BKOOL_SMART)
                    new BkoolBleController(newDevice);
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.JETBLACK_SMART)
                    new JetBlackBleController(newDevice);
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.ELITE_POWER1)
                {
                    // Elite units that advertise the FTMS service use the FTMS controller; others
                    // use the Elite controller with the trainer info.
                    if (infoBlueGiga.Services.Contains(BleApi.GUID_FTMS))
                        new FtmsBleController(newDevice);
                    else
                        new EliteBleController(newDevice, infoBlueGiga.RepresentedTrainerInfo);
                }
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.ELITE_SMART1)
                {
                    if (infoBlueGiga.Services.Contains(BleApi.GUID_FTMS))
                        new FtmsBleController(newDevice);
                    else
                        new EliteBleController(newDevice, infoBlueGiga.RepresentedTrainerInfo);
                }
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.CYCLEOPS_POWERBEAM)
                    new PowerBeamBleController(newDevice);
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.CYCLEOPS_HAMMERMAGNUS)
                    new PowerBeamBleController(newDevice);
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.SRM_TRAINER)
                    new SrmBleController(newDevice);
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.CYCLEOPS_PHANTOM5)
                    new IC400BleController(newDevice);
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.WAHOO_SMART1)
                    new KickrBleController(newDevice);
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.TACX_SMART1)
                    new TacxBleController(newDevice);
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.KINETIC_INRIDE)
                {
                    // An inRide trainer without the Kinetic inRide power service falls back to the
                    // FTMS controller.
                    if (infoBlueGiga.Services.Contains(BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE) == true)
                        new KineticInRideBleController(newDevice);
                    else
                        new FtmsBleController(newDevice);
                }
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.KINETIC_SMART)
                {
                    // A Kinetic smart trainer that advertises the Kinetic smart power service is
                    // handled by the inRide controller; otherwise by the smart controller.
                    if (infoBlueGiga.Services.Contains(BleApi.GUID_KINETIC_SMART_POWERSERVICE) == true)
                        new KineticInRideBleController(newDevice);
                    else
                        new KineticSmartBleController(newDevice);
                }
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.KETTLER_BLE)
                {
                    new KettlerBleController(newDevice);
                }
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.FTMS_SMART)
                {
                    new FtmsBleController(newDevice);
                }
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.TECHNOGYM)
                {
                    new TechnogymBleController(newDevice);
                }
                else if (infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL ||
                    infoBlueGiga.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL)
                {
                    new BleDeviceController(newDevice);
                }
                else
                {
                    // newDevice has already been constructed but is neither added nor announced.
                    log.Error("NOT IMPLEMENTED DEVICE CLASS FOR BLUEGIGA" + infoBlueGiga.RepresentedTrainerInfo.TrainerClass.Name);
                    return null;
                }
            }
            // Checked again under the lock because two callers can both pass the first check. Only
            // the first one adds the device; the other gets null.
            lock (internalDeviceList)
            {
                if (IsDeviceCreated(deviceInfo))
                    return null;
                internalDeviceList.Add(newDevice);
            }
            // The handler is attached only to a device that was actually added; DestroyDevice
            // removes it.
            newDevice.PairingPasskeyRequest += BleDevice_PairingPasskeyRequest;
            CallEvent(_DeviceAdded, newDevice);
            return newDevice;
        }

        #endregion Public functions

        #region Overridable

        /// <summary>
        /// scanInProgress is not cleared here; it clears only when the hardware reports
        /// ScanFinished.
        /// </summary>
        public override void StopScanningDevices()
        {
            base.StopScanningDevices();
            hw.StopScan();
        }

        /// <summary>
        /// Once tmrLoop is null a repeat call skips the detach, though base.Dispose still runs each
        /// time.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (tmrLoop == null)
                return;

            hw.DeviceDiscovered -= hw_DeviceDiscovered;
            hw.ScanFinished -= hw_ScanFinished;
            hw.AccessibleChanged -= hw_AccessibleChanged;
            tmrLoop.Dispose();
            tmrLoop = null;
        }

        public override string GetSystemInfo()
        {
            return hw.GetSystemInfo();
        }

        #endregion Overridable

        #region Discovery
       
        /// <summary>
        /// Devices already created are ignored. When a trainer type is being scanned for and the
        /// device fails its filter, the sensor filter is still tried, and a match is added with a
        /// null trainer type.
        /// </summary>
        private void hw_DeviceDiscovered(dravivioDeviceInfoBlueGiga value)
        {
            if (IsDeviceCreated(value))
                return;

            value.IsRemoteControl = RemoteControlBleController.IsRemoteControlName(value.DeviceName);

            if (discoverTrainerType != null && CheckScanTrainerFilter(value) == true)
                AddDiscoveredItem(value, discoverTrainerType);
            else if (CheckScanSensorsFilter(value) == true)
                AddDiscoveredItem(value, null);
        }

        /// <summary>
        /// Requires no particular service and rejects devices advertising the PowerBeam or Kicker
        /// services.
        /// </summary>
        private bool CheckScanSensorsFilter(dravivioDeviceInfoBlueGiga devInfo)
        {
            return CheckScanFilter(devInfo,
              new Guid[] { },
              new Guid[] {BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER});
        }

        /// <summary>
        /// Each trainer class pairs required services (all must be present) with banned services
        /// (none may be present). Empty lists make CheckScanFilter return true, so Kinetic, Elite
        /// Power and Bkool scans accept any device. SRM also needs "SRM" in the name,
        /// case-insensitive. Classes not listed return false unless they are CLASSIC_GENERAL.
        /// </summary>
        private bool CheckScanTrainerFilter(dravivioDeviceInfoBlueGiga devInfo)
        {
            if (discoverTrainerType == null)
                return false;

            if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.CYCLEOPS_PHANTOM5 ||
                discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.CYCLEOPS_POWERBEAM ||
                discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.CYCLEOPS_HAMMERMAGNUS)
                return CheckScanFilter(devInfo,
                  new Guid[] { BleApi.GUID_POWER, BleApi.GUID_POWERBEAM },
                  new Guid[] { BleApi.GUID_NORDIC_UART, BleApi.GUID_KICKER });
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.SRM_TRAINER)
                return devInfo.Name?.ToUpper().Contains("SRM")==true && CheckScanFilter(devInfo, 
                    new Guid[] {  },
                    new Guid[] { BleApi.GUID_NORDIC_UART, BleApi.GUID_KICKER });
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TACX_SMART1)
                return CheckScanFilter(devInfo,
                  new Guid[] { BleApi.GUID_POWER },
                  new Guid[] { BleApi.GUID_NORDIC_UART, BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER });
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.WAHOO_SMART1)
                return CheckScanFilter(devInfo,
                  new Guid[] { BleApi.GUID_POWER },
                  new Guid[] { BleApi.GUID_NORDIC_UART, BleApi.GUID_POWERBEAM});
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL)
            {
                // A name containing "stages" in any case is accepted without checking services.
                if (devInfo.Name?.ToLower().Contains("stages") == true)
                    return true;

                return CheckScanFilter(devInfo,
                   new Guid[] { },
                   new Guid[] { BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_INRIDE)
            {
                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KETTLER_BLE)
            {
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_KETTLER_Service }, new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_SMART)
            {
                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_POWER1)
            {
                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.BKOOL_SMART)
            {
                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_SMART1)
            {
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_ELITE_TRAINER }, new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.JETBLACK_SMART)
            {
                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { BleApi.GUID_HEARTRATE, BleApi.GUID_POWERBEAM,
                    BleApi.GUID_BKOOL_SERVICE, BleApi.GUID_KICKER, BleApi.GUID_CYCLEOPS_BOOTLOADER});
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.FTMS_SMART)
            {
                return CheckScanFilter(devInfo, 
                    new Guid[] { BleApi.GUID_FTMS},
                    new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TECHNOGYM)
            {
                return CheckScanFilter(devInfo,
                    new Guid[] { BleApi.GUID_TECHNOGYM },
                    new Guid[] { });
            }
            else
            {
                return discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL && CheckScanFilter(devInfo,
                  new Guid[] { },
                  new Guid[] { BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER, BleApi.GUID_NORDIC_UART });
            }
        }

        /// <summary>
        /// Only bytes 0 and 1 are read, so for a full 128-bit GUID this returns the low 16 bits of
        /// its first field.
        /// </summary>
        public static ushort GetGuidShortID(Guid g)
        {
            byte[] guidBytes = g.ToByteArray();

            // Bytes 0 and 1 are the low two bytes of the first GUID field in little-endian order,
            // so byte 1 is the high byte; bytes 0D 18 give 0x180D.
            return (ushort)(guidBytes[1] * 256 + guidBytes[0]);
        }
        /// <summary>
        /// Bytes 2-3 are the high half of the first field and bytes 4-5 the second field. For
        /// 0000180D-0000-1000-8000-00805F9B34FB they are all zero, so it returns true. The
        /// remaining eight bytes are not checked.
        /// </summary>
        public static bool IsShortID(Guid g)
        {
            byte[] guidBytes = g.ToByteArray();

            return guidBytes.Skip(2).Take(4).Max() == 0;
        }

        /// <summary>
        /// A short-ID entry matches any device service with the same low 16 bits, even a 128-bit
        /// service, while a full GUID needs an exact match. Example: required GUID_POWER as a short
        /// ID passes if any advertised service reduces to the same 16-bit value. A Count of zero
        /// means absent; a Count above zero means present.
        /// </summary>
        private bool CheckScanFilter(dravivioDeviceInfoBlueGiga devInfo, Guid[] requiredServices, Guid[] bannedServices)
        {
            foreach (Guid s in requiredServices)
            {
                if(IsShortID(s))
                {
                    ushort sID = GetGuidShortID(s);
                    if (devInfo.Services.Count(obj=> GetGuidShortID(obj)== sID)==0)
                        return false;
                }
                else
                {
                    if (devInfo.Services.Count(obj => obj.CompareTo(s) == 0) == 0)
                        return false;

                }
            }
            foreach (Guid s in bannedServices)
            {
                if (IsShortID(s))
                {
                    ushort sID = GetGuidShortID(s);
                    if (devInfo.Services.Count(obj => GetGuidShortID(obj) == sID) > 0)
                        return false;
                }
                else
                {
                    if (devInfo.Services.Count(obj => obj.CompareTo(s) == 0) > 0)
                        return false;
                }
            }

            return true;
        }

        public override bool ScanInProgress{ get{ return scanInProgress; } }

        /// <summary>
        /// Ignores the callback when no scan is flagged, so _DeviceDiscoverFinished fires once per
        /// scan started here.
        /// </summary>
        private void hw_ScanFinished()
        {
            if (!scanInProgress)
                return;

            scanInProgress = false;
            CallEvent(_DeviceDiscoverFinished, this);
        }

        /// <summary>
        /// Returns false while a scan runs or after Dispose. The flag is set before disconnecting
        /// devices so ManagerLoop cannot reconnect them in between. It is then replaced by
        /// BeginScan's result, so a failed start returns false and lets the loop resume connecting.
        /// </summary>
        public override bool ScanForNewDevices(dravivioTrainerType trainerType)
        {
            if (ScanInProgress || tmrLoop == null)
                return false;

            base.ScanForNewDevices(trainerType);

            scanInProgress = true;

            foreach (dravivioDevice dev in GetDevices())
            {
                if (dev.ConnectionStatus != dravivioDeviceConnectionStatus.Disconnected)
                    dev.Disconnect();
            }
            scanInProgress = hw.BeginScan();
            return scanInProgress;
        }

        #endregion Discovery

        #region Bondable event handler

        /// <summary>
        /// The message carries the requesting device and this manager, and is sent through
        /// PublishMessageLastInstance.
        /// </summary>
        private void BleDevice_PairingPasskeyRequest(dravivioIBleBondableDevice device)
        {
            dravivioApplicationBackend.PublishMessageLastInstance(new dravivioBlePairingPasskeyRequestMessage(device, this));
        }

        #endregion Bondable event handler
    }
}
