/*
 * Main device kinds, WinBLE or BlueGiga; WinBLE is 0, the default value.
 */
namespace alroVel.Device
{
    public enum dravivioDeviceMainType
    {
        WinBLE,
        BlueGiga
    }
}
