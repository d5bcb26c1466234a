namespace Assets.Scripts.Trainings.Samples
{
    /// <summary>
    /// One second of an activity: the rider's values at that second of training time. A second
    /// without data yet is appended only at the final save, as invalid.
    /// </summary>
    public class ActivitySample
    {
        public double time;
        public bool valid;
        public double power;
        public double heartRate;
        public double speed;
        public double latitude;
        public double longitude;
        public double altitude;
    }
}
