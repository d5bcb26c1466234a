/*
 * Builds the controller for this trainer family, adding nothing to BleDeviceController.
 */
namespace alroVel.Device.BLE
{
    public class SrmBleController : BleDeviceController
    {
        public SrmBleController(BleDeviceBase device) : base(device)
        {
        }
    }
}
