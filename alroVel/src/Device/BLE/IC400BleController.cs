/*
 * A BLE device controller that only passes its device to the BleDeviceController base, overriding
 * nothing.
 */
namespace alroVel.Device.BLE
{
    public class IC400BleController : BleDeviceController
    {
        public IC400BleController(BleDeviceBase device) : base(device)
        {
        }
    }
}
