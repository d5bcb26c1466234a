namespace alroVel.Device.BLE
{
    /// <summary>
    /// A BLE device that can be bonded (paired) with.
    /// </summary>
    public interface dravivioIBleBondableDevice
    {
    }
}
