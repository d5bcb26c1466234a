using System;
using System.IO;
using Assets.Scripts.Map;
using Assets.Scripts.Messaging;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.UI;
using Assets.Scripts.Utils.VideoInterpolation;
using UnityEngine;
using UnityEngine.Video;

namespace RouteRide
{
    /// <summary>
    /// The scene a host builds around RouteTrainingController, as Unity's scene holds it: a main
    /// camera (first, so it is Camera.main), messaging and settings, the UI container and training
    /// pager, the video player with its interpolator, the materials, the prefabs of the map, map
    /// camera, road signs and rider models, and the AR objects' models in Resources. The tests build
    /// the same scene.
    /// </summary>
    public class RouteScene
    {
        public RouteTrainingController Controller;
        public MessagingController Messaging;
        public SettingsController Settings;
        public VideoPlayer VideoPlayer;

        /// <summary>
        /// The messages the controller sends go to messages, one line each (a StringWriter if null).
        /// </summary>
        public static RouteScene Build(TextWriter messages = null)
        {
            EngineLoop.Reset();
            var scene = new RouteScene();
            new GameObject("Main Camera").AddComponent<Camera>();

            var app = new GameObject("App");
            scene.Messaging = app.AddComponent<MessagingController>();
            scene.Messaging.output = messages ?? new StringWriter();
            scene.Settings = app.AddComponent<SettingsController>();

            var video = new GameObject("Video");
            scene.VideoPlayer = video.AddComponent<VideoPlayer>();
            scene.VideoPlayer.width = 1688;
            scene.VideoPlayer.height = 720;
            scene.VideoPlayer.frameRate = 29.97f;
            var interpolator = video.AddComponent<VideoInterpolator>();
            interpolator.videoPlayer = scene.VideoPlayer;
            interpolator.enabled = false;

            var controller = new GameObject("RouteTrainingController").AddComponent<RouteTrainingController>();
            scene.Controller = controller;
            scene.Messaging.routeTrainingController = controller;
            controller.messagingController = scene.Messaging;
            controller.settingsController = scene.Settings;
            controller.videoPlayer = scene.VideoPlayer;
            controller.videoInterpolator = interpolator;
            controller.uiContainer = new GameObject("UI").AddComponent<UIContainer>();
            controller.trainingPagerController = new GameObject("Pager").AddComponent<TrainingPagerController>();
            controller.zDepthMaterial = new Material();
            controller.zDepthShadowsMaterial = new Material();

            controller.mapPrefab = Prefab("Map", typeof(MapController));
            controller.mapCameraPrefab = Prefab("MapCamera", typeof(Camera));
            controller.roadSignControllerPrefab = Prefab("RoadSigns", typeof(RoadSignController));
            controller.malePrefab = Prefab("Male", typeof(RouteRiderController));
            controller.femalePrefab = Prefab("Female", typeof(RouteRiderController));
            controller.ghostPrefab = Prefab("Ghost", typeof(RouteRiderController));

            foreach (var path in new[] { "Models/Gate/SplitGate", "Models/Gate/FinishGate", "Models/Barricade/Barricade" })
            {
                var model = new GameObject(Path.GetFileName(path));
                model.AddComponent<MeshRenderer>().sharedMaterial = new Material();
                Resources.Register(path, model);
            }
            return scene;
        }

        public static GameObject Prefab(string name, params Type[] components)
        {
            var gameObject = new GameObject(name);
            foreach (var type in components)
                typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(gameObject, null);
            EngineLoop.MakePrefab(gameObject);
            return gameObject;
        }

        /// <summary>
        /// Runs frames of dt seconds until done (at most maxFrames); whether it got done.
        /// </summary>
        public static bool RunUntil(Func<bool> done, float dt = 0.5f, int maxFrames = 1000)
        {
            for (var i = 0; i < maxFrames && !done(); i++)
                EngineLoop.RunFrame(dt);
            return done();
        }

        /// <summary>
        /// Starts the controller (first frame), then runs its Initialize on the route to the end.
        /// </summary>
        public bool Initialize(SetRouteData data)
        {
            EngineLoop.RunFrame(0.5f);
            Controller.StartCoroutine(Controller.Initialize(data));
            return RunUntil(() => Controller.Initialized || !Controller.Initializing);
        }
    }
}
