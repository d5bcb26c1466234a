/*
 * Decodes a second trainer notification into target power, user weight, bike weight and wheel
 * diameter. Each little-endian field is assembled straight from the bytes, and each field's
 * all-ones value is mapped to null.
 */
using alroVel;

namespace alroVel.Device.BLE.Characteristicdata
{
    class BleJetBlackSlowChange : BleCharacteristicData
    {
        private const ushort InvalidUInt12Value = 0xFFF;
        private const ushort InvalidUInt16Value = 0xFFFF;
        private const byte   InvalidUInt8Value  = 0xFF;

        public BleJetBlackSlowChange(byte[] data) : base(data, BleApi.GUID_CHAR_JETBLACK_SLOW_CHANGE)
        {
            RawTargetPower  = (ushort)(data[2] | data[3] << 8);
            RawUserWeight   = (ushort)(data[5] | data[6] << 8);
            // Bike weight is 12 bits wide: the high nibble of byte 7 gives the low 4 bits and byte
            // 8 the upper 8. Bytes 0x30 and 0x12 give 0x123 = 291, which becomes 14.55.
            RawBikeWeight   = (ushort)((data[7] & 0xF0) >> 4 | data[8] << 4);
            RawWheelDiameter = data[9];

            // Scaling by 0.25 and then casting truncates, so raw 801 gives 200.
            TargetPower   = RawTargetPower  == InvalidUInt16Value ? default(ushort?) : (ushort)(RawTargetPower  * 0.25);
            UserWeight    = RawUserWeight  == InvalidUInt16Value  ? default(double?) :          RawUserWeight   * 0.01;
            BikeWeight    = RawBikeWeight   == InvalidUInt12Value ? default(double?) :          RawBikeWeight   * 0.05;
            WheelDiameter = RawWheelDiameter == InvalidUInt8Value ? default(double?) :          RawWheelDiameter * 0.01;
        }

        public double? BikeWeight       { get; }
        public ushort RawBikeWeight    { get; }
        public ushort? TargetPower      { get; }
        public ushort RawTargetPower   { get; }
        public double? UserWeight       { get; }
        public ushort RawUserWeight    { get; }
        public double? WheelDiameter    { get; }
        public byte   RawWheelDiameter { get; }
    }
}
