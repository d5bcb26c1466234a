using System;
using alroVel;
using alroVel.Workout;
using alroVel.Device.Controller;
using alroVel.Route.OldModel;

using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.User;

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

    /// <summary>
    /// A training of the logged user; End finishes it once and raises TrainingFinished.
    /// </summary>
    public class dravivioTraining
    {
        private dravivioWeakEvent<dravivioTrainingAction> _TrainingFinished;
        private bool ended;

        public dravivioUser Creator { get; set; }

        public event dravivioTrainingAction TrainingFinished
        {
            add { _TrainingFinished += value; }
            remove { _TrainingFinished -= value; }
        }

        public void End()
        {
            if (ended)
                return;
            ended = true;
            _TrainingFinished.CallEvent(this);
        }
    }
}
