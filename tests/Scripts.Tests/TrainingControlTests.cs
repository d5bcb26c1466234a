/*
 * Drives a route training through RouteTrainingController as the desktop app does, from scene
 * setup and rider registration through start, pause, resume, lap and finish. It then checks the
 * JSON activity files the controller writes for each rider. Rider samples go in through the
 * controller, by rider ID or by user ID, and the test advances engine time itself in 0.5 s frames.
 * Files are read back as Json.NET JObjects, and ReadActivity keeps retrying while a file is
 * missing or not yet whole.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Trainings.Samples;
using Newtonsoft.Json.Linq;
using RouteRide;
using UnityEngine;
using Xunit;
using static Scripts.Tests.TestRoutes;

namespace Scripts.Tests
{
    public class TrainingControlTests
    {
        // Frames of 0.5 s with the rider's power, as the desktop app feeds it, until the running time.
        static void Ride(RouteTrainingController controller, RouteRealRider rider, double runningTime)
        {
            // Each pass sends Power(200) through the controller before its frame runs, and the
            // loop stops once RunningTime reaches the target.
            while (controller.Training.RunningTime < runningTime)
            {
                controller.UpdateRealRider(rider.ID, Power(200));
                EngineLoop.RunFrame(0.5f);
            }
        }

        // The activity file once it can be read whole.
        static JObject ReadActivity(string path)
        {
            // Any read or parse failure in the first 5 s is retried every 10 ms; after 5 s the
            // exception filter no longer matches and the failure reaches the test.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    return JObject.Parse(File.ReadAllText(path));
                }
                catch (System.Exception) when (watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(10);
                }
            }
        }

        [Fact]
        public void TrainingControlThroughRouteTrainingController()
        {
            var scene = RouteScene.Build();
            var controller = scene.Controller;
            // Initialize with the route must leave the controller ready before any rider is added.
            scene.Initialize(TestRoutes.PlainRoute());
            Assert.True(controller.Initialized);

            // Each run writes into its own new temporary folder, which is deleted at the end.
            var folder = Directory.CreateTempSubdirectory().FullName;
            var file = Path.Combine(folder, "activity.json");
            var rider = new RouteRealRider(new AddRiderData { userId = 7, name = "Ann", weight = 60, bikeWeight = 8, mainTrainingFilePath = file });
            Assert.True(controller.AddRealRider(rider));
            // A second rider with userId 7 is refused, so a user can be added only once.
            Assert.False(controller.AddRealRider(new RouteRealRider(new AddRiderData { userId = 7, weight = 60, bikeWeight = 8 })));
            var secondFile = Path.Combine(folder, "second.json");
            // User 8 writes to a file of its own, and the main rider stays the first one added.
            Assert.True(controller.AddRealRider(new RouteRealRider(new AddRiderData { userId = 8, weight = 80, bikeWeight = 8, mainTrainingFilePath = secondFile })));
            Assert.Same(rider, controller.MainRider);
            Assert.Equal(2, controller.RealRiders.Count);

            // Samples are kept only while the ride runs or is paused.
            controller.UpdateRealRiderByUserID(7, Power(200));
            Assert.Null(rider.GetSamples(SampleType.Power));
            controller.StartRide();
            Ride(controller, rider, 10);
            controller.PauseRide();
            Assert.True(controller.Training.IsPaused);
            var count = rider.GetSamples(SampleType.Power).Count;
            // A sample sent during the pause is still stored, giving one more than before.
            controller.UpdateRealRider(rider.ID, Power(150));
            Assert.Equal(count + 1, rider.GetSamples(SampleType.Power).Count);
            // 4 s pass while paused; they must not count as moving time, which ends at 40 s.
            EngineLoop.RunFrame(4);
            controller.ResumeRide();
            Assert.True(controller.Training.IsRunning);
            // The lap and the single pause each show up as one entry in the final activity.
            controller.Lap();

            // Past 30 s of riding a backup is written, and the final activity at the finish.
            Ride(controller, rider, 30);
            // At 30 s of running time no backup exists yet. One step past that, the file appears
            // with a moving time between 30 and 31, and the second rider's backup is written too.
            Assert.False(File.Exists(file));
            Ride(controller, rider, 31);
            var backup = ReadActivity(file);
            Assert.InRange((double)backup["movingTime"], 30, 31);
            Assert.Equal(8, (int)ReadActivity(secondFile)["userID"]);
            Ride(controller, rider, 40);
            controller.FinishRide();
            Assert.True(controller.Training.IsFinished);
            var activity = ReadActivity(file);
            // Moving time equals the 40 s of riding, rounded to whole seconds, and the saved
            // distance matches the rider's.
            Assert.Equal(40, (double)activity["movingTime"], 0);
            Assert.Equal(7, (int)activity["userID"]);
            Assert.Equal(rider.Distance, (float)activity["distance"], 3);
            Assert.InRange(rider.Distance, 200, 400);
            Assert.Single(activity["laps"]);
            Assert.Single(activity["pauses"]);
            // The training type and the route ID are saved with the activity.
            Assert.Equal((int)alroVel.Training.dravivioTrainingType.Route, (int)activity["trainingType"]);
            Assert.Equal(12, (int)activity["routeId"]);

            // Removing the main rider leaves no main rider; the other rider is not promoted.
            controller.RemoveRealRider(rider.ID);
            Assert.Null(controller.MainRider);
            Assert.Single(controller.RealRiders);

            // A ride of 30 s or less writes no activity.
            controller.Reset();
            var shortFile = Path.Combine(folder, "short.json");
            var shortRider = new RouteRealRider(new AddRiderData { userId = 9, weight = 70, bikeWeight = 8, mainTrainingFilePath = shortFile });
            Assert.True(controller.AddRealRider(shortRider));
            Assert.Same(shortRider, controller.MainRider);
            controller.StartRide();
            // Riding stops at exactly 30 s, the limit up to which nothing is written.
            Ride(controller, shortRider, 30);
            controller.FinishRide();
            Assert.False(File.Exists(shortFile));

            // Reset starts the backup interval again: the next training's first backup comes past 30 s.
            controller.Reset();
            // The new rider reuses shortFile, which was never written, so any file there comes
            // from this training's first backup.
            var nextRider = new RouteRealRider(new AddRiderData { userId = 10, weight = 70, bikeWeight = 8, mainTrainingFilePath = shortFile });
            Assert.True(controller.AddRealRider(nextRider));
            controller.StartRide();
            Ride(controller, nextRider, 31);
            Assert.InRange((double)ReadActivity(shortFile)["movingTime"], 30, 31);
            Directory.Delete(folder, true);
        }
    }
}
