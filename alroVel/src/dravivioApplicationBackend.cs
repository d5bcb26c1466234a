/*
 * Holds the application-wide managers and connects their lifetime to the logged-in user. The
 * constructor registers the user-independent managers with one synchronization manager. A login
 * creates and registers the per-user managers, and a logout unregisters and clears them; both
 * happen under a lock on the synchronization manager. Synchronization runs only while a user is
 * logged in, auto sync is on and no training is running. Messages published before
 * PublishStartupMessages is called are queued, and after that they are raised through NewMessage.
 */
using alroVel.Activity;
using alroVel.Cache;
using alroVel.Challenge;
using alroVel.Device;
using alroVel.Device.Trainer;
using alroVel.Logging;
using alroVel.Message;
using alroVel.Notification;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.Synchronization;
using alroVel.Training;
using alroVel.User.Subscription;
using alroVel.Workout;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using alroVel.Tacx;
using alroVel.AR;
using alroVel.Dashboard;
using log4net;
using alroVel.Device.WinBle;
using alroVel.Device.BlueGiga;

namespace alroVel
{
    public class dravivioErrorEventArgs : EventArgs
    {
        public dravivioErrorEventArgs(dravivioError error)
        {
            Error = error;
        }

        public dravivioError Error { get; private set; }

        public override string ToString()
        {
            // Gives null when no error is set.
            return Error?.ToString();
        }
    }

    public class dravivioApplicationBackend : dravivioEventRaiser, IDisposable
    {
        dravivioSynchronizationManager syncManager;
        dravivioTrainerFileBasedManager trainerManager;

        public dravivioUser LoggedUser { get { return Users.LoggedUser; } }

        public static DirectoryInfo CreateDataSubdir(string path)
        {
            return dravivioApplicationBackendConfig.DataDir.CreateSubdirectory(path);
        }

        public static DirectoryInfo CreateUserDataSubdir(int? id = null, string path = null)
        {
            // Each call creates the folder if it is missing. For example, id 42 with path "Routes"
            // yields DataDir/Users/42/Routes, and no arguments yields DataDir/Users.
            var result = CreateDataSubdir("Users");

            if (id != null)   result = result.CreateSubdirectory(id.ToString());
            if (!string.IsNullOrEmpty(path))    result = result.CreateSubdirectory(path);

            return result;
        }

        public static DirectoryInfo CreateAppDataLocalSubdir(string path)
        {
            return dravivioApplicationBackendConfig.AppDataLocalDir.CreateSubdirectory(path);
        }

        public static DirectoryInfo CreateUserAppDataLocalSubdir(int? id = null, string path = null)
        {
            // Builds the same Users/id/path chain as CreateUserDataSubdir, but under the local app
            // data folder.
            var result = CreateAppDataLocalSubdir("Users");

            if (id != null) result = result.CreateSubdirectory(id.ToString());
            if (!string.IsNullOrEmpty(path)) result = result.CreateSubdirectory(path);

            return result;
        }

        #region Events

        /// <summary>
        /// Messages are raised through a weak event, using the add and remove accessors below.
        /// </summary>
        dravivioWeakEvent<GenericValueAction<object>> _newMessage;
        public event GenericValueAction<object> NewMessage { add { _newMessage += value; } remove { _newMessage -= value; } }

        #endregion

        bool autoSyncEnabled = true;

        //Hold near Start is true, setted on false after call PublishStartupMessages
        //Used for avoid deadlock when the logging itself also happends in PublishMessage;
        //Also this produce correct time message (before everything else)
        private bool heldMessages = true;
        /// <summary>
        /// Holds queued messages in arrival order until PublishStartupMessages raises them; it is
        /// set to null afterwards.
        /// </summary>
        private List<object> holdMessages = new List<object>();

        public dravivioApplicationBackend()
        {
            // Set first, so PublishMessageLastInstance can already reach this object while the
            // managers below are being constructed.
            LastInstance = this;

            log.Info("ctor");

            URLCache = new dravivioURLCache(CreateDataSubdir("cache"));

            trainerManager = new dravivioTrainerFileBasedManager();
            RouteVideos = new dravivioRouteFileBasedVideoManager();
            ARDataManager = new dravivioARDataManager();

            Users = new dravivioUserFileBasedManager();
            Users.LoggedUserChanged += users_LoggedUserChanged;

            syncManager = new dravivioSynchronizationManager();
            // No user can be logged in yet at this point, so synchronization starts disabled.
            // Users, trainers and route videos stay registered for the whole lifetime; per-user
            // managers are added on login.
            ValidateSynchronizationEnable();
            syncManager.Add(Users);
            syncManager.Add(trainerManager);
            syncManager.Add(RouteVideos);
        }

        /// <summary>
        /// Points to the most recently constructed backend; each new instance replaces it.
        /// </summary>
        public static dravivioApplicationBackend LastInstance { get; private set; }

        public bool AutoSynchronizationEnabled
        {
            get { return autoSyncEnabled; }
            set
            {
                autoSyncEnabled = value;
                // The new flag only takes effect through ValidateSynchronizationEnable.
                ValidateSynchronizationEnable();
            }
        }

        private void UserLoggedIn(dravivioUser user)
        {
            if (user == null)
                return;


            // Uses the same lock as UserLoggedOut, so a logout cannot clear the managers while
            // they are being created and registered.
            lock (syncManager)
            {
                Routes = new dravivioRouteFileBasedManager(user);
                Workouts = new dravivioWorkoutFileBasedManager(user);
                Activities = new dravivioActivityFileBasedManager(user);
                Notifications = new dravivioNotificationFileBasedManager(user);
                Challenges = new dravivioChallengeFileBasedManager(user);

                syncManager.Add(Routes);
                syncManager.Add(Workouts);
                syncManager.Add(Activities);
                syncManager.Add(Notifications);
                syncManager.Add(Challenges);

                // Created after Notifications because it takes that manager's notification list.
                DashboardManager = new dravivioDashboardFileBasedManager(user, Notifications.NotificationList);
                TacxLicencesManager = new dravivioTacxLicencesFileBasedManager(user);

                // A subscription that is already present is kept. Otherwise one is built from the
                // hardware fingerprint and loaded from storage.
                if (user.Subscription == null)
                {
                    var sub = new dravivioUserSubscription(user, dravivioHwFingerPrint.FingerPrint());
                    sub.LoadFromStorage();
                    user.Subscription = sub;
                }




                // Enables synchronization now that LoggedUser is set, unless auto sync is off or a
                // training is running.
                ValidateSynchronizationEnable();
            }
        }

        #region  Managers
        public dravivioUsersManager Users { get; }
        public dravivioRouteManager Routes { get; private set; }

        public dravivioURLCache URLCache { get; }

        public dravivioTrainerManager TrainerManager { get { return trainerManager; } }
        public dravivioRouteVideoManager RouteVideos { get; }
        public dravivioARDataManager ARDataManager { get; private set; }
 
        public dravivioWorkoutManager Workouts { get; private set; }
        public dravivioActivityManager Activities { get; private set; }
        public dravivioNotificationManager Notifications { get; private set; }
        public dravivioChallengeManager Challenges { get; private set; }
        public dravivioDashboardManager DashboardManager { get; private set; }
        public dravivioTacxLicencesManager TacxLicencesManager { get; private set; }
        #endregion

        #region Training
        public dravivioTraining RunningTraining { get; private set; }
        #endregion

        public void Start()
        {
            dravivioHwFingerPrint.FingerPrint();

            try
            {
                // A WMI failure does not stop startup. It is logged and shown to the user as an
                // error message with a support link.
                DeviceChangeWatcher.InitInstance();
            }
            catch (dravivioWmiException ex)
            {
                log.Error("DeviceChangeWatcher WMI failed", ex);

                PublishMessage(alroVelMessage.CreateWithLink(alroVelMessageLevel.Error, Properties.Resources.WMIBroken, "https://support.example/desktop-wmibroken"));
            }

            syncManager.StartSynchronization();

            // Sets up the per-user managers for whoever is logged in when Start runs; with no
            // user, UserLoggedIn returns at once.
            UserLoggedIn(Users.LoggedUser);
        }

        public void Dispose()
        {
            // Synchronization is stopped before the hardware controllers and the device watcher
            // are released.
            syncManager.Dispose();
            WinBleHWController.DisposeInstance();
            if (dravivioBlueGigaHWController.HasInstance)
            {
                dravivioBlueGigaHWController.Instance.Dispose();
            }
            DeviceChangeWatcher.DisposeInstance();
         
        }

        void users_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser)
        {
            // The previous user's managers are always dropped first, even when nobody new logs in.
            UserLoggedOut();

            if (newUser == null)
                return;

            try
            {
                UserLoggedIn(newUser);
            }
            catch (Exception e)
            {
                // Disk errors are reported through BackendFatalErrorReporter; any other exception
                // becomes a Fatal message to the user.
                if (e is IOException || e is UnauthorizedAccessException)
                {
                    using (new NoLogGAProperty(true))
                    {
                        log.Fatal("IO error during user loggin", e);
                    }

                    //In some cases(or maybe also in some computers, I didn't found different in my code), app can't save an delete any file. 
                    //This can cause an infinity loop, if user login and one error. After this application is killed.
                    BackendFatalErrorReporter.DiskAccessFail(true);
                }
                else
                {
                    log.Error("Unexpected error during user loggin", e);
                    PublishMessage(alroVelMessage.Create(alroVelMessageLevel.Fatal, string.Format("Unexpected error during login: {0}", e.Message)));
                }

                // Any failure ends in a logout, so no half-built set of user managers remains
                // active.
                Users.Logout();
            }
        }

        void UserLoggedOut()
        {
            lock (syncManager)
            {
                // The per-user managers are removed before their properties are nulled. The Remove
                // calls still receive the old instances, or null if no user was logged in.
                syncManager.Remove(Routes);
                syncManager.Remove(Workouts);
                syncManager.Remove(Activities);
                syncManager.Remove(Notifications);
                syncManager.Remove(Challenges);

                Routes = null;
                Workouts = null;
                Activities = null;
                Notifications = null;
                Challenges = null;

                DashboardManager = null;
                TacxLicencesManager = null;

                ValidateSynchronizationEnable();
            }
        }

        private void ValidateSynchronizationEnable()
        {
            // For example, with a user logged in and auto sync on, SetTraining turns
            // synchronization off, and UnsetTraining turns it back on.
            syncManager.Enabled = LoggedUser != null && autoSyncEnabled && RunningTraining == null;
        }

        public void ForceSynchronizeAll()
        {
            // DashboardManager, TacxLicencesManager and the activity infos are not registered with
            // syncManager, so they are added here; entries that are null are skipped.
            var mans = syncManager.Concat(new dravivioISynchronizable[] { DashboardManager, TacxLicencesManager, Activities.ActivityInfos });
            foreach (var man in mans)
            {
                if (man != null)
                    man.ForceSynchronize();
            }

            RouteVideos.ReloadEditorRoutes();
        }

        #region Training

        public void SetTraining(dravivioTraining training)
        {
            Preconditions.CheckNotNull(training, "training");

            var oldTraining = RunningTraining;
            // A training that is still running is ended and logged before it is replaced.
            if (oldTraining != null)
            {
                log.Error(string.Format("CreateTraining still running training: {0}", oldTraining.GetType()));
                oldTraining.End();
            }

            RunningTraining = training;
            RunningTraining.Creator = LoggedUser;
            // UnsetTraining runs when the training finishes, which clears RunningTraining and
            // re-enables synchronization.
            RunningTraining.TrainingFinished += UnsetTraining;

            ValidateSynchronizationEnable();
        }

        public void UnsetTraining(dravivioTraining training)
        {
            // The handler is detached first, so a training that is no longer the running one stops
            // calling back, and the method then returns without changing state.
            training.TrainingFinished -= UnsetTraining;

            if (training != RunningTraining)
                return;

            RunningTraining = null;

            ValidateSynchronizationEnable();
        }

        #endregion

        public void PublishStartupMessages()
        {
            // The switch is made under the list's lock, so no message is added while it is read.
            lock (holdMessages)
                heldMessages = false;
            // The flag is already cleared, so no more messages join this list. A message published
            // while these are being raised goes out at once, between the queued ones.
            foreach (var msg in holdMessages)
                PublishMessage(msg);

            // Dropping the list tells PublishMessage that queuing has ended.
            holdMessages = null;
        }

        internal static void PublishMessageLastInstance(object message)
        {
            // Without an instance the message cannot be raised, so it is only logged.
            if (LastInstance == null)
            {
                log.Fatal("Cannot publish message, instance not exists. " + message);
                return;
            }

            LastInstance.PublishMessage(message);
        }

        internal void PublishMessage(object message)
        {
            // While messages are held, each one is only queued; PublishStartupMessages raises them.
            var held = holdMessages;
            // The list reference is read once because PublishStartupMessages sets the field to
            // null. The flag is checked again inside the lock because it may have been cleared
            // after the first check. In that case the message falls through and is raised
            // directly.
            if (heldMessages && held != null)
            {
                lock (held)
                {
                    if (heldMessages)
                    {
                        held.Add(message);
                        return;
                    }
                }
            }

            // Raises the NewMessage subscribers of LastInstance, the most recently constructed
            // backend.
            CallEvent(LastInstance._newMessage, message);
        }

        static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
    }
}
