/*
 * Splits a fitness machine status notification into its first byte, which becomes the status code,
 * and the remaining bytes, which become Parameters.
 */
using System;

namespace alroVel.Device.BLE.Characteristicdata.FTMS
{
    public class BleFtmsStatus : BleCharacteristicData
    {
        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        #region Status OpCode
        public enum StatusOpCode
        {
            Reset                           = 0x01,
            TargetPowerChanged              = 0x08,
            BikeSimulationParametersChanged = 0x12,
            WheelCircumferenceChanged       = 0x13,
            SpinDownStatus                  = 0x14,
            ControlPermissionLost           = 0xFF
        }

        public enum SpinDownStatus
        {
            Requested     = 0x01,
            Success       = 0x02,
            Error         = 0x03,
            StopPedaling  = 0x04
        }
        #endregion

        public BleFtmsStatus(byte[] data) : base(data, BleApi.GUID_CHAR_FITNESS_MACHINE_STATUS)
        {
            // An empty message is logged, and StatusCode stays 0, which matches no named
            // StatusOpCode.
            if (data.Length != 0)
            {
                StatusCode = (StatusOpCode)BitConverterHelper.ToUInt8(data, 0);
            }
            else
            {
                log.Warn($"Invalid BLE message. Received data length < 2. Message - [{BitConverter.ToString(data)}] ");
            }
            // Parameters is null for a one-byte message. For example, bytes 0x14, 0x02 give
            // StatusCode SpinDownStatus and Parameters { 0x02 }.
            if (data.Length > 1)
            {
                Parameters = new byte[data.Length - 1];
                Array.Copy(data, 1, Parameters, 0, data.Length - 1);
            }
        }

        public byte[]   Parameters { get; }
        /// <summary>
        /// StatusCode is a public field rather than a read-only property, so callers can reassign
        /// it.
        /// </summary>
        public StatusOpCode StatusCode;
    }
}
