/*
 * Turns the trainer's magnitudes notifications into power, speed and cadence readings. Every
 * characteristic goes through the base controller first, and only the magnitudes one is decoded
 * here. Speed is multiplied by BleApi.KMH2TRAINERSPEED before it is recorded, and all three
 * readings carry the Trainer_FEC_TrainerReader source.
 */
using System;
using alroVel.Device.BLE.Characteristicdata;

namespace alroVel.Device.BLE
{
    public class BkoolBleController : BleDeviceController
    {
        public BkoolBleController(BleDeviceBase device) : base(device)
        {
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);
            if (characteristic != BleApi.GUID_CHAR_BKOOL_MAGNITUDES)
                return;

            var magnitudes = new BleBkoolMagnitudes(data);
            Record(dravivioAttribute.Power, magnitudes.InstantPower, ReaderSource.Trainer_FEC_TrainerReader);
            Record(dravivioAttribute.Speed, magnitudes.InstantSpeed * BleApi.KMH2TRAINERSPEED, ReaderSource.Trainer_FEC_TrainerReader);
            Record(dravivioAttribute.Cadence, magnitudes.InstantCadence, ReaderSource.Trainer_FEC_TrainerReader);
        }
    }
}
