/*
 * Declares a network device info type for this model, adding nothing to dravivioDeviceIPInfo.
 */
namespace alroVel.Device.IP.Cyclus2
{
    public class dravivioDeviceInfoCyclus2 : dravivioDeviceIPInfo
    {
    }
}
