using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.Trainer;

namespace alroVel.Device
{
    /// <summary>
    /// Base of the device managers. It keeps the devices a manager created and the devices its
    /// scans discovered, and passes on the events of its devices; a manager made of sub-managers
    /// also lists their devices.
    /// </summary>
    public abstract class dravivioDeviceManager : dravivioPropertyChangeNotificator, IDisposable
    {
        public delegate void dravivioDeviceManagerAction(dravivioDeviceManager manager);

        protected readonly dravivioCollectionNotificator<dravivioDevice> internalDeviceList = new dravivioCollectionNotificator<dravivioDevice>();
        private readonly List<dravivioDeviceInfo> discoveredDevices = new List<dravivioDeviceInfo>();
        private bool initialized;

        protected dravivioTrainerType discoverTrainerType;
        protected dravivioIDeviceEnvironment settings;

        protected dravivioWeakEvent<DeviceAction> _DeviceAdded;
        protected dravivioWeakEvent<DeviceAction> _DeviceRemoved;
        protected dravivioWeakEvent<DeviceAction> _DeviceConnectionStatusChanged;
        protected dravivioWeakEvent<dravivioDeviceManagerAction> _DeviceDiscoverFinished;
        protected dravivioWeakEvent<dravivioDeviceInfo.dravivioDeviceInfoAction> _NewDeviceDiscovered;
        protected dravivioWeakEvent<dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction> _NewValue;

        protected dravivioDeviceManager()
        {
            // Devices added to the list report their values and status through this manager; a
            // removed device is reported as removed.
            internalDeviceList.ItemAdded += DeviceList_ItemAdded;
            internalDeviceList.ItemRemoved += DeviceList_ItemRemoved;
        }

        public event dravivioDeviceInfo.dravivioDeviceInfoAction NewDeviceDiscovered
        {
            add { _NewDeviceDiscovered += value; }
            remove { _NewDeviceDiscovered -= value; }
        }

        public event dravivioDeviceManagerAction DeviceDiscoverFinished
        {
            add { _DeviceDiscoverFinished += value; }
            remove { _DeviceDiscoverFinished -= value; }
        }

        public event DeviceAction DeviceAdded
        {
            add { _DeviceAdded += value; }
            remove { _DeviceAdded -= value; }
        }

        public event DeviceAction DeviceRemoved
        {
            add { _DeviceRemoved += value; }
            remove { _DeviceRemoved -= value; }
        }

        public event DeviceAction DeviceConnectionStatusChanged
        {
            add { _DeviceConnectionStatusChanged += value; }
            remove { _DeviceConnectionStatusChanged -= value; }
        }

        public event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue
        {
            add { _NewValue += value; }
            remove { _NewValue -= value; }
        }

        /// <summary>
        /// The environment handed to the sub-managers, to each device that has none yet and to
        /// every device added from then on.
        /// </summary>
        public dravivioIDeviceEnvironment Settings
        {
            set
            {
                settings = value;
                foreach (var manager in SubManagers)
                    manager.Settings = value;
                foreach (var dev in internalDeviceList.ToArray())
                    if (dev.Settings == null)
                        dev.Settings = value;
            }
        }

        /// <summary>
        /// Setting it the first time runs Initialize.
        /// </summary>
        public bool Initialized
        {
            get { return initialized; }
            set
            {
                if (initialized == value)
                    return;
                initialized = value;
                if (initialized)
                    Initialize();
            }
        }

        /// <summary>
        /// A snapshot of the devices, so callers may destroy devices while going through it.
        /// </summary>
        public IEnumerable<dravivioDevice> Devices => GetDevices();

        public virtual dravivioDeviceManager[] SubManagers => new dravivioDeviceManager[0];

        public virtual dravivioDeviceInfo[] DiscoveredDevices
        {
            get
            {
                lock (discoveredDevices)
                    return discoveredDevices.ToArray();
            }
        }

        public virtual bool ScanInProgress => false;

        /// <summary>
        /// A manager without a driver creates no device.
        /// </summary>
        public virtual dravivioDevice CreateDevice(dravivioDeviceInfo deviceInfo) => null;

        /// <summary>
        /// Disconnects and removes a device of this manager; false for any other device.
        /// </summary>
        public virtual bool DestroyDevice(dravivioDevice dev)
        {
            lock (internalDeviceList)
            {
                if (!internalDeviceList.Contains(dev))
                    return false;
                dev.Disconnect();
                internalDeviceList.Remove(dev);
                return true;
            }
        }

        /// <summary>
        /// Starts a scan for devices, as trainers of this type where they pass for one. The base
        /// forgets the devices of the last scan and starts nothing.
        /// </summary>
        public virtual bool ScanForNewDevices(dravivioTrainerType trainerType)
        {
            discoverTrainerType = trainerType;
            lock (discoveredDevices)
                discoveredDevices.Clear();
            return false;
        }

        public virtual void StopScanningDevices()
        {
        }

        public virtual string GetSystemInfo() => null;

        /// <summary>
        /// Disconnects this manager's devices and disposes its sub-managers.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var dev in internalDeviceList.ToArray())
                dev.Disconnect();
            foreach (var manager in SubManagers)
                manager.Dispose();
        }

        protected virtual void Initialize()
        {
        }

        protected IEnumerable<dravivioDevice> GetDevices()
            => internalDeviceList.ToArray().Concat(SubManagers.SelectMany(m => m.Devices)).ToArray();

        /// <summary>
        /// Whether a device exists for this info, or for another info with the same device ID.
        /// </summary>
        protected bool IsDeviceCreated(dravivioDeviceInfo deviceInfo)
            => internalDeviceList.Exists(d => d.DeviceInfo == deviceInfo || deviceInfo.DeviceID?.IsEquivalentTo(d.DeviceInfo.DeviceID) == true);

        /// <summary>
        /// Records a device the scan found, as the given trainer type or none, once per device ID.
        /// </summary>
        protected void AddDiscoveredItem(dravivioDeviceInfo deviceInfo, dravivioTrainerType trainerType)
        {
            lock (discoveredDevices)
            {
                if (discoveredDevices.Any(d => d.DeviceID.IsEquivalentTo(deviceInfo.DeviceID)))
                    return;
                deviceInfo.RepresentedTrainerInfo = trainerType;
                discoveredDevices.Add(deviceInfo);
            }
            CallEvent(_NewDeviceDiscovered, deviceInfo);
        }

        private void DeviceList_ItemAdded(object sender, EventArgs e)
        {
            var dev = (dravivioDevice)sender;
            if (settings != null)
                dev.Settings = settings;
            dev.NewValue += Device_NewValue;
            dev.ConnectionStatusChanged += Device_ConnectionStatusChanged;
        }

        private void DeviceList_ItemRemoved(object sender, EventArgs e)
        {
            var dev = (dravivioDevice)sender;
            dev.NewValue -= Device_NewValue;
            dev.ConnectionStatusChanged -= Device_ConnectionStatusChanged;
            CallEvent(_DeviceRemoved, dev);
        }

        private void Device_NewValue(dravivioDeviceAttributeValue value)
        {
            CallEvent(_NewValue, value);
        }

        private void Device_ConnectionStatusChanged(dravivioDevice dev)
        {
            CallEvent(_DeviceConnectionStatusChanged, dev);
        }
    }
}
