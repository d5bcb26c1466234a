/*
 * Declares the device info type for mock devices, with no members.
 */
namespace alroVel.Device.Mock
{
    public class dravivioDeviceMockInfo : dravivioDeviceInfo
    {
    }
}
