/*
 * Parses a fitness machine control point response. Byte 0 must be 0x80, byte 1 names the request
 * being answered, byte 2 is the result, and any further bytes are copied into Parameters. Parsing
 * logs a warning and stops at the first missing or wrong field, so the later properties keep their
 * default values.
 */
using System;

namespace alroVel.Device.BLE.Characteristicdata.FTMS
{
    public class BleFtmsControlPoint : BleCharacteristicData
    {
        public static readonly byte ResponseOpCode            = 0x80;
        public static readonly byte StartSpinDownControlParameter = 0x01;

        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Labels for request bytes; any other byte value still casts into this enum as an unnamed
        /// value.
        /// </summary>
        public enum RequestOpCode
        {
            RequestControl  = 0x00,
            TargetPower     = 0x05,
            StartOrResume   = 0x07,
            IndoorBikeParameter = 0x11,
            WheelCircumference = 0x12,
            SpinDown        = 0x13,
        }

        public enum ResultCode
        {
            ReservedFFU      = 0x00,
            Success          = 0x01,
            NotSupported     = 0x02,
            InvalidParameter = 0x03,
            OperationFailed  = 0x04,
            ControlNotPermitted = 0x05
        }

        public BleFtmsControlPoint(byte[] data) : base(data, BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT)
        {
            // An empty array leaves every property at its default, with OpCode 0.
            if (data.Length == 0)
            {
                log.Warn($"Invalid BLE message with zero bytes");
                return;
            }

            OpCode = BitConverterHelper.ToUInt8(data, 0);
            if (OpCode != ResponseOpCode)
            {
                log.Warn($"Unexpected Op Code. Op code should be always set to [{ResponseOpCode}]. Message = [{BitConverter.ToString(data)}]");
                return;
            }

            if (data.Length == 1)
            {
                log.Warn($"Inconsistent data message. Data to short to provide Request Code.  Message = [{BitConverter.ToString(data)}]");
                return;
            }

            RequestCode = (RequestOpCode)BitConverterHelper.ToUInt8(data, 1);

            if (data.Length == 2)
            {
                log.Warn($"Inconsistent data message. Data to short to provide Request Code.  Message = [{BitConverter.ToString(data)}]");
                return;
            }

            Result = (ResultCode)BitConverterHelper.ToUInt8(data, 2);

            if (data.Length > 3)
            {
                // Parameters stays null when the response is exactly three bytes long.
                Parameters = new byte[data.Length - 3];
                Array.Copy(data, 3, Parameters, 0, Parameters.Length);
            }
            // Result codes above ControlNotPermitted are folded into ReservedFFU. When parsing
            // stops early, Result and RequestCode stay 0, which reads as ReservedFFU and
            // RequestControl.
            if (Result > ResultCode.ControlNotPermitted)
                Result = ResultCode.ReservedFFU;
        }

        public byte OpCode { get; }
        public RequestOpCode RequestCode { get; }
        public ResultCode Result { get; }
        public byte[] Parameters { get; }
    }
}
