/*
 * Builds the controller for this trainer family, adding nothing to BleDeviceController.
 */
namespace alroVel.Device.BLE
{
    public class KineticInRideBleController : BleDeviceController
    {
        public KineticInRideBleController(BleDeviceBase device) : base(device)
        {
        }
    }
}
