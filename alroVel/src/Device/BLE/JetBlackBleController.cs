/*
 * Decodes the trainer's two own characteristics after the base controller has seen them.
 * Fast-change data feeds readings tagged with the JetBlack source, with speed scaled by
 * BleApi.KMH2TRAINERSPEED first. Slow-change data is only logged.
 */
using System;
using alroVel.Device.BLE.Characteristicdata;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Records the fast-change values the trainer has (unavailable ones are left out) and logs
    /// the slow-change settings.
    /// </summary>
    public class JetBlackBleController : BleDeviceController
    {
        public JetBlackBleController(BleDeviceBase device) : base(device)
        {
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);
            if (characteristic == BleApi.GUID_CHAR_JETBLACK_FAST_CHANGE)
            {
                var fast = new BleJetBlackFastChange(data);
                // A null value means the packet did not carry it, so nothing is recorded for that
                // attribute instead of a zero.
                if (fast.InstantPower != null)
                    Record(dravivioAttribute.Power, fast.InstantPower.Value, ReaderSource.JetBlack);
                if (fast.InstantSpeed != null)
                    Record(dravivioAttribute.Speed, fast.InstantSpeed.Value * BleApi.KMH2TRAINERSPEED, ReaderSource.JetBlack);
                if (fast.InstantCadence != null)
                    Record(dravivioAttribute.Cadence, fast.InstantCadence.Value, ReaderSource.JetBlack);
            }
            else if (characteristic == BleApi.GUID_CHAR_JETBLACK_SLOW_CHANGE)
            {
                // The settings are only written to the log; nothing here applies them.
                var slow = new BleJetBlackSlowChange(data);
                log.Info($"JetBlack settings: target power {slow.TargetPower}, user weight {slow.UserWeight}, bike weight {slow.BikeWeight}, wheel diameter {slow.WheelDiameter}");
            }
        }
    }
}
