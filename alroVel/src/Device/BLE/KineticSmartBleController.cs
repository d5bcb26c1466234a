/*
 * Builds the controller for this trainer family, adding nothing to BleDeviceController.
 */
namespace alroVel.Device.BLE
{
    public class KineticSmartBleController : BleDeviceController
    {
        public KineticSmartBleController(BleDeviceBase device) : base(device)
        {
        }
    }
}
