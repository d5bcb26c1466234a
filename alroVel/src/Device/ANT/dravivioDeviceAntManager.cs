namespace alroVel.Device.ANT
{
    /// <summary>
    /// The ANT devices; no ANT driver is part of the library, so it creates none.
    /// </summary>
    public class dravivioDeviceAntManager : dravivioDeviceManager
    {
    }
}
