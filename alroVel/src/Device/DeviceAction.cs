/*
 * Declares a callback that takes one device and returns nothing.
 */
namespace alroVel.Device
{
    public delegate void DeviceAction(dravivioDevice device);
}
