/*
 * Decides whether Windows BLE can be used, tracks the adapter state, and runs the device watcher
 * only while enabled by the caller and the state is Available. The constructor checks support,
 * creates the watcher, subscribes to system device-change events and starts a first state check.
 * Each device change schedules a delayed recheck; a change of BleState raises BleStateChanged and
 * starts or stops the watcher. A shared instance is created on first access and released by
 * DisposeInstance.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using alroVel.ComponentModel;
using alroVel.Device.BLE;
using alroVel.Threading;
using log4net;
using WindowsBle;

namespace alroVel.Device.WinBle
{
    public class WinBleHWController : IDisposable
    {
        private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private static WinBleHWController instance;

        private const int DEVICE_CHANGED_DELAY = 200;

        private readonly DeviceChangeWatcher deviceChangeWatcher;
        private RefreshCallbackAsync deviceChangeCallback;
        private BleState bleState;
        private bool watcherEnabled;

        private dravivioWeakEvent<TypedEventHandler<WinBleHWController, object>> bleStateChanged;

        public WinBleHWController(DeviceChangeWatcher deviceChangeWatcher = null)
        {
            // Without an explicit watcher the shared DeviceChangeWatcher is used.
            deviceChangeWatcher = deviceChangeWatcher ?? DeviceChangeWatcher.Instance;
            this.deviceChangeWatcher = deviceChangeWatcher;

            // A configuration switch can turn BLE off even when the system supports it.
            IsBleSupported = CheckIsBleSupported() && !dravivioApplicationBackendConfig.WinBleNotSupported;

            if (!IsBleSupported)
            {
                return;
            }

            try
            {
                // If the watcher cannot be created, BLE is marked unsupported and no device-change
                // events are subscribed.
                Watcher = new WinBleDeviceWatcher();
            }
            #pragma warning disable CS0168
            catch (Exception e)
            #pragma warning restore CS0168
            {
                log.Error("Cannot create WinBleDeviceWatcher.", e);
                IsBleSupported = false;
                return;
            }

            deviceChangeCallback = new RefreshCallbackAsync(CheckBleOnWithDelay);
            deviceChangeWatcher.DeviceChanged += DeviceChangeWatcher_DeviceChanged;
            Task.Run(CheckBleState);
        }

        public event TypedEventHandler<WinBleHWController, object> BleStateChanged
        {
            add { bleStateChanged += value; }
            remove { bleStateChanged -= value; }
        }

        /// <summary>
        /// Created on first access; after DisposeInstance the next access builds a fresh
        /// controller.
        /// </summary>
        public static WinBleHWController Instance => instance ?? (instance = new WinBleHWController());

        public WinBleDeviceWatcher Watcher { get; }

        public bool IsBleSupported { get; }

        public BleState BleState
        {
            get => bleState;
            // Only a real change is logged and announced, and every change re-evaluates whether
            // the watcher runs.
            private set
            {
                if (bleState == value)
                {
                    return;
                }

                bleState = value;
                log.Info("BLE state changed: " + bleState);

                bleStateChanged?.Call(this, null);
                EnableWatcher();
            }
        }

        /// <summary>
        /// Returns null while the state is still Unstated.
        /// </summary>
        public string GetSystemInfo()
        {
            if (bleState == BleState.Unstated)
            {
                return null;
            }

            return $"Windows BLE: state: {bleState}, unused devices: {Watcher.DevicesCount}";
        }

        /// <summary>
        /// Records the caller's wish; the watcher actually runs only when this is true and the
        /// state is Available.
        /// </summary>
        public void CheckHwEnabled(bool enable)
        {
            watcherEnabled = enable;
            EnableWatcher();
        }

        /// <summary>
        /// A TypeLoadException, raised when the BLE types cannot load, means no support.
        /// </summary>
        private static bool CheckIsBleSupported()
        {
            try
            {
                return BleChecker.IsBleSupported();
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private async Task CheckBleState()
        {
            // Once the state is Unknown, later checks return at once, so it stays Unknown.
            if (BleState == BleState.Unknown)
            {
                return;
            }

            BleState bState;

            try
            {
                bState = await BleChecker.GetBleState();
            }
            #pragma warning disable CS0168
            catch (Exception e)
            #pragma warning restore CS0168
            {
                log.Error("GetBleState failed", e);
                bState = BleState.Unknown;
            }

            // When the API reports Off, a WMI count of PnP entities using the BthLEEnum service
            // upgrades the state to Available; a WMI error gives Unknown.
            if (bState == BleState.Off)
            {
                try
                {
                    using (var wmi = new ManagementObjectDisposer())
                    {
                        if (wmi.Count("SELECT * FROM Win32_PnPEntity WHERE service='BthLEEnum'") > 0)
                        {
                            bState = BleState.Available;
                        }
                    }
                }
                #pragma warning disable CS0168
                catch (Exception e)
                #pragma warning restore CS0168
                {
                    log.Error("CheckBleState WMI failed", e);
                    bState = BleState.Unknown;
                }
            }

            if (log.IsDebugEnabled)
            {
                log.Debug($"BLE checked: {bState}");
            }

            BleState = bState;
        }

        /// <summary>
        /// Waits 200 ms after a device change before reading the state again.
        /// </summary>
        private async Task CheckBleOnWithDelay()
        {
            await Task.Delay(DEVICE_CHANGED_DELAY);
            await CheckBleState();
        }

        /// <summary>
        /// Watcher is null when BLE is unsupported, in which case nothing happens.
        /// </summary>
        private void EnableWatcher()
        {
            if (Watcher == null)
            {
                return;
            }

            if (watcherEnabled && bleState == BleState.Available)
            {
                Watcher.Start();
            }
            else
            {
                Watcher.Stop();
            }
        }

        private void DeviceChangeWatcher_DeviceChanged(object sender, EventArgs e)
        {
            Task.Run(deviceChangeCallback);
        }

        /// <summary>
        /// Stops reacting to device changes and stops the watcher; a later BleState change can
        /// still start it again.
        /// </summary>
        public void Dispose()
        {
            deviceChangeWatcher.DeviceChanged -= DeviceChangeWatcher_DeviceChanged;
            CheckHwEnabled(false);
        }

        public static void DisposeInstance()
        {
            if (instance == null)
            {
                return;
            }

            instance.Dispose();
            instance = null;
        }
    }
}
