namespace alroVel
{
    /// <summary>
    /// What a device value measures: power in W, cadence in rpm, speed in m/s, heart rate in bpm.
    /// </summary>
    public enum dravivioAttribute
    {
        Power,
        Cadence,
        Speed,
        HeartRate
    }
}
