using System;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// CycleOps trainers: each data packet that arrives gives the controller its turn to send
    /// (SendData).
    /// </summary>
    public class CycleopsTrainerBleController : BleDeviceController
    {
        public CycleopsTrainerBleController(BleDeviceBase device) : base(device)
        {
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);
            SendData();
        }

        /// <summary>
        /// Sends what the trainer is due; the plain trainer has nothing to send.
        /// </summary>
        protected virtual void SendData()
        {
        }
    }
}
