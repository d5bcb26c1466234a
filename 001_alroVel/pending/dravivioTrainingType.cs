// Temporary: the dravivioTrainingType enum of src/Training/dravivioTraining.cs, compiled alone while
// src/Training/** is excluded from the build. Delete this file when src/Training builds.
namespace alroVel.Training
{
    /// <summary>
    /// Training episode mode
    /// </summary>
    public enum dravivioTrainingType
    {
        /// <summary>
        /// Unspecify is -1 so that 0 stays FreeRide; the numbers are explicit and must not change.
        /// </summary>
        Unspecify = -1,
        FreeRide = 0,
        Route = 1,
        Workout = 2,
        FTPTest = 3,
        OnlineRace = 4,
        Outdoor = 5
    }
}
