/*
 * Lists the states a training can be in: prepared, running, paused or finished.
 */
namespace Assets.Scripts.Trainings
{
    public enum TrainingState
    {
        Prepared,
        Running,
        Paused,
        Finished
    }
}
