namespace alroVel.Device.COM
{
    /// <summary>
    /// The COM devices; no COM driver is part of the library, so it creates none.
    /// </summary>
    public class dravivioDeviceComManager : dravivioDeviceManager
    {
    }
}
