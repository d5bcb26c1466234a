namespace Assets.Scripts.Trainings.Samples
{
    /// <summary>
    /// One measured or calculated value of a rider, stamped by its sender (VTTimestamp).
    /// </summary>
    public class Sample
    {
        public SampleType type;
        public double value;
        public double timestamp;

        public Sample(SampleType type, double value, double timestamp)
        {
            this.type = type;
            this.value = value;
            this.timestamp = timestamp;
        }
    }
}
