/*
 * Wraps one Windows BLE peripheral as an application device, with connection, optional pairing,
 * GATT characteristic discovery, reads, writes and notification delivery. Connect starts
 * ConnectAsync on a background task. ConnectAsync opens the device, pairs if asked, stores it,
 * discovers characteristics of the supported services, subscribes to the notifying ones and
 * publishes them as a map keyed by normalized UUID. Disconnect cancels the running attempt,
 * detaches all handlers and disposes the device in the background. Reads, writes and notifications
 * all go through that map, and incoming data is passed both to BleDataReceived listeners and to
 * the Controller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using alroVel.Device.BLE;
using alroVel.Device.Command;
using alroVel.Threading;
using log4net;
using WindowsBle;

namespace alroVel.Device.WinBle
{
    public class WinBleDevice : BleDeviceBase, dravivioIBleBondableDevice
    {
        private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly bool tryPairing;

        /// <summary>
        /// Set only while a PairingPasskeyRequest is outstanding, so EnterPairingPasskey queues a
        /// passkey only when the pairing handler is waiting for one.
        /// </summary>
        private bool needFinishPairing;
        /// <summary>
        /// The device of the current connection, shared between the connect task, event handlers
        /// and Disconnect, and swapped out with Interlocked.Exchange so only one Disconnect gets it
        /// to dispose.
        /// </summary>
        private BleDevice bleDevice;
        /// <summary>
        /// Map of discovered characteristics by normalized UUID, which is replaced whole and never
        /// edited in place, so lookups from other threads see either the old map or the new one.
        /// </summary>
        private Dictionary<Guid, BleGattCharacteristic> characteristics = new Dictionary<Guid, BleGattCharacteristic>();
        private dravivioWeakEvent<Action<dravivioIBleBondableDevice, bool>> bondingFinished;
        private Task connect = Task.FromResult(false);
        private CancellationTokenSource connectCancellation;
        /// <summary>
        /// Token of the latest connection attempt, read by the pairing handler so a passkey wait
        /// ends when Disconnect cancels that attempt.
        /// </summary>
        private CancellationToken connectToken;
        private dravivioWeakEvent<CharacteristicDataEvent> dataReceived;
        private dravivioDeviceConnectionStatus connectionStatus = dravivioDeviceConnectionStatus.Disconnected;
        /// <summary>
        /// Hands passkeys from EnterPairingPasskey (UI side) to BleDevice_PairingRequested, which
        /// blocks on Take.
        /// </summary>
        private BlockingCollection<string> pairingPinQueue = new BlockingCollection<string>();
        private dravivioWeakEvent<Action<dravivioIBleBondableDevice>> pairingPasskeyRequest;
        /// <summary>
        /// Characteristics are looked up only on services listed here; every other service of the
        /// device is skipped during setup.
        /// </summary>
        private List<Guid> supportedServices = new List<Guid>
        {
            BleApi.GUID_BKOOL_SERVICE,
            BleApi.GUID_HEARTRATE,
            BleApi.GUID_COMBO,
            BleApi.GUID_POWER,
            BleApi.GUID_POWERBEAM,
            BleApi.GUID_KICKER,
            BleApi.GUID_NORDIC_UART,
            BleApi.GUID_TACX_VORTEX,
            BleApi.GUID_TACX_FEC,
            BleApi.GUID_SRM_TRAINER,
            BleApi.GUID_ELITE_TRAINER,
            BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE,
            BleApi.GUID_KINETIC_SMART_POWERSERVICE,
            BleApi.GUID_JETBLACK_SERVICE,
            BleApi.GUID_DEVICE_INFO_SERVICE,
            BleApi.GUID_BATTERY_SERVICE,
            BleApi.GUID_FTMS,
            BleApi.GUID_TECHNOGYM
        };

        /// <summary>
        /// bleInfo must not be null; tryPairing makes ConnectAsync pair the device before it uses
        /// it.
        /// </summary>
        public WinBleDevice(WinBleDeviceInfo bleInfo, bool tryPairing = false)
        {
            Preconditions.CheckArgumentNotNull(bleInfo, nameof(bleInfo));

            devInfo = bleInfo;
            this.tryPairing = tryPairing;
            SetSupportedCommands();
        }

        public override event CharacteristicDataEvent BleDataReceived
        {
            add { dataReceived += value; }
            remove { dataReceived -= value; }
        }

        public event Action<dravivioIBleBondableDevice, bool> BondingFinished
        {
            add { bondingFinished += value; }
            remove { bondingFinished -= value; }
        }

        public event Action<dravivioIBleBondableDevice> PairingPasskeyRequest
        {
            add { pairingPasskeyRequest += value; }
            remove { pairingPasskeyRequest -= value; }
        }

        public override dravivioDeviceConnectionStatus ConnectionStatus => connectionStatus;

        public bool IsBonded { get; private set; }

        public override dravivioDeviceMainType MainType => dravivioDeviceMainType.WinBLE;

        private WinBleDeviceInfo BleInfo => (WinBleDeviceInfo)devInfo;

        /// <summary>
        /// Ignored unless fully disconnected, so a second call while connecting or connected starts
        /// no second attempt.
        /// </summary>
        public override void Connect()
        {
            if (ConnectionStatus != dravivioDeviceConnectionStatus.Disconnected)
            {
                return;
            }

            SetConnectionStatus(dravivioDeviceConnectionStatus.Connecting);

            connectCancellation = new CancellationTokenSource();
            CancellationToken ct = connectToken = connectCancellation.Token;

            // The token is captured before the task starts so Disconnect can cancel this attempt
            // even after replacing connectCancellation. An attempt that fails ends disconnected.
            Task.Run(() => ConnectAsync(ct), ct).ContinueWith(t =>
            {
                // Only faulted attempts get here; an attempt that returns early has already set
                // its own status.
                log.Warn($"BLE device connection failed: {BleInfo.DeviceName}", t.Exception.InnerException);
                if (!ct.IsCancellationRequested)
                    Disconnect();
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Safe to call more than once: the second call finds no token source and no device, and
        /// only sets the status again.
        /// </summary>
        public override void Disconnect()
        {
            base.Disconnect();

            // A running attempt is cancelled even before it has stored a device.
            if (connectCancellation != null)
            {
                connectCancellation.Cancel();
                connectCancellation.Dispose();
                connectCancellation = null;
            }

            BleDevice tmpDev = Interlocked.Exchange(ref bleDevice, null);
            if (tmpDev != null)
            {
                // The old map is detached and replaced before unhooking, so lookups that run
                // during teardown find no characteristics of the old device.
                Dictionary<Guid, BleGattCharacteristic> tmpCharacteristics = characteristics;
                characteristics = new Dictionary<Guid, BleGattCharacteristic>();

                tmpDev.PairingRequested -= BleDevice_PairingRequested;
                tmpDev.ConnectionStatusChanged -= BleDevice_ConnectionStatusChanged;

                foreach (BleGattCharacteristic characteristic in tmpCharacteristics.Values)
                {
                    characteristic.ValueChanged -= Characteristic_ValueChanged;
                }

                // Disposal runs on a pool thread so Disconnect, which is also called from device
                // event handlers, does not wait for it.
                Task.Run(() => DisposeBleDevice(tmpDev));
            }

            SetConnectionStatus(dravivioDeviceConnectionStatus.Disconnected);
        }

        /// <summary>
        /// The flag is cleared after the first passkey, so further calls for the same request are
        /// dropped. For example, 123456 is queued as the string "123456".
        /// </summary>
        public void EnterPairingPasskey(uint pass)
        {
            if (needFinishPairing)
            {
                pairingPinQueue.Add(pass.ToString());
                needFinishPairing = false;
            }
        }

        /// <summary>
        /// The value is read in the background and arrives through BleDataReceived and the
        /// Controller, the same path as notifications; unknown UUIDs do nothing.
        /// </summary>
        public override void ReadCharacteristicData(Guid normalizedUuid)
        {
            BleGattCharacteristic characteristic = GetCharacteristic(normalizedUuid);
            if (characteristic == null)
            {
                return;
            }

            Task.Run(() => ReadCharacteristicDataAsync(characteristic));
        }

        public void StartBonding()
        {
            // not implemented
            throw new InvalidOperationException("Not implemented yet.");
        }

        /// <summary>
        /// Returns false when the base rejects the command or no Controller is set.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }

            return Controller?.StartCommand(cmd) ?? false;
        }

        public override bool SupportCharacteristic(Guid characteristicUuid)
        {
            return (GetCharacteristic(characteristicUuid) != null);
        }

        /// <summary>
        /// Answers only from discovered characteristics, so a service that the device has but that
        /// is not listed in supportedServices, or has no known characteristic, gives false.
        /// </summary>
        public override bool SupportService(Guid service)
        {
            return characteristics.Values.Any(c => c.Service == service);
        }

        public override string ToString()
        {
            var info = BleInfo;

            if (devInfo.RepresentedTrainerInfo == null)
            {
                return $"BLE [{info.DeviceName}]";
            }

            return $"BLE {devInfo.RepresentedTrainerInfo.GetFullName(true)} [{info.DeviceName}]";
        }

        /// <summary>
        /// Uses a write with response whenever the characteristic cannot write without one, and
        /// always waits for the result.
        /// </summary>
        public override bool WriteCharacteristicData(Guid normalizedUuid, byte[] data)
        {
            BleGattCharacteristic characteristic = GetCharacteristic(normalizedUuid);
            if (characteristic == null)
            {
                return false;
            }

            bool withResponse = !characteristic.SupportWriteWithoutResponse;

            return WriteCharacteristicData(normalizedUuid, data, withResponse, true);
        }

        /// <summary>
        /// Returns false for unknown or read-only characteristics and whenever the device is not
        /// Connected. With wait false, true only means the write was started; a later fault is just
        /// logged.
        /// </summary>
        public override bool WriteCharacteristicData(Guid normalizedUuid, byte[] data, bool withResponse, bool wait)
        {
            BleGattCharacteristic characteristic = GetCharacteristic(normalizedUuid);
            if (characteristic == null || !characteristic.IsWritable || ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                return false;
            }

            try
            {
                Task<bool> writeTask = characteristic.WriteValueAsync(data, withResponse);

                if (!wait)
                {
                    writeTask.ContinueWith(
                        t => log.Warn(
                            $"Unexpected exception during characteristic write. Device: {devInfo.Name}, characteristic: {normalizedUuid}",
                            t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);

                    return true;
                }

                // Blocks the caller until the write task finishes and returns its outcome.
                return writeTask.WaitAndUnwrapException();
            }
            catch (InvalidOperationException e)
            {
                log.Warn(
                    $"Device was disposed before write operation on characteristic completes. Device: {devInfo.Name}, characteristic: {normalizedUuid}",
                    e);
                return false;
            }
            catch (Exception x)
            {
                log.Warn(
                    $"Unexpected exception during characteristic write. Device: {devInfo.Name}, characteristic: {normalizedUuid}",
                    x);
                return false;
            }
        }

        /// <summary>
        /// Keeps the current supportedCommands when there is no Controller.
        /// </summary>
        protected override void SetSupportedCommands()
        {
            if (Controller != null)
            {
                supportedCommands = Controller.GetSupportedCommands();
            }
        }

        private void BleDevice_ConnectionStatusChanged(object sender, object e)
        {
            // Events from a device that has already been replaced or released by Disconnect are
            // ignored.
            BleDevice dev = GetBleDevice();

            if (dev != sender)
            {
                return;
            }

            if (!dev.IsConnected)
            {
                Disconnect();
            }
            else
            {
                SetConnectionStatus(dravivioDeviceConnectionStatus.Connected);
            }
        }

        private void BleDevice_PairingRequested(object sender, BleDevicePairingRequestedEventArgs e)
        {
            BleDevicePairingKinds kind = e.PairingKind;

            // These kinds need no passkey and are accepted at once.
            if (kind == BleDevicePairingKinds.JustWorks || kind == BleDevicePairingKinds.ConfirmOnly)
            {
                e.Accept();
                return;
            }

            const BleDevicePairingKinds passKind = BleDevicePairingKinds.DisplayPin;
            // Other unexpected kinds are logged but still go through the passkey request below.
            if (kind != passKind)
            {
                log.Error($"Cannot handle BLE pairing kind: {kind} for {BleInfo.DeviceName}");
            }

            // Passkeys left from an earlier request are drained so the wait below cannot take an
            // old value.
            if (pairingPinQueue.Count > 0)
            {
                log.Error($"pairingPinQueue not empty: {pairingPinQueue.Count}");

                // to prevent half shifted values
                string dummy;
                while (pairingPinQueue.TryTake(out dummy)) { }
            }

            // Without a listener no passkey can come, so the pairing is declined.
            if (pairingPasskeyRequest == null)
            {
                return;
            }

            CancellationToken ct = connectToken;
            // The flag is set before the event is raised so a passkey entered synchronously inside
            // a handler is still accepted.
            needFinishPairing = true;
            pairingPasskeyRequest.CallEvent(this);

            // Blocks the pairing callback until EnterPairingPasskey supplies a value, or until
            // Disconnect cancels the connection attempt, which declines the pairing.
            string pin;
            try
            {
                pin = pairingPinQueue.Take(ct);
            }
            catch (OperationCanceledException)
            {
                needFinishPairing = false;
                return;
            }
            e.Accept(pin);
            e.Complete();
        }

        /// <summary>
        /// Notification handler attached in SetUpCharacteristicsForServices; the sender is always
        /// the characteristic it was attached to.
        /// </summary>
        private void Characteristic_ValueChanged(object sender, byte[] data)
        {
            var characteristic = (BleGattCharacteristic)sender;

            OnReceivedData(characteristic.NormalizedUuid, data);
        }

        /// <summary>
        /// Runs on the background task from Connect. Every exit without a usable device sets
        /// Disconnected or calls Disconnect; cancellation checks after each await stop the work
        /// once Disconnect has run.
        /// </summary>
        private async Task ConnectAsync(CancellationToken ct)
        {
            if (GetBleDevice() != null)
            {
                return;
            }

            ct.ThrowIfCancellationRequested();

            var bleInfo = BleInfo;
            string deviceId = bleInfo.DeviceID.IDValue;
            string deviceName = bleInfo.DeviceName;

            BleDevice newDev = await BleDevice.FromIdAsync(deviceId);
            ct.ThrowIfCancellationRequested();

            if (newDev == null)
            {
                log.Error($"Cannot create BLE device: {deviceName} {deviceId}");
                SetConnectionStatus(dravivioDeviceConnectionStatus.Disconnected);
                return;
            }

            if (tryPairing)
            {
                // The pairing handler is attached only in this branch, so passkey requests are
                // handled only for devices paired on request.
                newDev.PairingRequested += BleDevice_PairingRequested;

                bool bonded = await newDev.PairAsync();

                IsBonded = bonded;
                // Listeners learn the pairing result before a failed device is released.
                bondingFinished.CallEvent(this, IsBonded);

                if (!bonded)
                {
                    log.Warn($"Pairing of BLE device failed: {deviceName}");
                    BleDevice.DisposeImmediatelly(ref newDev);
                    SetConnectionStatus(dravivioDeviceConnectionStatus.Disconnected);
                    return;
                }
            }
            else if (bleInfo.DeviceTypeHint == WinBleDeviceType.Kettler && newDev.NeedPairing)
            {
                // Workaround for Kettler, which otherwise cannot connect without pairing. Cannot pair if not
                // directly asked by the user, since the pairing process for Kettler never finishes.
                bondingFinished.CallEvent(this, false);

                BleDevice.DisposeImmediatelly(ref newDev);
                SetConnectionStatus(dravivioDeviceConnectionStatus.Disconnected);
                return;
            }

            // A Disconnect during the pairing leaves the device unused.
            if (ct.IsCancellationRequested)
            {
                BleDevice.DisposeImmediatelly(ref newDev);
                return;
            }

            // The device may still be linking; BleDevice_ConnectionStatusChanged later moves the
            // status to Connected or disconnects.
            SetConnectionStatus(newDev.IsConnected ? dravivioDeviceConnectionStatus.Connected : dravivioDeviceConnectionStatus.Connecting);

            // The device is stored before services are read so a Disconnect during discovery can
            // find and release it.
            Interlocked.Exchange(ref bleDevice, newDev);
            newDev.ConnectionStatusChanged += BleDevice_ConnectionStatusChanged;

            if (log.IsDebugEnabled)
            {
                log.Debug($"Connect: device {deviceName}, id: {deviceId}");
            }

            IList<BleGattService> services = await newDev.GetServicesAsync(false);
            if (services == null)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug($"Connect: {deviceName} error reading services");
                }

                Disconnect();
                return;
            }
            ((WinBleDeviceInfo)devInfo).Services = services.Select(s => s.Uuid).ToList();

            IList<BleGattCharacteristic> discoveredCharacteristics = null;
            try
            {
                discoveredCharacteristics = await SetUpCharacteristicsForServices(services, ct);
            }
            catch (ObjectDisposedException e)
            {
                log.Warn(
                    $"Device disconnected during connection process. Device name: {deviceName}",
                    e);
            }
            catch (TaskCanceledException e)
            {
                log.Warn(
                    $"Device connection canceled. Device name: {deviceName}",
                    e);
            }
            catch (Exception e)
            {
                log.Warn(
                    $"Characteristic set up failed. Device name: {deviceName}",
                    e);
            }
            finally
            {
                // An exception leaves discoveredCharacteristics null, so any failure during setup,
                // like an empty result, ends in Disconnect.
                if (discoveredCharacteristics != null && discoveredCharacteristics.Count > 0)
                {
                    lock (characteristics)
                    {
                        // The map is filled aside and then replaces the old one, so callers on
                        // other threads never read it while it changes.
                        var found = new Dictionary<Guid, BleGattCharacteristic>();

                        foreach (BleGattCharacteristic c in discoveredCharacteristics)
                        {
                            // Characteristics from different services can share a normalized UUID;
                            // the first one found wins.
                            if (!found.ContainsKey(c.NormalizedUuid))
                            {
                                found.Add(c.NormalizedUuid, c);
                            }
                        }

                        characteristics = found;
                        log.Info(
                            $"BLE device created: {deviceName}, id: {deviceId}, #characteristics count: {found.Count}");
                    }
                }
                else
                {
                    // In cases when BleDevice object exists, but characteristics are not, this will disconnect again.
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Takes the device as a parameter because the field has already been cleared by
        /// Disconnect.
        /// </summary>
        private void DisposeBleDevice(BleDevice bleDevice)
        {
            BleDevice.DisposeImmediatelly(ref bleDevice);
            log.Info($"BLE device disposed: {devInfo.Name}, id: {devInfo.DeviceID.IDValue}");
        }

        private BleDevice GetBleDevice()
        {
            return InterlockedHelper.Read(ref bleDevice);
        }

        /// <summary>
        /// Returns null for unknown UUIDs and before discovery has finished.
        /// </summary>
        private BleGattCharacteristic GetCharacteristic(Guid normalizedUuid)
        {
            return characteristics.GetValueOrDefault(normalizedUuid);
        }

        private bool IsSupportedService(BleGattService service)
        {
            return supportedServices.Contains(service.Uuid);
        }

        /// <summary>
        /// Null data from a failed read is dropped. Listeners get the data first, then the
        /// Controller; pedal data goes to its own Controller method.
        /// </summary>
        private void OnReceivedData(Guid normalizedUuid, byte[] data)
        {
            if (data == null)
            {
                return;
            }

            dataReceived.CallEvent(this, normalizedUuid, data);

            if (normalizedUuid == BleApi.GUID_CHAR_AdvancePedalData)
            {
                Controller?.ReceivePedalDataPacket(data);
            }
            else
            {
                Controller?.ReceiveData(normalizedUuid, data);
            }
        }

        /// <summary>
        /// Errors are only logged, since this runs fire-and-forget from ReadCharacteristicData.
        /// </summary>
        private async Task ReadCharacteristicDataAsync(BleGattCharacteristic characteristic)
        {
            try
            {
                byte[] data = await characteristic.ReadValueAsync();
                OnReceivedData(characteristic.NormalizedUuid, data);
            }
            catch (Exception x)
            {
                log.Warn(
                    $"Unexpected exception when reading characteristic data. Device : {Name}, characteristic {characteristic.NormalizedUuid}",
                    x);
            }
        }

        /// <summary>
        /// Events are raised only on a real change, so repeated Disconnect calls notify once.
        /// </summary>
        private void SetConnectionStatus(dravivioDeviceConnectionStatus status)
        {
            if (status != connectionStatus)
            {
                connectionStatus = status;

                _ConnectionStatusChanged.CallEvent(this);
                OnPropertyChanged(nameof(ConnectionStatus));
            }
        }

        /// <summary>
        /// Returns the known characteristics of the supported services, or null if none were found
        /// or any supported service failed to list its characteristics. Cancellation throws
        /// OperationCanceledException, which ConnectAsync catches.
        /// </summary>
        private async Task<IList<BleGattCharacteristic>> SetUpCharacteristicsForServices(
            IList<BleGattService> services, CancellationToken ct)
        {
            var characteristics = new List<BleGattCharacteristic>();
            foreach (BleGattService service in services)
            {
                if (!IsSupportedService(service))
                {
                    continue;
                }
                IList<BleGattCharacteristic> foundCharacteristics = await service.GetCharacteristicsAsync(false);
                ct.ThrowIfCancellationRequested();

                if (foundCharacteristics == null)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug($"Connect: {devInfo.Name} error reading characteristics");
                    }

                    characteristics = null;
                    break;
                }

                // iterate over available characteristics only, since not all characteristics are available on all
                // services and trainers of the same type.
                foreach (BleGattCharacteristic characteristic in foundCharacteristics)
                {
                    Guid uuid = characteristic.Uuid;
                    // Characteristics the application does not know are neither stored nor
                    // subscribed.
                    if (!BleApi.ALL_CHARS.Contains(characteristic.NormalizedUuid))
                    {
                        continue;
                    }

                    if (log.IsDebugEnabled)
                    {
                        log.Debug($"Connect: {devInfo.Name} found characteristics: {uuid} ");
                    }

                    if (characteristics.Contains(characteristic))
                    {
                        log.Debug(
                            $"Connect: {devInfo.Name} characteristics duplicity found: service - {service.Uuid} characteristic - {uuid} ");
                    }
                    else
                    {
                        characteristics.Add(characteristic);
                    }

                    // A characteristic configured with no notification descriptor for this device
                    // name is stored but not subscribed.
                    if (BleApi.GetCharacteristicConfigurationDescriptorValue(
                            characteristic.NormalizedUuid, ((WinBleDeviceInfo)devInfo).DeviceName) ==
                        GattClientCharacteristicConfigurationDescriptorValue.None)
                    {
                        continue;
                    }

                    if (!characteristic.IsNotifying)
                    {
                        log.Error(
                            $"Characteristic is not notifying: {uuid}, device: {devInfo.Name}");
                        continue;
                    }

                    // The handler is attached before subscribing and stays attached even if
                    // subscribing fails; Disconnect detaches it through the characteristic map.
                    characteristic.ValueChanged += Characteristic_ValueChanged;

                    if (!await characteristic.SubscribeAsync())
                    {
                        log.Warn($"Cannot subscribe characteristic: {uuid}, device: {devInfo.Name}");
                    }

                    ct.ThrowIfCancellationRequested();
                }
            }

            return characteristics != null && characteristics.Count > 0 ? characteristics : null;
        }
    }
}
