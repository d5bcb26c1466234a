using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using alroVel.Device;
using alroVel.Synchronization;
using alroVel.Training;
using alroVel.User;
using alroVel.User.Subscription;
using Xunit;

namespace alroVel.Tests
{
    [Collection(nameof(MachineCollection))]
    public class BackendTests : IDisposable
    {
        readonly DirectoryInfo root = Directory.CreateTempSubdirectory("alroVel-be");
        dravivioApplicationBackend backend;

        public BackendTests()
        {
            dravivioApplicationBackendConfig.DataDir = root.CreateSubdirectory("Data");
            dravivioApplicationBackendConfig.AppDataLocalDir = root.CreateSubdirectory("Local");
        }

        public void Dispose()
        {
            backend?.Dispose();
            DeviceChangeWatcher.DisposeInstance();
            root.Delete(true);
        }

        static dravivioSynchronizationManager SyncManager(dravivioApplicationBackend backend)
        {
            return (dravivioSynchronizationManager)typeof(dravivioApplicationBackend).GetField("syncManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(backend);
        }

        static bool SyncEnabled(dravivioApplicationBackend backend) => SyncManager(backend).Enabled;

        static IEnumerable<dravivioISynchronizable> PerUserManagers(dravivioApplicationBackend b)
        {
            return new dravivioISynchronizable[] { b.Routes, b.Workouts, b.Activities, b.Notifications, b.Challenges, b.DashboardManager, b.TacxLicencesManager };
        }

        [Fact]
        public void StartsWithStoredUserAndRunsItsLifecycle()
        {
            new dravivioUserFileBasedManager().Login(new dravivioUser { Id = 42 });
            var subscriptionDir = dravivioApplicationBackend.CreateUserDataSubdir(42, "Subscription");
            File.WriteAllText(Path.Combine(subscriptionDir.FullName, "Subscription.json"), "{\"Type\":\"Active\",\"CheckHash\":\"edited\"}");

            backend = new dravivioApplicationBackend();
            Assert.True(Directory.Exists(Path.Combine(root.FullName, "Data", "cache")));
            Assert.True(Directory.Exists(Path.Combine(root.FullName, "Local", "RouteVideos")));
            Assert.Equal(42, backend.LoggedUser.Id);
            Assert.All(PerUserManagers(backend), Assert.Null);

            backend.Start();
            Assert.NotNull(DeviceChangeWatcher.Instance);
            Assert.All(PerUserManagers(backend), Assert.NotNull);
            Assert.True(Directory.Exists(Path.Combine(root.FullName, "Data", "Users", "42", "Routes")));
            // The stored record does not match this user and machine.
            Assert.Equal(dravivioUserSubscriptionType.Inactive, backend.LoggedUser.Subscription.Type);
            Assert.True(SyncEnabled(backend));
            BleRig.WaitFor(() => backend.Routes.LastSynchronizationTimestamp > DateTime.MinValue);

            backend.AutoSynchronizationEnabled = false;
            Assert.False(SyncEnabled(backend));
            backend.AutoSynchronizationEnabled = true;

            // A training stops synchronization; a newer one replaces a still running one.
            var first = new dravivioTraining();
            var second = new dravivioTraining();
            int firstEnded = 0;
            first.TrainingFinished += t => firstEnded++;
            backend.SetTraining(first);
            Assert.Same(backend.LoggedUser, first.Creator);
            Assert.False(SyncEnabled(backend));
            backend.SetTraining(second);
            Assert.Equal(1, firstEnded);
            Assert.Same(second, backend.RunningTraining);
            backend.UnsetTraining(first);
            Assert.Same(second, backend.RunningTraining);
            Assert.False(SyncEnabled(backend));
            second.End();
            Assert.Null(backend.RunningTraining);
            Assert.True(SyncEnabled(backend));

            // Every manager is synchronized on demand, the ones the loop doesn't hold too.
            var managers = SyncManager(backend).Concat(new dravivioISynchronizable[] { backend.Users, backend.TrainerManager, backend.RouteVideos, backend.Activities.ActivityInfos }).ToList();
            managers.ForEach(m => m.ClearLastSynchronizationTimestamp());
            backend.AutoSynchronizationEnabled = false;
            backend.ForceSynchronizeAll();
            Assert.All(managers, m => Assert.NotEqual(DateTime.MinValue, m.LastSynchronizationTimestamp));

            backend.Users.Logout();
            Assert.Null(backend.LoggedUser);
            Assert.All(PerUserManagers(backend), Assert.Null);
            Assert.Null(new dravivioUserFileBasedManager().LoggedUser);

            backend.Users.Login(new dravivioUser { Id = 7 });
            Assert.All(PerUserManagers(backend), Assert.NotNull);
        }

        [Fact]
        public void MessagesAreHeldUntilStartupMessagesArePublished()
        {
            backend = new dravivioApplicationBackend();
            var raised = new List<object>();
            backend.NewMessage += m => raised.Add(m);

            backend.PublishMessage("first");
            dravivioApplicationBackend.PublishMessageLastInstance("second");
            Assert.Empty(raised);

            backend.PublishStartupMessages();
            Assert.Equal(new object[] { "first", "second" }, raised);
            backend.PublishMessage("third");
            Assert.Equal(new object[] { "first", "second", "third" }, raised);
        }
    }
}
