/*
 * Declares the ANT device info type, adding nothing to dravivioDeviceInfo.
 */
namespace alroVel.Device.ANT
{
    public class dravivioDeviceAntInfo : dravivioDeviceInfo
    {
    }
}
