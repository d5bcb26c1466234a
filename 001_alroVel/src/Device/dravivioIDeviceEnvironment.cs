namespace alroVel.Device
{
    /// <summary>
    /// What a device needs to know of the rider: total weight in kg, wheel circumference in m and
    /// the gear ratio.
    /// </summary>
    public interface dravivioIDeviceEnvironment
    {
        double Weight { get; }

        double Circumference { get; }

        double GearRatio { get; }
    }
}
