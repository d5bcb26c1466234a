namespace alroVel.Device.BLE
{
    public class KineticInRidBleController : BleDeviceController
    {
        public KineticInRidBleController(BleDeviceBase device) : base(device)
        {
        }
    }
}
