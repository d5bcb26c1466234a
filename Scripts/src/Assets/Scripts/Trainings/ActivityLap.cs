namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// A lap of a rider: where it began (running seconds), how long it took and the metres ridden.
    /// </summary>
    public class ActivityLap
    {
        public double startTime;
        public double duration;
        public float distance;
    }
}
