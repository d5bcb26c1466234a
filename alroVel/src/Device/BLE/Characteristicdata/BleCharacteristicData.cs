/*
 * Common base for decoded BLE characteristic payloads: each subclass passes in the array it was
 * given and its characteristic GUID, and both are kept as read-only properties.
 */
using System;
using alroVel;

namespace alroVel.Device.BLE.Characteristicdata
{
    public abstract class BleCharacteristicData : IBleCharacteristicData
    {
        public BleCharacteristicData(byte[] data, Guid guid)
        {
            RawData = data;
            Guid = guid;
        }

        public Guid        Guid       { get; }
        public byte[]      RawData    { get; }
    }
}
