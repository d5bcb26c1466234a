namespace alroVel.Device.PedalData
{
    /// <summary>
    /// A source of advanced pedal data packets.
    /// </summary>
    public interface IPedalDataProvider
    {
    }
}
