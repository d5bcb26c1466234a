using System;
using alroVel;
using alroVel.Workout;
using alroVel.Device.Controller;
using alroVel.Route.OldModel;

using alroVel.Training.Member;
using alroVel.Training.Profile;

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
    /// <summary>
    /// Delegate for dravivioTraining
    /// </summary>
    /// <param name="training">Rised dravivioTraining object</param>
    public delegate void dravivioTrainingAction(dravivioTraining training);
}
