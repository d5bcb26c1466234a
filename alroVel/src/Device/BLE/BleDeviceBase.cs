namespace alroVel.Device.BLE {
    public abstract class BleDeviceBase : dravivioDevice {
        #region RemoteData

        public delegate void CharacteristicDataEvent(BleDeviceBase device, System.Guid characteristic, byte[] data);

        public abstract event CharacteristicDataEvent BleDataReceived;

        public abstract void ReadCharacteristicData(System.Guid characteristic);

        public abstract bool SupportCharacteristic(System.Guid characteristic);

        public abstract bool SupportService(System.Guid service);

        public abstract bool WriteCharacteristicData(System.Guid characteristic, byte[] data);

        public abstract bool WriteCharacteristicData(System.Guid characteristic, byte[] data, bool withResponse,
                                                     bool wait);

        /// <summary>
        ///     Device controller, may be null.
        /// </summary>
        public BleDeviceController Controller {
            get { return controller; }
            internal set {
                // Only a controller whose Device is this instance may be attached; otherwise the
                // controller would drive a different device than the one exposing it.
                if (value != null && !Equals(value.Device))
                    throw new System.ArgumentException("Try to set up device controller, that is assigned with other device then this. This will produce unexpected behavior");
                // The old controller's handler is detached first, so it can no longer call back
                // into this device.
                if (controller != null) controller.SupportedCommandsChanged -= SupportedCommandsChangedHandler;
                controller = value;
                if (controller != null) {
                    // Supported commands are refreshed right away, before subscribing, so the
                    // device reflects the new controller even if it never raises the event.
                    SetSupportedCommands();
                    controller.SupportedCommandsChanged += SupportedCommandsChangedHandler;
                }
            }
        }

        /// <summary>
        ///     Remote control of device power. Provided by device controller.
        /// </summary>
        public override dravivioIDeviceRemoteControl RemoteControl {
            // Null when no controller is attached or when the controller does not implement remote
            // control.
            get { return Controller as dravivioIDeviceRemoteControl; }
        }

        /// <summary>
        ///     Pedal data source. Provided by device controller.
        /// </summary>
        public override alroVel.Device.PedalData.IPedalDataProvider PedalDataProvider {
            get { return Controller; }
        }

        /// <summary>
        ///     Default event consumer to be used by device controller when controller calls SetSupportedCommands event.
        /// </summary>
        protected TypedEventHandler<BleDeviceController, alroVel.Device.Command.dravivioDeviceCommandType[]>
        SupportedCommandsChangedHandler {
            get {
                // A new lambda is built on every get, so unsubscribing with this property only
                // removes the handler when delegate equality still matches; it just re-reads
                // commands from the controller.
                return (c, cmd) => {
                           SetSupportedCommands();
                       };
            }
        }

        public override void Disconnect() {
            // Without a controller there is nothing to reset on disconnect.
            if (Controller != null) Controller.DeviceDisconnected();
        }
        #endregion

        #region privates and protectes
        /// <summary>
        ///     Assigned device controller
        /// </summary>
        private BleDeviceController controller;
        #endregion
    }
}
