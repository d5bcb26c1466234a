/*
 * Builds the controller for this trainer family, adding nothing to BleDeviceController.
 */
namespace alroVel.Device.BLE
{
    public class KettlerBleController : BleDeviceController
    {
        public KettlerBleController(BleDeviceBase device) : base(device)
        {
        }
    }
}
