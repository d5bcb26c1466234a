/*
 * Builds the controller for this trainer family, adding nothing to BleDeviceController.
 */
namespace alroVel.Device.BLE
{
    public class TacxBleController : BleDeviceController
    {
        public TacxBleController(BleDeviceBase device) : base(device)
        {
        }
    }
}
