using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Timestamp;
using Newtonsoft.Json;
using UnityEngine;

namespace RouteRide
{
    /// <summary>
    /// Plays the engine's and the desktop app's part around RouteTrainingController: builds the
    /// scene, initializes the route from a SetRouteData file, adds the rider, starts the ride and
    /// runs frames while feeding the rider's power, until the finish or the time limit.
    /// </summary>
    public static class Program
    {
        // Frames of 0.1 s of game time, run 4 times faster than real time; the controller sends
        // set_slope at most once a real second, so one message covers 4 s of the ride.
        const float FrameTime = 0.1f;
        const float TimeScale = 4;
        const float TimeLimit = 900;
        const float ReportInterval = 10;

        public static int Main(string[] args)
        {
            if (args.Length < 2 || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var power))
            {
                Console.Error.WriteLine("usage: RouteRide <route.json> <watts> [--second <watts>] [--ghosts]");
                return 2;
            }
            var secondIndex = Array.IndexOf(args, "--second");
            var secondPower = secondIndex > 0 ? float.Parse(args[secondIndex + 1], CultureInfo.InvariantCulture) : 0;

            var data = ReadRoute(args[0]);
            var scene = RouteScene.Build(Console.Out);
            var controller = scene.Controller;
            controller.showGhostRiders = args.Contains("--ghosts");
            if (!scene.Initialize(data) || !controller.Initialized)
            {
                Console.WriteLine("route not initialized: " + controller.uiContainer.ErrorDialogText);
                return 1;
            }
            Console.WriteLine($"route \"{controller.Route.title}\": {controller.Route.Length} m, video {controller.HasVideo}, AR {controller.IsAR}");

            var folder = Path.Combine(Path.GetTempPath(), "RouteRide");
            Directory.CreateDirectory(folder);
            RouteRealRider AddRider(int userId, string name, float watts)
            {
                var rider = new RouteRealRider(new AddRiderData
                {
                    userId = userId, name = name, sex = Sex.Male, weight = 75, bikeWeight = 9, ftp = 250, maxHeartRate = 185,
                    mainTrainingFilePath = Path.Combine(folder, $"activity-{userId}.json"),
                });
                controller.AddRealRider(rider);
                Console.WriteLine($"rider {userId} {name} at {watts} W, activity file {rider.MainTrainingFilePath}");
                return rider;
            }
            var riders = new[] { (AddRider(1, "Rider", power), power) }.ToList();
            if (secondPower > 0)
                riders.Add((AddRider(2, "Second", secondPower), secondPower));

            controller.StartRide();
            var main = controller.MainRider;
            var clock = Stopwatch.StartNew();
            var nextReport = 0f;
            var nextPower = Time.time;
            while (!main.IsAtFinish && controller.Training.RunningTime < TimeLimit)
            {
                // The power meters' readings, once a second, as the desktop app passes them on.
                if (Time.time >= nextPower)
                {
                    nextPower += 1;
                    foreach (var (rider, watts) in riders)
                        controller.UpdateRealRider(rider.ID, new[] { new Sample(SampleType.Power, watts, VTTimestamp.Now) });
                }
                EngineLoop.RunFrame(FrameTime);

                var time = (float)controller.Training.RunningTime;
                if (time >= nextReport || main.IsAtFinish)
                {
                    nextReport += ReportInterval;
                    foreach (var (rider, _) in riders)
                        Console.WriteLine($"t={time,5:F1} s  rider {rider.UserID}: {rider.RouteDistance,5:F1} m  {rider.Speed * 3.6f,4:F1} km/h  climb {rider.Climb:F1} m");
                    foreach (var ghost in controller.GhostRiders.Values)
                        Console.WriteLine($"t={time,5:F1} s  ghost {ghost.ID}: {ghost.RouteDistance,5:F1} m  {ghost.Speed * 3.6f,4:F1} km/h");
                }

                var ahead = TimeSpan.FromSeconds(Time.time / TimeScale) - clock.Elapsed;
                if (ahead > TimeSpan.Zero)
                    Thread.Sleep(ahead);
            }

            if (main.IsAtFinish)
                Console.WriteLine($"finish: rider {main.UserID} after {controller.Training.RunningTime:F1} s, {main.Distance:F1} m at {main.FinishTimeUtc:HH:mm:ss} UTC");
            else
                Console.WriteLine($"time limit: rider {main.UserID} at {main.RouteDistance:F1} m");
            controller.FinishRide();
            foreach (var (rider, _) in riders)
            {
                var file = new FileInfo(rider.MainTrainingFilePath);
                Console.WriteLine(file.Exists ? $"activity written: {file.FullName} ({file.Length} bytes)" : $"no activity written for rider {rider.UserID}");
            }
            return 0;
        }

        /// <summary>
        /// The SetRouteData of a JSON file. The desktop app sends full paths; a relative asset path
        /// is taken from the route file's folder.
        /// </summary>
        public static SetRouteData ReadRoute(string file)
        {
            var data = JsonConvert.DeserializeObject<SetRouteData>(File.ReadAllText(file));
            if (!string.IsNullOrEmpty(data.routeAssetFilePath))
                data.routeAssetFilePath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), data.routeAssetFilePath);
            return data;
        }
    }
}
