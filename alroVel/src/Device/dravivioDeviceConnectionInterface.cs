/*
 * Connection interfaces for a device; Unspecified is 0, the enum's default value.
 */
namespace alroVel.Device
{
    public enum dravivioDeviceConnectionInterface
    {
        Unspecified,
        WinBLE,
        BlueGiga
    }
}
