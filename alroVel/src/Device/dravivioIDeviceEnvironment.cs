namespace alroVel.Device
{
    /// <summary>
    /// What a device needs to know of the rider: total weight in kg and wheel circumference in m.
    /// </summary>
    public interface dravivioIDeviceEnvironment
    {
        double Weight { get; }

        double Circumference { get; }
    }
}
