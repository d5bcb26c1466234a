/*
 * Decodes a five-byte trainer notification read at fixed offsets: power from bytes 0–1, speed from
 * bytes 2–3 times 0.001, and cadence from byte 4.
 */
using System;

namespace alroVel.Device.BLE.Characteristicdata
{
    class BleBkoolMagnitudes : BleCharacteristicData
    {
        public BleBkoolMagnitudes(byte[] data) : base(data, BleApi.GUID_CHAR_BKOOL_MAGNITUDES)
        {           
                InstantPower  = BitConverterHelper.ToUInt16(data, 0);

                // A raw value of 25000 gives 25.0.
                InstantSpeed = BitConverterHelper.ToUInt16(data, 2) * 0.001;

                InstantCadence = BitConverterHelper.ToUInt8(data, 4);   
        }

        public UInt16 InstantPower { get; }
        public  double InstantSpeed { get; }
        public  byte InstantCadence { get; }
    }
}
