using System;
using alroVel.Device.Command;
using alroVel.Device.PedalData;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Drives one BLE device: records the standard power, speed/cadence and heart-rate
    /// measurements into the device's values. Trainer controllers add their commands. A new
    /// controller attaches itself to its device, so whoever creates it may drop the reference.
    /// </summary>
    public class BleDeviceController : IPedalDataProvider
    {
        protected static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Wheel circumference in m when the device has no environment.
        /// </summary>
        private const double DefaultCircumference = 2.096;

        private dravivioWeakEvent<TypedEventHandler<BleDeviceController, dravivioDeviceCommandType[]>> supportedCommandsChanged;
        private uint? lastWheelRevolutions;
        private ushort lastWheelEventTime;
        private ushort? lastCrankRevolutions;
        private ushort lastCrankEventTime;

        public BleDeviceController(BleDeviceBase device)
        {
            Device = device;
            device.Controller = this;
        }

        public BleDeviceBase Device { get; }

        public event TypedEventHandler<BleDeviceController, dravivioDeviceCommandType[]> SupportedCommandsChanged
        {
            add { supportedCommandsChanged += value; }
            remove { supportedCommandsChanged -= value; }
        }

        protected dravivioIDeviceEnvironment Settings => Device.Settings;

        public virtual dravivioDeviceCommandType[] GetSupportedCommands()
        {
            return new dravivioDeviceCommandType[0];
        }

        /// <summary>
        /// Accepts the commands this controller supports; subclasses carry them out.
        /// </summary>
        public virtual bool StartCommand(dravivioDeviceCommand cmd)
        {
            return cmd != null && Array.IndexOf(GetSupportedCommands(), cmd.CommandType) >= 0;
        }

        public virtual void ReceiveData(Guid characteristic, byte[] data)
        {
            if (characteristic == BleApi.GUID_CHAR_CYCLING_POWER_MEASUREMENT)
            {
                Record(dravivioAttribute.Power, BitConverterHelper.ToInt16(data, 2), ReaderSource.PowerMeter_general);
            }
            else if (characteristic == BleApi.GUID_CHAR_CSC_MEASUREMENT)
            {
                ReceiveSpeedCadence(data);
            }
            else if (characteristic == BleApi.GUID_CHAR_HEARTRATE_MEASUREMENT)
            {
                // Flag bit 0 tells a 16-bit value from an 8-bit one.
                double heartRate = (data[0] & 0x01) != 0 ? BitConverterHelper.ToUInt16(data, 1) : data[1];
                Record(dravivioAttribute.HeartRate, heartRate, ReaderSource.HeartRateSensor);
            }
        }

        /// <summary>
        /// Advanced pedal data has no reader in this code; the packet is dropped.
        /// </summary>
        public void ReceivePedalDataPacket(byte[] data)
        {
        }

        /// <summary>
        /// Called when the device disconnects; the revolution counts seen so far are forgotten.
        /// </summary>
        public virtual void DeviceDisconnected()
        {
            lastWheelRevolutions = null;
            lastCrankRevolutions = null;
        }

        protected void FinishCommandWithResult(dravivioDeviceCommand cmd, dravivioDeviceCommandResult result)
        {
            Device.FinishCommandWithResult(cmd, result);
        }

        protected void FinishCommandWithFailResult(dravivioDeviceCommand cmd, string errMessage)
        {
            Device.FinishCommandWithResult(cmd, new dravivioDeviceCommandFailResult(errMessage));
        }

        protected void Record(dravivioAttribute attribute, double value, ReaderSource source)
        {
            Device.RecordValue(new dravivioAttributeValue(attribute, value), source);
        }

        /// <summary>
        /// A CSC measurement carries cumulative wheel and crank revolutions with the time of the
        /// last event (1/1024 s); speed and cadence come from two measurements in a row.
        /// </summary>
        private void ReceiveSpeedCadence(byte[] data)
        {
            bool wheel = (data[0] & 0x01) != 0;
            bool crank = (data[0] & 0x02) != 0;
            ReaderSource source = wheel && crank ? ReaderSource.ComboSensor : wheel ? ReaderSource.SpeedOnlySensor : ReaderSource.CadenceOnlySensor;
            int offset = 1;

            if (wheel)
            {
                uint revolutions = BitConverterHelper.ToUInt32(data, offset);
                ushort time = BitConverterHelper.ToUInt16(data, offset + 4);
                offset += 6;
                if (lastWheelRevolutions != null && time != lastWheelEventTime)
                {
                    double seconds = (ushort)(time - lastWheelEventTime) / 1024.0;
                    double circumference = Settings?.Circumference ?? DefaultCircumference;
                    Record(dravivioAttribute.Speed, (revolutions - lastWheelRevolutions.Value) * circumference / seconds, source);
                }
                lastWheelRevolutions = revolutions;
                lastWheelEventTime = time;
            }

            if (crank)
            {
                ushort revolutions = BitConverterHelper.ToUInt16(data, offset);
                ushort time = BitConverterHelper.ToUInt16(data, offset + 2);
                if (lastCrankRevolutions != null && time != lastCrankEventTime)
                {
                    double minutes = (ushort)(time - lastCrankEventTime) / 1024.0 / 60;
                    Record(dravivioAttribute.Cadence, (ushort)(revolutions - lastCrankRevolutions.Value) / minutes, source);
                }
                lastCrankRevolutions = revolutions;
                lastCrankEventTime = time;
            }
        }
    }
}
