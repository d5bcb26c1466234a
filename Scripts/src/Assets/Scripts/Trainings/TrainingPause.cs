namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// A pause of a training: the running time at which it began and how long it lasted (seconds).
    /// </summary>
    public class TrainingPause
    {
        public double time;
        public double duration;
    }
}
