/*
 * Decodes a trainer notification into cadence, speed, power and grade, reading each at a fixed
 * offset and turning a field's all-ones value into null.
 */
using alroVel;

namespace alroVel.Device.BLE.Characteristicdata
{
    class BleJetBlackFastChange : BleCharacteristicData
    {
        /// <summary>
        /// 0xFFFF in a 16-bit field and 0xFF in the cadence byte mean "not available".
        /// </summary>
        private const ushort InvalidUInt16Value = 0xFFFF;
        private const byte   InvalidUInt8Value  = 0xFF;

        public BleJetBlackFastChange(byte[] data) : base(data, BleApi.GUID_CHAR_JETBLACK_FAST_CHANGE)
        {
            var ic = BitConverterHelper.ToUInt8(data, 4);
            var sp = BitConverterHelper.ToUInt16(data, 2);
            var ip = BitConverterHelper.ToUInt16(data, 5);
            RawGrade = BitConverterHelper.ToUInt16(data, 11);

            InstantCadence = ic == InvalidUInt8Value ? (byte?)null : ic ;
            InstantPower   = ip == InvalidUInt16Value ? (ushort?)null : ip;
            InstantSpeed   = sp == InvalidUInt16Value ? (double?)null : sp * 0.001;
            // Grade is offset by 20000 and scaled by 0.01: raw 20500 gives 5.0 and raw 19500 gives
            // -5.0.
            Grade          = RawGrade == InvalidUInt16Value ? (double?)null : (RawGrade - 20000) * 0.01;
        }

        public byte?   InstantCadence { get; }
        public ushort? InstantPower   { get; }
        public double? InstantSpeed   { get; }
        public double? Grade          { get; }
        public ushort RawGrade { get; }
    }
}
