namespace alroVel.Device.IP
{
    /// <summary>
    /// The IP devices; no IP driver is part of the library, so it creates none.
    /// </summary>
    public class dravivioDeviceIPManager : dravivioDeviceManager
    {
    }
}
