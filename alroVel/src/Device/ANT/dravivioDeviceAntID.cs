/*
 * Declares the ANT device ID type, adding nothing to dravivioDeviceID.
 */
namespace alroVel.Device.ANT
{
    public class dravivioDeviceAntID : dravivioDeviceID
    {
    }
}
