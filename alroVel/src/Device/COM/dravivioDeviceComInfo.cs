/*
 * Declares the COM device info type, adding nothing to dravivioDeviceInfo.
 */
namespace alroVel.Device.COM
{
    public class dravivioDeviceComInfo : dravivioDeviceInfo
    {
    }
}
