/*
 * Runs a training session for one or more real riders. It keeps them in a dictionary keyed by
 * generated IDs, feeds them sensor samples, updates them, and writes each rider's activity to a
 * JSON file. Samples arrive through UpdateRealRider or UpdateRealRiderByUserID. Update, and
 * UpdateOnBackground while the app is paused, both call UpdateRiders and then
 * BackupActivityIfNeeded. The main thread and the background timer thread share the rider
 * dictionary, backupLock-guarded rider work, backupTask and the last-save time. Training stays
 * null until Start runs, so every other method relies on Start having been called first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using fastJSON;

using UnityEngine;
using UnityEngine.Analytics;

using Assets.Scripts.Maths.Spline;
using Assets.Scripts.Messaging;
using Assets.Scripts.Riders;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Settings;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Log;
using Assets.Scripts.UI;

namespace Assets.Scripts.Trainings.Controllers
{
    /// <summary>
    /// T must be a RealRider. Subclasses must implement GetAllRidersIds, which GenerateRiderId uses
    /// to choose IDs for new riders.
    /// </summary>
    public abstract class BaseTrainingController<T> : MonoBehaviourWithLog where T : RealRider
    {
        // Used for ease of development in editor
        [Header("Sensor samples simulator")]
        public bool simulate;
        [Range(0, 500)] public float[] editorPowers;
        [Range(25, 300)] public float editorHeartRate;
        [Range(0, 180)] public float editorCadence;

        private DateTime lastEditorUpdateRealRider;

        protected const double MinSendSlopeInterval = 1.0; // 1 sec
        protected const double MinSendPowerInterval = 1.0; // 1 sec

        /// <summary>
        /// The background timer fires every 100 ms, about ten ticks per second while the app is
        /// paused.
        /// </summary>
        protected const double BackgroundTimerIntervalMillis = 100.0;


        public MessagingController messagingController;
        public SettingsController settingsController;

        public Training Training
        {
            get; protected set;
        }

        public ActivityType activityType;

        /// <summary>
        /// Seconds of Training.RunningTime between automatic backups. The same 30 s figure is also
        /// the minimum running time before any backup.
        /// </summary>
        private const double ActivityBackupInterval = 30.0;
        private System.Timers.Timer backgroundTimer;
        /// <summary>
        /// Training.RunningTime at the most recent save. BackupActivityIfNeeded measures the
        /// interval from this value, and Reset sets it back to 0.
        /// </summary>
        private double lastSaveActivityRunningTime;
        /// <summary>
        /// The most recent file write queued on the thread pool. New asynchronous writes are
        /// chained after it, so writes never overlap.
        /// </summary>
        private Task backupTask;

        // --- Riders ---------------------------------------------------------------------
        private T mainRider;
        public T MainRider
        {
            get { return mainRider; }
            // The setter moves the pedaling subscription from the old rider to the new one, so
            // only the current main rider raises UI notifications. Assigning the same rider again
            // unsubscribes before resubscribing, which leaves exactly one handler attached.
            set
            {
                // Rider changes
                if (mainRider != null)
                    mainRider.OnPedalingChanged -= MainRider_OnPedalingChanged;

                mainRider = value;

                // Rider changes
                if(mainRider != null)
                    mainRider.OnPedalingChanged += MainRider_OnPedalingChanged;
            }
        }

        /// <summary>
        /// Pedaling changes go to the UI container reached through messagingController, so that
        /// field must be assigned before any main rider is set.
        /// </summary>
        protected virtual void MainRider_OnPedalingChanged(PedalingChange change)
        {
            messagingController.routeTrainingController.uiContainer.OnPedalingChanged(this, change);
        }

        protected readonly Color MainRiderColor = VTColor.Blue;

        // ---------------------------------------------------------------------------


        protected virtual void Start()
        {
            logger.Debug("BaseTrainingController Start()");

            this.Training = new Training();
        }

        private void OnDestroy()
        {
            // The timer exists only after OnApplicationPause has run at least once, which is why
            // the null check is needed.
            if (backgroundTimer != null)
                backgroundTimer.Dispose();
        }

        protected virtual void Update()
        {
            UpdateRiders();

            BackupActivityIfNeeded();
        }

        /// <summary>
        /// Called from the System.Timers.Timer Elapsed event, which runs on a thread-pool thread
        /// rather than the main thread. It does the same work as Update.
        /// </summary>
        protected virtual void UpdateOnBackground()
        {
            UpdateRiders();

            BackupActivityIfNeeded();
        }

        protected virtual void LateUpdate()
        {

        }

        public virtual void Reset()
        {
            // Replaces the Training before removing riders; every rider is disposed and none stays
            // main. The backup interval starts again with the new Training.
            this.Training = new Training();
            lastSaveActivityRunningTime = 0;
            RemoveRealRiders();
            MainRider = null;
        }

        public abstract List<int> GetAllRidersIds();

        /// <summary>
        /// Returns false and changes nothing if a rider with the same UserID is already present.
        /// Otherwise it overwrites rider.ID with a fresh ID. The first rider added becomes the main
        /// rider and supplies the Analytics user ID, which is the rider's Name.
        /// </summary>
        public virtual bool AddRealRider(T rider)
        {
            if (GetRealRiderByUserID(rider.UserID) != null)
                return false;

            rider.ID = GenerateRiderId();

            logger.Info(string.Format("AddRealRider, riderId={0}", rider.ID));

            realRiders.Add(rider.ID, rider);

            if(MainRider == null)
            {
                MainRider = rider;

                Analytics.SetUserId(rider.Name);
            }

            return true;
        }

        /// <summary>
        /// Disposes the rider and drops it from the dictionary. MainRider is cleared whenever its
        /// ID matches, even if no rider was found. No other rider is promoted to main.
        /// </summary>
        public virtual void RemoveRealRider(int ID)
        {
            T rider = GetRealRider(ID);

            logger.Info(string.Format("RemoveRealRider, riderId={0}", ID));

            if(rider != null)
            {
                rider.Dispose();
                realRiders.Remove(ID);
            }

            if(MainRider != null)
            {
                if (MainRider.ID == ID)
                    MainRider = null;
            }
        }

        public void RemoveRealRiderByUserID(int userID)
        {
            T rider = GetRealRiderByUserID(userID);
            if (rider != null)
            {
                RemoveRealRider(rider.ID);
            }
        }

        public virtual void RemoveRealRiders()
        {
            // The keys are copied first because RemoveRealRider removes entries, and removing from
            // a dictionary while enumerating it directly throws InvalidOperationException.
            foreach(int ID in new List<int>(realRiders.Keys))
            {
                RemoveRealRider(ID);
            }
        }

        /// <summary>
        /// Unknown IDs are ignored. Speed samples are skipped entirely. Power samples update
        /// pedaling detection in every training state, but a sample is stored on the rider only
        /// while the training is running or paused.
        /// </summary>
        public virtual void UpdateRealRider(int ID, Sample[] samples)
        {
            T rider = GetRealRider(ID);
            if (rider == null)
                return;

            // Update sample in real rider
            foreach (Sample sample in samples)
            {
                // Ignore speed samples
                    if (sample.type == SampleType.Speed)
                        continue;
                    else if (sample.type == SampleType.Power)
                        rider.CheckPedaling(sample.value);

                // We don't register any data during prepare for data  consitency
                if (Training.IsRunning || Training.IsPaused)
                    rider.AddSample(sample);
            }
        }

        public void UpdateRealRiderByUserID(int userID, Sample[] samples)
        {
            T rider = GetRealRiderByUserID(userID);
            if (rider != null)
                UpdateRealRider(rider.ID, samples);
        }

        public bool ContainsRealRider(int ID)
        {
            return realRiders.ContainsKey(ID);
        }

        public T GetRealRider(int ID)
        {
            T rider;
            realRiders.TryGetValue(ID, out rider);
            return rider;
        }

        /// <summary>
        /// Linear scan over the riders that returns the first rider whose UserID matches, or null
        /// if none does.
        /// </summary>
        public T GetRealRiderByUserID(int userID)
        {
            foreach (T rider in realRiders.Values)
            {
                if (rider.UserID == userID)
                    return rider;
            }

            return null;
        }

        public Dictionary<int, T> RealRiders
        {
            get { return realRiders; }
        }

        /// <summary>
        /// Guards each rider's update and save against running on the main thread and the
        /// background timer thread at the same time.
        /// </summary>
        protected readonly object backgroundLock = new object();

        protected Dictionary<int, T> realRiders = new Dictionary<int, T>();

        /// <summary>
        /// Does nothing while the training is prepared or finished. Each rider's Update and
        /// LateUpdate run together under the lock. A main rider with no current power value is
        /// checked with 0, so a missing reading counts as no pedaling.
        /// </summary>
        protected virtual void UpdateRiders()
        {
            // Update sample data, but not signal logic when prepared and finished
            if (Training.IsPrepared || Training.IsFinished)
                return;

            foreach (T rider in realRiders.Values)
            {
                // Background lock
                lock(backgroundLock)
                {
                    rider.Update();
                    rider.LateUpdate();
                }
            }

            // Process main rider form controller
            if (MainRider != null)
            {
                bool success;
                double power = MainRider.GetCurrentValue(SampleType.Power, out success);
                if(!success)
                {
                    power = 0.0;
                }

                // Checkpedaling method
                MainRider.CheckPedaling(power);
            }
        }

        public int GenerateRiderId()
        {
            // The ID comes from IdGenerator, which is given every rider ID the subclass reports.
            return IdGenerator.GenerateId(GetAllRidersIds(), 1);
        }

        private const double MinActivityRunningTime = 30.0;

        /// <summary>
        /// Example: with a last save at 0, a RunningTime of 25 does nothing, and 31 triggers a save
        /// because 31 &gt; 0 + 30. The next backup then comes after 61. At exactly 30 the
        /// comparison 30 &gt; 30 is false, so no save happens yet. If saving is disabled in
        /// settings, the last-save time never advances, so the check passes on every tick while
        /// SaveActivity returns at once.
        /// </summary>
        private void BackupActivityIfNeeded()
        {
            if (!Training.IsRunning)
                return;

            // Do not backup if not running less than 30 seconds
            if (Training.RunningTime < MinActivityRunningTime)
                return;

            // Backup every 30 seconds
            if (Training.RunningTime > lastSaveActivityRunningTime + ActivityBackupInterval)
            {
                foreach (T rider in realRiders.Values)
                {
                    lock (backgroundLock)
                    {
                        SaveActivity(rider.ID, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// The timer is created on the first call. Pausing the app starts the 100 ms background
        /// ticks, and resuming stops them so Update takes over again.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            // Lazy load
            if (backgroundTimer == null)
            {
                backgroundTimer = new System.Timers.Timer(BackgroundTimerIntervalMillis);
                backgroundTimer.Elapsed += OnBackgroundTimer;
            }

            if (pauseStatus)
            {
                backgroundTimer.Start();
            }
            else
            {
                backgroundTimer.Stop();
            }
        }

        private void OnBackgroundTimer(System.Object source, ElapsedEventArgs e)
        {
            UpdateOnBackground();
        }

        public virtual void StartRide()
        {
            logger.Info("StartRide");

            Training.Start();
        }

        public virtual void PauseRide()
        {
            logger.Info("PauseRide");

            Training.Pause();
        }

        public virtual void ResumeRide()
        {
            logger.Info("ResumeRide");

            Training.Resume();
        }

        public virtual void FinishRide()
        {
            // Calling this a second time does nothing. Each rider is saved synchronously with
            // invalid samples appended, but only when RunningTime is strictly above 30 s.
            if (Training.State == TrainingState.Finished)
                return;

            logger.Info("FinishRide");

            // Calculate training time
            Training.Finish();

            // Save activity for each rider if duration 
            foreach (T rider in realRiders.Values)
            {
                if(rider != null)
                {
                    if (Training.RunningTime > MinActivityRunningTime)
                        SaveActivity(rider.ID, true, false);
                }
            }
        }

        /// <summary>
        /// If the rider lookup returns null, the path lookup throws. The catch block logs that
        /// error instead of letting it propagate. An activity type outside the three cases leaves
        /// the path null, so nothing is written.
        /// </summary>
        public void SaveActivity(int riderId, bool appendInvalid, bool async)
        {
            // Activity disabled
            if (!settingsController.Settings.saveActivity)
                return;

            try
            {
                T rider = GetRealRider(riderId);

                string filePath = null;

                // Switch activity type
                switch(activityType)
                {
                    case ActivityType.Normal:
                        filePath = rider.MainTrainingFilePath;
                        break;
                    case ActivityType.Warmup:
                        filePath = rider.WarmupFilePath;
                        break;
                    case ActivityType.Cooldown:
                        filePath = rider.CooldownFilePath;
                        break;
                }

                // Check filePath not empty
                if (!String.IsNullOrEmpty(filePath))
                {
                    logger.Info(string.Format("SaveActivity, riderId={0}, filePath={1}", riderId, filePath));

                    // Update activity samples
                    rider.UpdateActivitySamples(appendInvalid);

                    // Generate activity object from rider and his trainings
                    Activity backupActivity = CreateActivity(riderId);

                    // Only the file write runs on the task; the Activity is built on the calling
                    // thread first. A backup requested while the previous write is still running
                    // is queued after it, so each rider's backup is written.
                    if (async)
                    {
                        if (backupTask == null || backupTask.IsCompleted)
                        {
                            backupTask = Task.Run(() =>
                            {
                                WriteActivity(backupActivity, filePath);
                            });
                        }
                        else
                        {
                            backupTask = backupTask.ContinueWith(t => WriteActivity(backupActivity, filePath));
                        }
                    }
                    else
                    {
                        if (backupTask == null || backupTask.IsCompleted)
                        {
                            // Write activity
                            WriteActivity(backupActivity, filePath);
                        }
                        else
                        {
                            // A synchronous save first waits for any pending background write,
                            // then writes on the caller's thread, so an older backup cannot
                            // overwrite this file afterwards.
                            backupTask.Wait();

                            // Write activity after last write
                            WriteActivity(backupActivity, filePath);
                        }
                    }

                    // Set after every save, including synchronous ones and queued background
                    // writes, so the 30 s backup interval restarts from here.
                    lastSaveActivityRunningTime = Training.RunningTime;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "SaveActivity exception");
            }
        }

        /// <summary>
        /// Serializes the activity to UTF-8 JSON and replaces any existing file, because
        /// FileMode.Create truncates it. A null activity or an empty path does nothing, and I/O or
        /// serialization errors are logged rather than thrown.
        /// </summary>
        protected void WriteActivity(Activity activity, string path)
        {
            if (activity == null)
                return;
            if (String.IsNullOrEmpty(path))
                return;

            try
            {
                // Serialize activity to JSON string
                string jsonString = JSON.ToJSON(activity.SerializeToJsonObject());
                byte[] bytes = Encoding.UTF8.GetBytes(jsonString);

                // Write activity to File
                using (FileStream stream = File.Open(path, FileMode.Create))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Activity write failed");
            }
        }

        /// <summary>
        /// totalTime is the number of points in the rider's power spline, or 0 when there is none.
        /// movingTime is the Training's running time, so the two can differ.
        /// </summary>
        protected virtual Activity CreateActivity(int riderId)
        {
            T rider = GetRealRider(riderId);

            Activity trainingActivity = new Activity();

            trainingActivity.userID = rider.UserID;
            trainingActivity.startTimeUTC = Training.StartTimeUTC;
            LinearSpline powerSpline = rider.GetSamples(SampleType.Power);
            trainingActivity.totalTime = powerSpline != null ? powerSpline.Count : 0;
            trainingActivity.movingTime = Training.RunningTime;
            trainingActivity.distance = rider.Distance;
            trainingActivity.powerZones = rider.PowerZones;
            trainingActivity.heartRateZones = rider.HeartRateZones;
            trainingActivity.laps = rider.Laps;
            trainingActivity.pauses = Training.Pauses;
            trainingActivity.activityType = activityType;

            // Power metrics
            trainingActivity.work = rider.Work;
            trainingActivity.normalizedPower = rider.NormalizedPower;
            trainingActivity.TSS = rider.TrainingStressScore;
            trainingActivity.IF = rider.IntensityFactor;

            trainingActivity.allActivitySamples = rider.GetAllActivitySamples();

            return trainingActivity;
        }

        public virtual void Lap()
        {
            // Marks a lap on every rider, in whatever order the dictionary enumerates them.
            foreach(T rider in realRiders.Values)
            {
                rider.Lap();
            }
        }
    }
}
