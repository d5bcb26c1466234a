/*
 * Declares an ANT dual device ID type, adding nothing to dravivioDeviceID.
 */
namespace alroVel.Device.ANT
{
    public class dravivioDeviceAntDualID : dravivioDeviceID
    {
    }
}
