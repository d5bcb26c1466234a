/*
 * Declares a COM device info type for this trainer family, with no members.
 */
namespace alroVel.Device.COM.KETTLER
{
    public class dravivioDeviceComInfoKettler : dravivioDeviceComInfo
    {
    }
}
