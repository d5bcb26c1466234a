/*
 * Builds the controller for this trainer family on the base BLE controller, adding no behavior of
 * its own.
 */
using alroVel.Device.Trainer;

namespace alroVel.Device.BLE
{
    public class EliteBleController : BleDeviceController
    {
        public EliteBleController(BleDeviceBase device, dravivioTrainerType trainerType) : base(device)
        {
        }
    }
}
