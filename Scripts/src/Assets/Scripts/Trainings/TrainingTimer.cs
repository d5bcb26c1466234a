using UnityEngine;

namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// Clock of a training on the engine's game time (seconds): Total runs from Start to Stop,
    /// Running leaves the paused spans out.
    /// </summary>
    public class TrainingTimer
    {
        private double startTime = -1;
        private double stopTime = -1;
        private double pauseStart = -1;
        private double pausedTotal;

        private double Now
        {
            get { return stopTime >= 0 ? stopTime : Time.time; }
        }

        public double Total
        {
            get { return startTime < 0 ? 0 : Now - startTime; }
        }

        public double Running
        {
            get { return Total - pausedTotal - (pauseStart >= 0 ? Now - pauseStart : 0); }
        }

        public void Start()
        {
            startTime = Time.time;
        }

        public void Pause()
        {
            pauseStart = Now;
        }

        public void Resume()
        {
            pausedTotal += Now - pauseStart;
            pauseStart = -1;
        }

        public void Stop()
        {
            if (startTime < 0)
                return;
            if (pauseStart >= 0)
                Resume();
            stopTime = Time.time;
        }
    }
}
