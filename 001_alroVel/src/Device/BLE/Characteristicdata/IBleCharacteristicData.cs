using System;

namespace alroVel.Device.BLE.Characteristicdata
{
    public interface IBleCharacteristicData
    {
        Guid Guid { get; }

        byte[] RawData { get; }
    }
}
