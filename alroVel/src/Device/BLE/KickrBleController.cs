/*
 * Builds the controller for this trainer family, adding nothing to BleDeviceController.
 */
namespace alroVel.Device.BLE
{
    public class KickrBleController : BleDeviceController
    {
        public KickrBleController(BleDeviceBase device) : base(device)
        {
        }
    }
}
