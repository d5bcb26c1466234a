using System;
using System.Collections.Generic;

namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// One ride: Prepared, then Running and Paused in turn, then Finished. Each step is taken only
    /// from the state before it; a call in any other state does nothing.
    /// </summary>
    public class Training
    {
        private double pauseStartTotalTime;

        public TrainingState State { get; private set; } = TrainingState.Prepared;

        public bool IsPrepared { get { return State == TrainingState.Prepared; } }
        public bool IsRunning { get { return State == TrainingState.Running; } }
        public bool IsPaused { get { return State == TrainingState.Paused; } }
        public bool IsFinished { get { return State == TrainingState.Finished; } }

        public DateTime StartTimeUTC { get; private set; }

        public TrainingTimer Timer { get; } = new TrainingTimer();

        public List<TrainingPause> Pauses { get; } = new List<TrainingPause>();

        /// <summary>
        /// Seconds ridden, pauses left out.
        /// </summary>
        public double RunningTime { get { return Timer.Running; } }

        /// <summary>
        /// Seconds since the start, pauses included.
        /// </summary>
        public double TotalTime { get { return Timer.Total; } }

        public void Start()
        {
            if (State != TrainingState.Prepared)
                return;
            StartTimeUTC = DateTime.UtcNow;
            Timer.Start();
            State = TrainingState.Running;
        }

        public void Pause()
        {
            if (State != TrainingState.Running)
                return;
            Timer.Pause();
            Pauses.Add(new TrainingPause { time = RunningTime });
            pauseStartTotalTime = TotalTime;
            State = TrainingState.Paused;
        }

        public void Resume()
        {
            if (State != TrainingState.Paused)
                return;
            EndPause();
            State = TrainingState.Running;
        }

        public void Finish()
        {
            if (State == TrainingState.Finished)
                return;
            if (State == TrainingState.Paused)
                EndPause();
            Timer.Stop();
            State = TrainingState.Finished;
        }

        private void EndPause()
        {
            Timer.Resume();
            Pauses[Pauses.Count - 1].duration = TotalTime - pauseStartTotalTime;
        }
    }
}
