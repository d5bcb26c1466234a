using System;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.UI;
using Newtonsoft.Json.Linq;
using RouteRide;
using UnityEngine;
using Xunit;
using static Scripts.Tests.TestRoutes;
using TrainingType = alroVel.Training.dravivioTrainingType;

namespace Scripts.Tests
{
    public class RouteTrainingTests
    {
        // Frames of dt seconds, each after the riders' power as the desktop app feeds it, until done.
        static bool Ride(RouteTrainingController controller, double watts, Func<bool> done, int frames = 400, float dt = 0.5f)
        {
            for (var i = 0; i < frames && !done(); i++)
            {
                foreach (var rider in controller.RealRiders.Values)
                    controller.UpdateRealRider(rider.ID, Power(watts));
                EngineLoop.RunFrame(dt);
            }
            return done();
        }

        static RouteRealRider AddRider(RouteTrainingController controller, int userId, float initialDistance = 0, string file = null)
        {
            var rider = new RouteRealRider(new AddRiderData { userId = userId, weight = 75, bikeWeight = 9, initialDistance = initialDistance, mainTrainingFilePath = file });
            Assert.True(controller.AddRealRider(rider));
            return rider;
        }

        // The messages of a type sent so far: "ID:value" of each.
        static string Sent(RouteScene scene, string type, string field)
        {
            var messages = scene.Messaging.output.ToString().Split('\n').Where(l => l.StartsWith(type + " ")).Select(l => JObject.Parse(l.Substring(type.Length + 1)));
            return string.Join(" ", messages.Select(m => FormattableString.Invariant($"{m["ID"]}:{m[field]}")));
        }

        static string TempFile(string name)
        {
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Scripts.Tests")).FullName, name);
            File.Delete(path);
            return path;
        }

        [Fact]
        public void SampleRouteRiddenToTheFinish()
        {
            var scene = RouteScene.Build();
            var controller = scene.Controller;
            Assert.True(scene.Initialize(Program.ReadRoute(Path.Combine(AppContext.BaseDirectory, "sample-route.json"))));
            Assert.True(controller.Initialized && controller.IsAR);
            var file = TempFile("ride.json");
            var rider = AddRider(controller, 5, 0, file);
            controller.StartRide();

            // Not in race mode the ride pauses at the finish, and pedaling again doesn't resume it.
            Assert.True(Ride(controller, 200, () => rider.IsAtFinish));
            Assert.True(controller.Training.IsPaused);
            Ride(controller, 0, () => false, 8);
            Ride(controller, 200, () => false, 2);
            Assert.True(controller.Training.IsPaused);
            Assert.Single(controller.Training.Pauses);
            Assert.StartsWith("5:0", Sent(scene, "set_slope", "slope"));
            Assert.StartsWith("5:100", Sent(scene, "set_power", "power"));

            controller.SetSplits(new[]
            {
                new SplitResult { distance = 150, results = new[] { new UserSplitResult { position = 2 }, new UserSplitResult { position = 1 } } },
                new SplitResult { distance = 350, results = new[] { new UserSplitResult { position = 1 } } },
            });
            Assert.Equal(new[] { 1, 2 }, controller.Splits[0].results.Select(r => r.position));
            Assert.Equal(400, controller.Splits[1].distance);
            Assert.Same(controller.Splits[1].results, controller.Records);

            controller.FinishRide();
            var activity = JObject.Parse(File.ReadAllText(file));
            Assert.Equal("Sample hill", (string)activity["name"]);
            Assert.Equal(101, (int)activity["routeId"]);
            Assert.Equal(9, (float)activity["climb"], 3);
            Assert.Equal((int)TrainingType.Route, (int)activity["trainingType"]);
            Assert.False((bool)activity["race"]);
            Assert.InRange((float)activity["distance"], 400, 405);
            controller.DeleteActivities();
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void InitializeTakesPlainVideoARAndSceneRoutesAndRejectsOtherAssets()
        {
            var scene = RouteScene.Build();
            var controller = scene.Controller;
            Assert.True(scene.Initialize(TestRoutes.PlainRoute(1000)));
            Assert.True(controller.Initialized && !controller.Initializing && !controller.HasVideo && !controller.IsAR);
            Assert.True(controller.IsMapActive && controller.uiContainer.Initialized);
            Assert.Equal(1000, controller.Route.Length);
            Assert.False(scene.VideoPlayer.isPrepared);

            // With video the player is prepared, and the texture width gives the interpolator its
            // video resolution.
            foreach (var (width, resolution, interpolate) in new[] { (1688, new Vector2Int(1280, 720), true), (1000, new Vector2Int(1000, 720), false) })
            {
                scene = RouteScene.Build();
                controller = scene.Controller;
                scene.VideoPlayer.width = (uint)width;
                Assert.True(scene.Initialize(TestRoutes.VideoRoute()));
                Assert.True(controller.Initialized && controller.IsVideoActive && !controller.IsMapActive && !controller.IsAR);
                Assert.True(scene.VideoPlayer.isPrepared);
                Assert.Equal("ride.mp4", scene.VideoPlayer.url);
                Assert.Equal(resolution, controller.videoInterpolator.videoResolution);
                Assert.Equal((interpolate, interpolate ? 40 : 0), (controller.videoInterpolator.Interpolate, controller.videoInterpolator.displacement));
            }

            // An AR data file: the camera track into the route, road signs (on the left of a
            // left-handed road), the road mesh and the objects at their distances.
            scene = RouteScene.Build();
            controller = scene.Controller;
            var data = TestRoutes.VideoRoute(300);
            data.routeAssetFilePath = TempFile("route.ar");
            File.WriteAllLines(data.routeAssetFilePath, new[] { "ardata 1", "offset 2", "height 1.5", "riderscale 0.9", "lefthanded 1", "segment 0 0.5 0.9 0.5 0.5" }
                .Concat(Enumerable.Range(0, 900).Select(i => FormattableString.Invariant($"frame 0 1.5 {i / 3f} 0 0 0 100")))
                .Concat(new[] { "object Barricade 100 0 2 1 1 1 0 0 0 0 0", "object SplitGate 200 30 1 1 1 0 0 0 0 0 0 gate.png" }));
            Assert.True(scene.Initialize(data));
            var route = controller.Route;
            Assert.True(controller.Initialized && controller.IsAR);
            Assert.Equal(900, route.cameraPositions.Length);
            Assert.Equal((2, 1.5f, 0.9f, true, 29.97f), (route.frameOffset, route.routeYOffset, route.RiderScale, route.LeftHanded, route.VideoFps));
            Assert.Equal(-1, UnityEngine.Object.FindObjectOfType<RoadSignController>().roadSignLane);
            var road = route.GetComponentsInChildren<MeshRenderer>().Single(r => r.name == "Trajectory");
            Assert.Same(controller.zDepthShadowsMaterial, road.sharedMaterial);
            var objects = route.GetComponentsInChildren<RouteObject>();
            Assert.Equal(new[] { 300f, 600 }, objects.Select(o => o.videoFrame));
            Assert.Equal(new[] { -1f, 570 }, objects.Select(o => o.visibleFromFrame));
            Assert.Equal("(1.00, 1.50, 100.00) (2.00, 1.00, 1.00)", objects[0].transform.position + " " + objects[0].transform.localScale);
            // An object with its own model stands on the ground; a gate then also turns upright.
            Assert.Equal("(0.00, 0.00, 200.00) (1.00, 1.00, 1.00)", objects[1].transform.position + " " + objects[1].transform.localScale);
            Assert.Equal(Quaternion.Euler(Vector3.left * 90).ToString(), objects[1].transform.rotation.ToString());

            // A route scene's route meshes are rebuilt along the camera track: each vertex pair
            // under the camera at its frame, one more vertex per pair on the left, joined by two
            // triangles to the pair before; the collider goes.
            scene = RouteScene.Build();
            route = TestRoutes.SceneRoute();
            var meshObject = new GameObject("RouteMesh#1");
            meshObject.transform.parent = route.transform;
            var mesh = new Mesh { vertices = new Vector3[4], uv2 = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 30), new Vector2(1, 30) } };
            mesh.SetIndices(new[] { 0, 1, 2, 1, 3, 2 }, MeshTopology.Triangles, 0);
            meshObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            meshObject.AddComponent<MeshRenderer>();
            meshObject.AddComponent<MeshCollider>();
            Assert.True(scene.Initialize(TestRoutes.VideoRoute()));
            Assert.Same(route, scene.Controller.Route);
            Assert.Equal("(0.00, 0.06, 10.00) (2.00, 0.06, 10.00) (-4.00, 0.06, 10.00)", string.Join(" ", new[] { 2, 3, 5 }.Select(i => mesh.vertices[i])));
            Assert.Equal(new[] { 0, 1, 2, 1, 3, 2, 2, 0, 4, 2, 4, 5 }, mesh.GetIndices(0));
            Assert.Null(meshObject.GetComponent<MeshCollider>());
            Assert.Same(scene.Controller.zDepthShadowsMaterial, meshObject.GetComponent<MeshRenderer>().sharedMaterial);

            // A file that is neither AR data nor a bundle holding the route scene: the error
            // dialog; Initializing is cleared.
            foreach (var content in new[] { "no route", "UnityFS bundle" })
            {
                scene = RouteScene.Build();
                data.routeAssetFilePath = TempFile("route.bin");
                File.WriteAllText(data.routeAssetFilePath, content);
                scene.Initialize(data);
                Assert.False(scene.Controller.Initialized || scene.Controller.Initializing);
                Assert.Equal("AR asset file loading error.", scene.Controller.uiContainer.ErrorDialogText);
                scene.Controller.uiContainer.CloseErrorDialog();
            }
        }

        [Fact]
        public void DestroyWaitsForInitializeThenReleasesEverything()
        {
            // The video's texture size never comes, so Initialize waits until Destroy cancels it.
            var scene = RouteScene.Build();
            var controller = scene.Controller;
            scene.VideoPlayer.width = 0;
            EngineLoop.RunFrame(0.5f);
            controller.StartCoroutine(controller.Initialize(TestRoutes.VideoRoute()));
            RouteScene.RunUntil(() => false, 0.5f, 10);
            Assert.True(controller.Initializing);
            controller.StartCoroutine(controller.Destroy());
            Assert.True(RouteScene.RunUntil(() => controller.Route == null));
            Assert.False(controller.Initializing || controller.Initialized || controller.Canceling || controller.Destroying);
            Assert.Null(controller.RouteData);
            Assert.False(scene.VideoPlayer.isPrepared);
            Assert.True(scene.Initialize(TestRoutes.PlainRoute()) && controller.Initialized);

            // After a ride on an AR route: the route, the riders and their models, the road signs,
            // the map and the UI go.
            scene = RouteScene.Build();
            controller = scene.Controller;
            TestRoutes.SceneRoute();
            Assert.True(scene.Initialize(TestRoutes.VideoRoute()));
            AddRider(controller, 1);
            controller.AddNetRider(new RouteNetRider(2, Sex.Female));
            controller.AddVirtualRider(new VirtualRider(Sex.Male, 150));
            controller.SetMapActive(true);
            controller.StartRide();
            Ride(controller, 200, () => false, 4);
            controller.StartCoroutine(controller.Destroy());
            Assert.True(RouteScene.RunUntil(() => controller.Route == null));
            Assert.Empty(controller.GetAllRiders());
            Assert.Null(controller.MainRider);
            Assert.False(controller.Initialized || controller.uiContainer.Initialized || controller.IsMapActive);
            Assert.Null(UnityEngine.Object.FindObjectOfType<Route>());
            Assert.Null(UnityEngine.Object.FindObjectOfType<RouteRiderController>());
            Assert.Null(UnityEngine.Object.FindObjectOfType<RoadSignController>());
        }

        [Fact]
        public void RaceFinishAndAutoPause()
        {
            // Without power the ride pauses after 3 s, power resumes it; with the setting off it
            // runs on, and after 300 s it stops and finishes.
            var scene = RouteScene.Build();
            var controller = scene.Controller;
            scene.Initialize(TestRoutes.PlainRoute());
            var rider = AddRider(controller, 1);
            controller.StartRide();
            Ride(controller, 200, () => false, 4);
            Assert.True(Ride(controller, 0, () => controller.Training.IsPaused, 7));
            Assert.Equal(5, controller.Training.TotalTime, 3);
            Assert.True(Ride(controller, 150, () => controller.Training.IsRunning, 1));
            scene.Settings.Settings.autoPause = false;
            Assert.True(Ride(controller, 0, () => controller.AutoStopped, 151, 2));
            Assert.True(controller.Training.IsFinished && controller.Training.TotalTime > 300);

            // In a race pedaling doesn't pause nor does PauseRide; at the finish the ride is over,
            // and the activity takes an online race's time from its start, an offline one's from
            // the timer.
            foreach (var onlineRaceId in new[] { 0, 42 })
            {
                scene = RouteScene.Build();
                controller = scene.Controller;
                var data = TestRoutes.PlainRoute(300);
                data.race = true;
                data.onlineRaceId = onlineRaceId;
                data.onlineRaceStart = DateTime.UtcNow.AddSeconds(-100).ToString("yyyy-MM-dd HH:mm:ss");
                scene.Initialize(data);
                var file = TempFile("race.json");
                rider = AddRider(controller, 1, 0, file);
                controller.StartRide();
                Ride(controller, 0, () => false, 10);
                controller.PauseRide();
                Assert.True(controller.Training.IsRunning);
                Assert.True(Ride(controller, 250, () => controller.Training.IsFinished));
                Assert.True(rider.IsAtFinish);

                var activity = JObject.Parse(File.ReadAllText(file));
                var time = onlineRaceId != 0 ? controller.OnlineRaceFinishTime : controller.Training.Timer.Total;
                Assert.InRange(time, onlineRaceId != 0 ? 100 : 30, onlineRaceId != 0 ? 105 : 60);
                Assert.Equal(time, (double)activity["totalTime"], 3);
                Assert.Equal(time, (double)activity["movingTime"], 3);
                Assert.True((bool)activity["race"]);
                Assert.Equal(onlineRaceId, (int)activity["onlineRaceId"]);
                Assert.Equal((int)(onlineRaceId != 0 ? TrainingType.OnlineRace : TrainingType.Route), (int)activity["trainingType"]);
            }
        }

        [Fact]
        public void SlopeOnceASecondWhileRunningAndPausePowerWhilePaused()
        {
            // 100 m climbing 8 %, then 100 m down at 8 %.
            var scene = RouteScene.Build();
            var controller = scene.Controller;
            var data = TestRoutes.PlainRoute();
            data.points = new[] { new RoutePoint { altitude = 100 }, new RoutePoint { distance = 100, altitude = 108 }, new RoutePoint { distance = 200, altitude = 100 } };
            scene.Initialize(data);
            var climber = AddRider(controller, 1, 50);
            AddRider(controller, 2, 150);
            controller.RealityLevel = 50;
            Ride(controller, 200, () => false, 3);
            Assert.Empty(Sent(scene, "set_slope", "slope"));

            // The climb at the reality level, the descent flattened to half; once within a second.
            controller.StartRide();
            Ride(controller, 200, () => false, 3);
            Assert.Equal("1:0.04 2:-0.04", Sent(scene, "set_slope", "slope"));
            Assert.Equal(50, climber.RealityLevel);

            // A second later, in race mode, the climb is sent whole.
            controller.RouteData.race = true;
            Thread.Sleep(1000);
            Ride(controller, 200, () => false, 1);
            Assert.Equal("1:0.04 2:-0.04 1:0.08 2:-0.04", Sent(scene, "set_slope", "slope"));

            controller.RouteData.race = false;
            controller.PauseRide();
            Ride(controller, 200, () => false, 5);
            Assert.Equal("1:0.04 2:-0.04 1:0.08 2:-0.04", Sent(scene, "set_slope", "slope"));
            Assert.Equal("1:100 2:100", Sent(scene, "set_power", "power"));
        }

        [Fact]
        public void VideoFollowsTheRider()
        {
            var scene = RouteScene.Build();
            var controller = scene.Controller;
            var video = scene.VideoPlayer;
            scene.Initialize(TestRoutes.VideoRoute());
            var rider = AddRider(controller, 1, 500);
            controller.StartRide();

            // Far from the rider the video seeks to the camera's distance, 6 m behind the rider
            // (3 frames a metre, 29.97 fps).
            Ride(controller, 200, () => false, 1);
            Assert.Equal(Math.Floor(3 * (rider.RouteDistance - 6)) / 29.97, video.time, 5);
            Ride(controller, 200, () => false, 1);
            var frame = controller.VideoFrame;
            Assert.Equal(video.time * 29.97, frame, 3);

            // No second seek within 5 s.
            var distance = rider.RouteDistance;
            rider.RouteDistance = 800;
            Ride(controller, 200, () => false, 1);
            Assert.Equal(frame, controller.VideoFrame);
            rider.RouteDistance = distance;

            // Then the speed is the rider's over the video's, making up half the frame gap a second.
            Thread.Sleep(120);
            Ride(controller, 200, () => false, 1);
            Assert.Equal(rider.Speed / 9.99f + (3 * (rider.RouteDistance - 6) - controller.CameraFrame) / (2 * 29.97f), video.playbackSpeed, 4);

            // Pausing the ride stops the video's clock.
            controller.PauseRide();
            EngineLoop.RunFrame(0.5f);
            var time = video.time;
            EngineLoop.RunFrame(0.5f);
            Assert.Equal(time, video.time);
        }

        [Fact]
        public void GhostRidersAroundTheMainRider()
        {
            var scene = RouteScene.Build();
            var controller = scene.Controller;
            TestRoutes.SceneRoute();
            scene.Initialize(TestRoutes.VideoRoute());
            controller.showGhostRiders = true;
            var rider = AddRider(controller, 1, 300);
            var other = new VirtualRider(Sex.Female, 100);
            controller.AddVirtualRider(other);
            controller.StartRide();

            // A pair from the rider's route distance, 75 m ahead and 25 m behind, at its power.
            GhostRider[] Ghosts() => controller.GhostRiders.Values.OrderByDescending(g => g.RouteDistance).ToArray();
            Ride(controller, 200, () => false, 1);
            var ghosts = Ghosts();
            Assert.Equal(new[] { rider.RouteDistance + 75, rider.RouteDistance - 25 }, ghosts.Select(g => g.RouteDistance));
            Assert.Equal(200, ghosts[1].GetCurrentValue(SampleType.Power, out _));

            // Passing the front ghost sends the rear one 100 m ahead of it, a little harder;
            // falling behind the rear one sends the front one 100 m behind it.
            rider.RouteDistance = ghosts[0].RouteDistance + 5;
            Ride(controller, 200, () => false, 1);
            Assert.Equal(ghosts[0].RouteDistance + 100, ghosts[1].RouteDistance);
            Assert.Equal((205f, 200f), (controller.targetGhostPower1, controller.targetGhostPower2));
            rider.RouteDistance = ghosts[0].RouteDistance - 5;
            Ride(controller, 200, () => false, 1);
            Assert.Equal(ghosts[0].RouteDistance - 100, ghosts[1].RouteDistance);

            // Within 100 m of the finish they go, and come back after it.
            rider.RouteDistance = 950;
            Ride(controller, 200, () => false, 1);
            Assert.Empty(controller.GhostRiders);
            rider.RouteDistance = 500;
            Ride(controller, 200, () => false, 1);
            Assert.Equal(new[] { rider.RouteDistance + 75, rider.RouteDistance - 25 }, Ghosts().Select(g => g.RouteDistance));

            // Restarting sends the real and virtual riders back to the start, without ghosts.
            controller.PauseRide();
            controller.RestartTraining();
            Assert.True(controller.Training.IsRunning);
            Assert.Empty(controller.GhostRiders);
            Assert.Equal((0f, 0f), (rider.RouteDistance, other.RouteDistance));
        }

        [Fact]
        public void NetAndVirtualRidersColoursLanesVisibilityAndTitles()
        {
            var scene = RouteScene.Build();
            var controller = scene.Controller;
            scene.Settings.Settings.graphicsQualityLevel = 0;
            var male = new GameObject("Male");
            var title = new GameObject("Name");
            title.transform.parent = male.transform;
            title.transform.localPosition = new Vector3(0, 2, 0);
            title.AddComponent<BoxCollider>();
            male.AddComponent<RouteRiderController>().nameGameObject = title;
            EngineLoop.MakePrefab(male);
            controller.malePrefab = male;
            TestRoutes.SceneRoute();

            // Riders joining while the route loads: the main rider at 30 m; behind it in its line
            // of sight a rider at 50 m; 7 at 100 m; 9 more from 150 m, 2.5 m apart; one at 700 m.
            EngineLoop.RunFrame(0.5f);
            controller.StartCoroutine(controller.Initialize(TestRoutes.VideoRoute()));
            var main = AddRider(controller, 1, 30);
            var net = new RouteNetRider(10, Sex.Female) { RouteDistance = 100 };
            Assert.True(controller.AddNetRider(net));
            Assert.False(controller.AddNetRider(new RouteNetRider(10, Sex.Female)));
            var distances = new[] { 50f }.Concat(Enumerable.Repeat(100f, 6)).Concat(Enumerable.Range(0, 9).Select(i => 150 + 2.5f * i)).Append(700).ToArray();
            var virtuals = distances.Select(d =>
            {
                var rider = new VirtualRider(d == 50 ? Sex.Male : Sex.Female, 100) { RouteDistance = d };
                controller.AddVirtualRider(rider);
                return rider;
            }).ToArray();
            Assert.True(RouteScene.RunUntil(() => controller.Initialized));
            var models = controller.GetComponentsInChildren<RouteRiderController>().ToDictionary(m => m.Rider);
            Assert.Equal(19, models.Count);

            // The main rider is blue, the others take the least-used colour, first ones first.
            Assert.Equal((VTColor.Blue, VTColor.RiderColors[0], VTColor.RiderColors[1]), (main.Color, net.Color, virtuals[0].Color));
            var uses = VTColor.RiderColors.Select(c => controller.GetAllRiders().Values.Count(r => r.Color.Equals(c))).ToArray();
            Assert.Equal(1, uses.Max() - uses.Min());

            // Titles show where the camera sees them; the main rider's hides the one behind it.
            EngineLoop.RunFrame(0.5f);
            Assert.True(models[main].showTitle);
            Assert.False(models[virtuals[0]].showTitle);

            // Of the riders up to 500 m ahead of the camera the 15 nearest are shown (low quality).
            var shown = virtuals.Where(v => models[v].gameObject.activeSelf).Select(v => v.RouteDistance);
            Assert.Equal(distances.Take(14), shown);
            Assert.True(models[net].gameObject.activeSelf && models[main].gameObject.activeSelf);

            // Riders on the same spot spread into lanes 0 to 6, which get narrower past 5.
            Ride(controller, 0, () => false, 60);
            var lanes = models.Values.Where(m => m.Rider.RouteDistance == 100).ToArray();
            Assert.Equal(Enumerable.Range(0, 7).Select(i => (float)i), lanes.Select(m => m.Lane).OrderBy(l => l));
            Assert.All(lanes, m => Assert.Equal(0.7f * 5 / 6, m.LaneWidth, 4));
            Assert.Equal(0, models[virtuals[10]].Lane);
        }
    }
}
