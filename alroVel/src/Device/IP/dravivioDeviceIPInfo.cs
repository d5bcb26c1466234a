/*
 * Declares the IP device info type, adding nothing to dravivioDeviceInfo.
 */
namespace alroVel.Device.IP
{
    public class dravivioDeviceIPInfo : dravivioDeviceInfo
    {
    }
}
