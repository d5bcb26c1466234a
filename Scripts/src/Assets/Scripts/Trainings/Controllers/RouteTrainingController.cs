/*
 * Runs a ride along a route. Initialize builds the route in one of four ways: from a Route already
 * in the scene, from a scene in an asset bundle, from a binary AR data file, or as an empty Route
 * component. Chained coroutines then prepare the video, the AR objects and the route mesh, spread
 * over several frames. Once Initialized, each Update applies the finish and pause rules, keeps the
 * video's playback speed following the main rider's distance, moves the camera along the AR camera
 * path, spreads rider models over lanes and throttles costly checks by timestamps. Real, net,
 * virtual and ghost riders and their model controllers live in separate dictionaries that are
 * merged on demand. Destroy first cancels any initialization still running, then unloads the
 * scene, assets and video handlers and clears the state.
 */
using Assets.Scripts.Maths;
using Assets.Scripts.Map;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Statistics;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Timestamp;
using Assets.Scripts.Utils.VideoInterpolation;
using RenderHeads.Media.AVProVideo;
using SydenorLib.AR;
using SydenorLib.Maths;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace Assets.Scripts.Trainings.Controllers
{
    /// <summary>
    /// Route-specific controller built on the generic base, with RouteRealRider as its real rider
    /// type. realRiders, MainRider, Training, messagingController, settingsController, logger and
    /// backgroundLock are not declared here, so they come from the base class.
    /// </summary>
    public class RouteTrainingController : BaseTrainingController<RouteRealRider>
    {
        /// <summary>
        /// Single.MinValue marks "not set yet". The OnlineRaceFinishTime setter writes only while
        /// the field still holds that value, so the first finish time recorded is kept.
        /// </summary>
        private float onlineRaceFinishTime = Single.MinValue;


        /// <summary>
        /// Used as a limit in meters on the gap between the camera and its desired distance. In
        /// UpdateVideoPlaybackSpeed it is also used, minus twice the follow distance, as a margin
        /// in frames for the camera-ahead check. Beyond either limit the video is sought instead of
        /// sped up.
        /// </summary>
        private const float MaxCameraDistanceError = 40f;
        /// <summary>
        /// Upper clamp for the computed playback speed. It is raised by half the graphics quality
        /// level, so level 0 gives 1.25 and level 1 gives 1.75.
        /// </summary>
        private const float MaxPlaybackSpeed = 1.25f;

        /// <summary>
        /// Seconds that must pass after a completed seek before SkipVideoToFrame seeks again.
        /// </summary>
        private const float MinVideoSkipInterval = 5f;
        /// <summary>
        /// Seconds that must pass after the last speed change, or the last completed seek, before
        /// UpdateVideoPlaybackSpeed changes the speed again.
        /// </summary>
        private const float MinVideoPlaybackChangeInterval = 0.1f;

        /// <summary>
        /// Meters the camera stays behind the main rider. A value of 0 (the Me setting) also hides
        /// the main rider's own model in Update and in title detection.
        /// </summary>
        private const float CameraFollowDistanceNear = 6f;
        private const float CameraFollowDistanceFar = 11f;
        private const float CameraFollowDistanceMe = 0f;

        /// <summary>
        /// Scene that is loaded additively from the asset bundle in Initialize and unloaded by name
        /// in Destroy.
        /// </summary>
        private const string RouteSceneName = "route_scene";

        /// <summary>
        /// Starting lane width given to every new rider controller. DetectRidersCollisions shrinks
        /// it when many lanes are taken.
        /// </summary>
        private const float DefaultLaneWidth = 0.7f;
        private const float DefaultLaneCount = 6f;

        /// <summary>
        /// Power target sent while paused.
        /// </summary>
        private const float PausePowerResistance = 100f;

        [Header("Route training controller")]

        public VideoPlayer videoPlayer;
        /// <summary>
        /// Surface that shows the video. Its Initialized flag gates the video stage of
        /// initialization, and its Interpolate flag is recomputed in UpdateVideo.
        /// </summary>
        public VideoInterpolator videoInterpolator;
        public MediaPlayer mediaPlayer;
        public UIContainer uiContainer;
        public GameObject malePrefab;
        public GameObject femalePrefab;
        public GameObject ghostPrefab;
        public GameObject mapPrefab;
        public GameObject mapCameraPrefab;
        public GameObject roadSignControllerPrefab;
        /// <summary>
        /// Pages are created at the start of Initialize and destroyed in Destroy.
        /// SetStatisticsActive looks up its page here.
        /// </summary>
        public TrainingPagerController trainingPagerController;

        [Header("Ghosts - test")]

        public bool showGhostRiders = false;
        /// <summary>
        /// Power targets the two ghosts are steered toward. They are recomputed in
        /// UpdateGhostRiders when an overtake is seen.
        /// </summary>
        public float targetGhostPower1 = 0f;
        public float targetGhostPower2 = 0f;

        [Header("Materials")]

        public Material zDepthMaterial;
        public Material zDepthShadowsMaterial;

        /// <summary>
        /// Set only when the AR asset is read as binary data rather than as a bundle. A non-null
        /// value is what makes initialization place the AR gates and barricades.
        /// </summary>
        private ARData arData;

        private Route route;

        private SetRouteData routeData;
        /// <summary>
        /// Held so that Destroy can unload the bundle together with the objects loaded from it.
        /// </summary>
        private AssetBundle assetBundle;

        private MapController mapController;
        private StatisticsScript statisticsScript;
        private Assets.Scripts.Routes.RoadSignController roadSignController;

        /// <summary>
        /// Also updated when a seek completes, so the speed is not adjusted right after a jump.
        /// Reset to MinValue on initialization so the first check runs at once.
        /// </summary>
        private DateTime lastPlaybackSpeedChange;

        private DateTime lastTargetGhostPowerUpdate;
        private DateTime lastGhostPowerUpdate;

        /// <summary>
        /// Title raycasts run only when more than 2 seconds have passed since this time.
        /// </summary>
        private DateTime lastDetectRiderTitlesCollisions;

        /// <summary>
        /// Models are enabled or disabled at most every 0.3 seconds.
        /// </summary>
        private DateTime lastRiderGameObjectEnableCheck;

        /// <summary>
        /// Playback speed chosen by UpdateVideoPlaybackSpeed and applied by UpdateVideoPlayback. A
        /// value of 0 pauses the video, which is the state right after initialization.
        /// </summary>
        private float videoPlaybackSpeed;
        private DateTime lastSeekFinished;
        /// <summary>
        /// Last frame index reported by frameReady. UpdateCamera snaps VideoFrame to it when the
        /// clock-based frame drifts too far.
        /// </summary>
        private int lastRenderedFrame;


        public Route Route
        {
            get
            {
                return route;
            }
        }

        /// <summary>
        /// Assigned by SetSplits. Each split's results are sorted by position there, and the last
        /// split's distance is set to the route length.
        /// </summary>
        public SplitResult[] Splits { get; private set; }

        /// <summary>
        /// Results of the last split, which SetSplits makes the finish line. Returns null when no
        /// splits are set or the array is empty.
        /// </summary>
        public UserSplitResult[] Records
        {
            get
            {
                var splits = Splits;
                if (splits == null)
                    return null;
                return splits.LastOrDefault()?.results;
            }
        }

        public bool Initialized { get; private set; }
        public bool Initializing { get; private set; }

        public bool Destroying { get; private set; }
        public bool Canceling { get; private set; }

        public bool AutoStopped { get; private set; }

        public bool RaceMode
        {
            get
            {
                if (routeData == null)
                    return false;
                return routeData.race;
            }
        }

        public bool OnlineRace
        {
            get
            {
                if (routeData == null)
                    return false;
                // Any nonzero race id counts as an online race.
                return routeData.onlineRaceId != 0;
            }
        }

        public DateTime? OnlineRaceStartUTC
        {
            get
            {
                // Parses the start string in this exact format with the invariant culture.
                // OnlineRaceTime compares the result with a UTC clock, so the string is treated as
                // UTC.
                return DateTime.ParseExact(routeData?.onlineRaceStart, "yyyy-MM-dd HH\\:mm\\:ss", CultureInfo.InvariantCulture);
            }
        }

        public bool IsVideoActive { get; private set; }

        public bool IsMapActive
        {
            get
            {
                if (mapController == null)
                    return false;
                return mapController.IsActive;
            }
        }

        public bool IsStatisticsActive { get; private set; }

        public bool IsAR
        {
            get
            {
                if (routeData == null)
                    return false;
                // Once a route exists it decides. Before that, for example early in Initialize
                // where route is still null, AR is inferred from having a video and a non-empty
                // asset file path.
                if (route != null)
                    return route.IsAR;
                return HasVideo && !string.IsNullOrEmpty(routeData.routeAssetFilePath);
            }
        }

        public SetRouteData RouteData
        {
            get
            {
                return routeData;
            }
        }

        public bool HasVideo
        {
            get
            {
                if (routeData == null)
                    return false;
                // Without video points a video URL alone does not count as having video.
                if (routeData.videoPoints == null || routeData.videoPoints.Length == 0)
                    return false;
                return !string.IsNullOrEmpty(routeData.videoUrl);
            }
        }

        public float OnlineRaceTime
        {
            get
            {
                // Seconds since the scheduled start. The value is negative before the race begins
                // and 0 when this is not an online race.
                if (!OnlineRace)
                    return 0f;
                var now = MPCommon.UtcTimeSource.Now;
                var time = now.Subtract(OnlineRaceStartUTC.Value);
                return (float)time.TotalSeconds;
            }
        }

        public float OnlineRaceFinishTime
        {
            get
            {
                return onlineRaceFinishTime;
            }
            set
            {
                if (onlineRaceFinishTime == Single.MinValue)
                {
                    onlineRaceFinishTime = value;
                }
            }
        }

        public VideoSource VideoSource
        {
            get
            {
                if (!HasVideo)
                    return VideoSource.None;
                // Case-insensitive prefix test, so both http and https URLs count as streams. Any
                // other non-empty URL is treated as a downloaded file.
                if (routeData.videoUrl.ToLower().StartsWith("http"))
                    return VideoSource.Stream;
                return VideoSource.Download;
            }
        }

        private void PlayVideo()
        {
            this.videoPlayer.Play();
        }

        private void PauseVideo()
        {
            this.videoPlayer.Pause();
        }

        private void StopVideo()
        {
            this.videoPlayer.Stop();
        }

        public float VideoTime
        {
            get
            {
                return (float)videoPlayer.clockTime;
            }
        }

        public float VideoPlaybackSpeed
        {
            get
            {
                return videoPlayer.playbackSpeed;
            }
        }

        /// <summary>
        /// Recomputed in each Update as video clock time times the route's frame rate. UpdateCamera
        /// can replace it with the last rendered frame.
        /// </summary>
        public float VideoFrame
        {
            get;
            private set;
        }

        public float CameraFrame
        {
            get
            {
                // Shifts the video frame by the route's frame offset and clamps the result at 0.
                // With an offset of 30, frame 100 maps to camera frame 70 and frame 20 maps to 0.
                return Mathf.Max(0f, VideoFrame - route.frameOffset);
            }
        }

        /// <summary>
        /// An auto-stop finishes the ride whatever the settings are. Auto-pause and auto-resume are
        /// honored only when the autoPause setting is on and the ride is not a race.
        /// </summary>
        protected override void MainRider_OnPedalingChanged(PedalingChange change)
        {
            base.MainRider_OnPedalingChanged(change);
            if (change.ChangeType == PedalingChangeType.AutoStop)
            {
                logger.Info($"Training auto stopped");

                AutoStopped = true;
                FinishRide();
                return;
            }

            if (settingsController.Settings.autoPause == false || RaceMode == true)
                return;

            if (change.ChangeType == PedalingChangeType.AutoPause && this.Training.IsRunning)
            {
                this.PauseRide();
            }

            // No auto-resume at the finish, because in a non-race ride Update pauses the training
            // there and would pause it again right away.
            if (change.ChangeType == PedalingChangeType.AutoResume && this.Training.IsPaused && !MainRider.IsAtFinish)
            {
                this.ResumeRide();
            }
        }

        /// <summary>
        /// Deletes each real rider's training file if it exists on disk. Null entries are skipped.
        /// </summary>
        public void DeleteActivities()
        {
            foreach (var rider in realRiders.Values)
            {
                if (rider == null)
                    continue;
                DeleteActivity(rider);
            }
        }

        private void DeleteActivity(RealRider rider)
        {
            var path = rider.MainTrainingFilePath;
            if (File.Exists(path))
            {
                logger.Info($"Delete activity filepath={path}");
                File.Delete(path);
            }
        }

        /// <summary>
        /// Coroutine that picks how the route is built, then hands over to
        /// InitializeAfterSceneLoaded. Initializing stays true until the last stage ends or an
        /// error or cancel clears it.
        /// </summary>
        public IEnumerator Initialize(SetRouteData data)
        {
            // A second call while a setup is running or done does nothing.
            if (Initialized || Initializing)
                yield break;

            Initializing = true;
            routeData = data;

            AutoStopped = false;

            // Pages are created first so that the statistics page exists when SetStatisticsActive
            // runs in the last stage.
            trainingPagerController.CreatePages();

            // A Route placed in the loaded scene is used as-is, and no asset is loaded.
            route = FindObjectOfType<Route>();
            if (route != null)
            {
                yield return StartCoroutine(InitializeAfterSceneLoaded());
            }
            else if (IsAR)
            {
                uiContainer.ShowLoadingInfoText("loading asset...");
                // Yields one frame so the loading text is drawn before the blocking file load.
                yield return null;

                // A failed bundle load is ignored. A null bundle makes the code fall through and
                // read the same file as binary AR data.
                try
                {
                    assetBundle = AssetBundle.LoadFromFile(data.routeAssetFilePath);
                }
                catch
                {
                }

                if (assetBundle != null)
                {
                    // Loaded additively so the controller's own scene stays. The bundle's scene
                    // must hold a Route, or the error dialog below is shown.
                    var asyncLoad = SceneManager.LoadSceneAsync(RouteSceneName, LoadSceneMode.Additive);
                    while (!asyncLoad.isDone)
                    {
                        yield return null;
                    }

                    route = FindObjectOfType<Route>();
                    if (route == null)
                    {
                        uiContainer.ShowErrorDialog("AR asset file loading error.", new Action(messagingController.Quit));

                        // Cleared before quitting so that Destroy's wait loop, which waits on
                        // Initializing, can end.
                        Initializing = false;

                        yield break;
                    }

                    yield return StartCoroutine(InitializeAfterSceneLoaded());
                }
                else
                {
                    try
                    {
                        // Builds the Route component by hand from the AR data arrays. Any
                        // exception while reading or converting is caught below and shows the
                        // loading error.
                        arData = ARData.LoadFromByteData(File.ReadAllBytes(data.routeAssetFilePath));

                        var routeGameObject = new GameObject("Route");
                        route = routeGameObject.AddComponent<Route>();

                        route.cameraRotations = new Quaternion[arData.Route.CameraRotations.Length];
                        for (var i = 0; i < arData.Route.CameraRotations.Length; i++)
                        {
                            // Rotations are stored as Euler angles and converted one by one.
                            route.cameraRotations[i] = Quaternion.Euler(arData.Route.CameraRotations[i].ToUnityVector());
                        }


                        route.cameraPositions = arData.Route.CameraPositions.Select(x => x.ToUnityVector()).ToArray();

                        route.cameraSegmnetsProjectionParameters = new Route.CameraProjectionParameters[arData.Route.CameraProjectionParameters.Length];
                        for (var i = 0; i < arData.Route.CameraProjectionParameters.Length; i++)
                        {
                            var p = arData.Route.CameraProjectionParameters[i];
                            route.cameraSegmnetsProjectionParameters[i] = new Route.CameraProjectionParameters
                            {
                                alpha = p.alpha,
                                beta = p.beta,
                                cx = p.cx,
                                cy = p.cy
                            };
                        }

                        route.frameVisibility = arData.Route.Visibility;

                        route.cameraRouteSegments = arData.Route.SlamSegments;
                        route.frameOffset = arData.Route.VideoFrameOffset;
                        // With a scale of 1, the route's vertical offset equals the stored camera
                        // height in meters.
                        route.scale = 1;
                        route.routeYOffset = arData.Route.CameraHeight * route.scale;
                        // This frame rate drives every frame/time conversion: VideoFrame in Update
                        // and the seek time in SkipVideoToFrame.
                        route.VideoFps = 29.97f;
                        route.RiderScale = arData.Route.RiderScale;
                        route.LeftHanded = arData.Route.LeftHanded;
                    }
                    catch
                    {
                        uiContainer.ShowErrorDialog("AR asset file loading error.", new Action(messagingController.Quit));

                        Initializing = false;

                        yield break;
                    }

                    yield return StartCoroutine(InitializeAfterSceneLoaded());
                }
            }
            else
            {
                // Neither a scene route nor AR: an empty Route that LoadRouteData fills from the
                // route data.
                var routeGameObject = new GameObject("Route");
                route = routeGameObject.AddComponent<Route>();

                yield return StartCoroutine(InitializeAfterSceneLoaded());
            }
        }

        private IEnumerator InitializeAfterSceneLoaded()
        {
            if (Initialized)
                yield break;

            // Canceling is set by Destroy while it waits. Each stage checks it and clears
            // Initializing so Destroy can go on.
            if (Canceling)
            {
                Initializing = false;
                yield break;
            }

            uiContainer.ShowLoadingInfoText("loading route...");
            yield return null;

            route.LoadRouteData(routeData);

            RealityLevel = 100;

            // MinValue timestamps make the first throttled checks pass at once.
            lastPlaybackSpeedChange = DateTime.MinValue;

            lastTargetGhostPowerUpdate = DateTime.MinValue;
            lastGhostPowerUpdate = DateTime.MinValue;

            lastDetectRiderTitlesCollisions = DateTime.MinValue;

            videoPlaybackSpeed = 0f;

            // Started without yielding, so the caller's yield on this coroutine ends before the
            // video stage finishes. The Initialized flag is the real signal that setup is
            // complete.
            StartCoroutine(InitializeAfterVideoInfoLoaded());
        }

        private IEnumerator InitializeAfterVideoInfoLoaded()
        {
            if (Canceling)
            {
                Initializing = false;
                yield break;
            }

            if (HasVideo)
            {
                uiContainer.ShowLoadingInfoText("loading video...");
                yield return null;

                lastRenderedFrame = 0;

                // These four handlers are removed again in Destroy. The removal there runs only
                // when HasVideo is true, which matches this branch.
                videoPlayer.gameObject.SetActive(true);
                videoPlayer.url = routeData.videoUrl;
                videoPlayer.sendFrameReadyEvents = true;
                videoPlayer.frameReady += VideoPlayer_frameReady;
                videoPlayer.prepareCompleted += VideoPlayer_prepareCompleted;
                videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
                videoPlayer.errorReceived += VideoPlayer_ErrorReceived;
                // Preparation is asynchronous. VideoPlayer_prepareCompleted starts playback when
                // it is done.
                videoPlayer.Prepare();

                this.videoInterpolator.enabled = true;
                // Waits frame by frame for the interpolator and gives up if Destroy asks to cancel
                // in the meantime.
                while (!this.videoInterpolator.Initialized)
                {
                    if (Canceling)
                    {
                        Initializing = false;
                        yield break;
                    }
                    yield return null;
                }

                var textureWidth = this.videoInterpolator.TextureResolution.x;

                bool interpolate;
                // Each listed texture width selects a video resolution and a displacement, with
                // interpolation on. Any other width uses the texture resolution as the video
                // resolution and turns interpolation off.
                switch (textureWidth)
                {
                    case 1688:
                        this.videoInterpolator.videoResolution = new Vector2Int(1280, 720);
                        this.videoInterpolator.displacement = 40;
                        interpolate = true;
                        break;
                    case 2528:
                        this.videoInterpolator.videoResolution = new Vector2Int(1920, 1080);
                        this.videoInterpolator.displacement = 64;
                        interpolate = true;
                        break;
                    case 3372:
                        this.videoInterpolator.videoResolution = new Vector2Int(2560, 1440);
                        this.videoInterpolator.displacement = 128;
                        interpolate = true;
                        break;
                    case 1264:
                        this.videoInterpolator.videoResolution = new Vector2Int(960, 540);
                        this.videoInterpolator.displacement = 32;
                        interpolate = true;
                        break;
                    default:
                        this.videoInterpolator.videoResolution = this.videoInterpolator.TextureResolution;
                        interpolate = false;
                        break;
                }
                // Only the starting value: UpdateVideo sets Interpolate again on every frame from
                // the settings and the playback speed.
                this.videoInterpolator.Interpolate = interpolate;

                SetVideoActive(true);
            }

            // Initialize AR route.
            if (IsAR)
            {
                // Road signs are created only for AR routes and are destroyed in Destroy.
                var roadSignControllerGameObject = Instantiate(roadSignControllerPrefab, transform);
                roadSignController = roadSignControllerGameObject.GetComponent<Assets.Scripts.Routes.RoadSignController>();
                if (route.LeftHanded)
                {
                    // On left-handed routes the sign lane is mirrored by flipping its sign.
                    roadSignController.roadSignLane *= -1;
                }
                roadSignController.Initialize(this);

                // Gates, barricades and the trajectory mesh are built only on the binary AR data
                // path.
                if (arData != null)
                {
                    var trajectoryGameObject = SydenorLib.AR.ARMeshFactory.CreateTrajectory(route, 2, 5f, 5f, route.routeYOffset);
                    trajectoryGameObject.transform.parent = route.transform;
                    trajectoryGameObject.GetComponent<MeshRenderer>().material = zDepthShadowsMaterial;
                    trajectoryGameObject.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                    var splitGatePrefab = Resources.Load<GameObject>("Models/Gate/SplitGate");
                    var finishGatePrefab = Resources.Load<GameObject>("Models/Gate/FinishGate");
                    var barricadePrefab = Resources.Load<GameObject>("Models/Barricade/Barricade");

                    var objectsParent = new GameObject("ARObjects");
                    objectsParent.AddComponent<RouteObjectsController>();
                    objectsParent.transform.parent = route.transform;

                    // Declared outside the loop. A barricade takes the scale from its data; a gate
                    // takes its prefab's scale.
                    var scale = Vector3.one;

                    foreach (var data in arData.Objects)
                    {
                        GameObject obj = null;
                        switch (data.ObjectTypeId)
                        {
                            case ARObjectTypeId.Barricade:
                                obj = Instantiate(barricadePrefab);
                                scale = data.Scale.ToUnityVector();
                                break;
                            case ARObjectTypeId.SplitGate:
                                obj = Instantiate(splitGatePrefab);
                                scale = splitGatePrefab.transform.localScale;
                                break;
                            case ARObjectTypeId.FinishGate:
                                obj = Instantiate(finishGatePrefab);
                                scale = finishGatePrefab.transform.localScale;
                                break;
                        }
                        // Object types other than barricade, split gate and finish gate are
                        // skipped.
                        if (obj == null)
                            continue;
                        obj.transform.parent = objectsParent.transform;
                        var routeObject = obj.AddComponent<RouteObject>();
                        // Each object is anchored to the video frame at its route distance, and it
                        // is posed from the camera at that frame.
                        routeObject.videoFrame = route.GetFrameForDistance(data.Distance);
                        // Only a positive value sets an earlier frame from which the object shows.
                        // For example, an object at frame 1000 with ManualVisibility 150 shows
                        // from frame 850.
                        if (data.ManualVisibility > 0)
                        {
                            routeObject.visibleFromFrame = routeObject.videoFrame - data.ManualVisibility;
                        }

                        var trajectoryOrientation = route.GetTrajectoryOrientation(routeObject.videoFrame);
                        var cameraPosition = Route.GetCameraPosition(routeObject.videoFrame);

                        var positionOffset = data.PositionOffset.ToUnityVector();
                        var rotationOffset = data.RotationOffset.ToUnityVector();

                        // An offset longer than 100 m, or an object with a custom URL, is instead
                        // put on the ground straight below the camera, CameraHeight down. Gates in
                        // that case also get a (-90, 0, 0) Euler rotation.
                        if (positionOffset.magnitude > 100 || !string.IsNullOrEmpty(data.CustomUrl))
                        {
                            positionOffset = Vector3.up * arData.Route.CameraHeight * -1;

                            if (data.ObjectTypeId == ARObjectTypeId.FinishGate || data.ObjectTypeId == ARObjectTypeId.SplitGate)
                            {
                                rotationOffset = Vector3.left * 90;
                            }
                        }

                        // Offsets are given in the trajectory's local frame: the rotation is
                        // composed after the trajectory orientation, and the offset is rotated
                        // into it before being added to the camera position.
                        routeObject.transform.rotation = trajectoryOrientation * Quaternion.Euler(rotationOffset);
                        routeObject.transform.position = cameraPosition + (trajectoryOrientation * positionOffset);
                        routeObject.transform.localScale = scale;
                    }
                }
            }

            uiContainer.ShowLoadingInfoText("initializing UI...");
            yield return null;

            // The map starts visible only for routes without video. Statistics start hidden.
            SetMapActive(!HasVideo);
            SetStatisticsActive(false);
            uiContainer.Initialize();

            zDepthMaterial.SetFloat("_Transparency", 0f);

            uiContainer.ShowLoadingInfoText("initializing route mesh...");
            yield return null;

            // Turns off shadow casting for every mesh under the route. Meshes whose object name
            // starts with RouteMesh# are also rebuilt as a strip under the camera path.
            foreach (var renderer in route.GetComponentsInChildren<MeshRenderer>())
            {
                renderer.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                if (renderer.gameObject.name.StartsWith("RouteMesh#"))
                {
                    renderer.GetComponent<MeshRenderer>().material = zDepthShadowsMaterial;

                    // sharedMesh is changed in place, so every renderer that uses the same mesh
                    // sees the new geometry.
                    var mesh = renderer.gameObject.GetComponent<MeshFilter>().sharedMesh;
                    var uv2 = mesh.uv2;
                    var vertices = mesh.vertices;

                    // Vertices come in pairs, and each pair gets one extra vertex at the end. For
                    // example, 100 vertices grow to 150, and the pair at indices 10 and 11 gets
                    // extra vertex 105.
                    var initialVertexCount = vertices.Length;
                    Array.Resize(ref vertices, initialVertexCount + initialVertexCount / 2);

                    var indices = mesh.GetIndices(0);

                    var initialindexCount = indices.Length;
                    // Room for the new triangles after the original index list. Every pair except
                    // the first writes 6 indices, starting at initialindexCount.
                    Array.Resize(ref indices, initialindexCount * 2);

                    for (var vertexIndex = 0; vertexIndex < initialVertexCount; vertexIndex += 2)
                    {
                        // The pair's frame is read from uv2.y of its first vertex. It goes to a
                        // distance and back to a frame, and the filtered camera position at that
                        // frame is used.
                        var frame = (int)uv2[vertexIndex].y;
                        var distance = Route.GetDistanceForFrame(frame);
                        var frameNew = Route.GetFrameForDistance(distance);

                        var cameraRotation = Route.GetCameraRotation(frameNew);
                        var cameraPosition = Route.GetCameraPosition(frameNew, Route.filteredCameraPositions);

                        // Puts the strip at 96% of the camera height below the camera. With a
                        // height of 1.5 that is 1.44 down.
                        var sinkOffsetScale = 0.96f;

                        // The first vertex lies under the camera, the second 2 scale units to its
                        // right, and the extra vertex 4 scale units to its left, all in the
                        // camera's rotation.
                        vertices[vertexIndex] = cameraPosition + (cameraRotation * ((-Vector3.up * Route.routeYOffset) * sinkOffsetScale));
                        vertices[vertexIndex + 1] = cameraPosition + (cameraRotation * ((Vector3.right * Route.scale * 2) - (Vector3.up * Route.routeYOffset) * sinkOffsetScale));
                        vertices[(vertexIndex / 2) + initialVertexCount] = cameraPosition + (cameraRotation * ((Vector3.left * Route.scale * 4) - (Vector3.up * Route.routeYOffset) * sinkOffsetScale));

                        // Two triangles join the left side of this pair to the previous one. For
                        // vertexIndex 4 they are written at initialindexCount+6 to +11 as (4, 2,
                        // N+1) and (4, N+1, N+2), where N is initialVertexCount.
                        if (vertexIndex > 0)
                        {
                            indices[(initialindexCount) + (vertexIndex / 2 - 1) * 6 + 0] = vertexIndex;
                            indices[(initialindexCount) + (vertexIndex / 2 - 1) * 6 + 1] = vertexIndex - 2;
                            indices[(initialindexCount) + (vertexIndex / 2 - 1) * 6 + 2] = (vertexIndex / 2) + initialVertexCount - 1;

                            indices[(initialindexCount) + (vertexIndex / 2 - 1) * 6 + 3] = vertexIndex;
                            indices[(initialindexCount) + (vertexIndex / 2 - 1) * 6 + 4] = (vertexIndex / 2) + initialVertexCount - 1;
                            indices[(initialindexCount) + (vertexIndex / 2 - 1) * 6 + 5] = (vertexIndex / 2) + initialVertexCount;
                        }
                    }

                    mesh.vertices = vertices.ToArray();
                    mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);

                    mesh.RecalculateBounds();

                    // HACK: remove collider, because recalculated mesh is bigger than original one (we don't need collision anyway).
                    Destroy(renderer.gameObject.GetComponent<MeshCollider>());
                }
            }

            // Set only after the mesh work. Update and LateUpdate do nothing until then.
            Initialized = true;
            Initializing = false;
        }

        /// <summary>
        /// Set standard splits.
        /// </summary>
        public void SetSplits(SplitResult[] splits)
        {
            // Stores the array itself. Each split's results array is replaced by a copy sorted by
            // position, and the last split's distance is forced to the route length so that the
            // finish lines up with the route end.
            this.Splits = splits;

            if (splits != null)
            {
                foreach (var split in splits)
                {
                    split.results = split.results.OrderBy(r => r.position).ToArray();
                }
            }

            if (splits != null && splits.Length > 0)
            {
                splits[splits.Length - 1].distance = Route.Length;
            }
        }

        private void VideoPlayer_frameReady(VideoPlayer source, long frameIdx)
        {
            if (route == null)
                return;

            // Used only as a drift check in UpdateCamera. Frames arriving after the route is
            // cleared are ignored.
            lastRenderedFrame = (int)frameIdx;
        }

        private void VideoPlayer_seekCompleted(VideoPlayer source)
        {
            // Also restarts the speed-change throttle, so the speed logic waits after a seek.
            lastSeekFinished = DateTime.UtcNow;
            lastPlaybackSpeedChange = DateTime.UtcNow;
        }

        private void VideoPlayer_prepareCompleted(VideoPlayer source)
        {
            // Hotfix to make video playing on Macs.
            this.videoPlayer.playbackSpeed = 0.5f;

            // Playback starts at this speed. While the training runs, UpdateVideoPlayback replaces
            // it each frame.
            PlayVideo();
        }

        private void VideoPlayer_ErrorReceived(VideoPlayer source, string message)
        {
            logger.Error($"VideoPlayer error: {message}");

            // On Windows 7, when the URL ends with an HD suffix, a more specific message is shown.
            // Every video error ends in a dialog that quits.
            if (SystemInfo.operatingSystem.ToLower().StartsWith("windows 7"))
            {
                if (routeData.videoUrl.ToLower().EndsWith("_hd.mp4") || routeData.videoUrl.ToLower().EndsWith("_hd_ar.mp4"))
                {
                    uiContainer.ShowErrorDialog(
                        @"Video loading error." + System.Environment.NewLine +
                        @"HD Video quality sometimes not supported on Windows 7. Try use non-HD video quality.",
                        new Action(messagingController.Quit)
                    );
                    return;
                }
            }

            uiContainer.ShowErrorDialog("Video loading error.", new Action(messagingController.Quit));
        }
        
        /// <summary>
        /// Coroutine that tears down everything Initialize built. A call while one is already
        /// running does nothing.
        /// </summary>
        public IEnumerator Destroy()
        {
            if (Destroying)
                yield break;

            // Keeps asking the initialization stages to cancel until they clear Initializing, so
            // that nothing is built after teardown starts.
            while (Initializing)
            {
                Canceling = true;
                yield return null;
            }

            Canceling = false;

            Destroying = true;

            // The additive scene exists only on the bundle path, so it is unloaded only if it is
            // loaded. The route object is destroyed in both branches.
            if (IsAR)
            {
                if (SceneManager.GetSceneByName(RouteSceneName).isLoaded)
                {
                    var unloadSceneOperation = SceneManager.UnloadSceneAsync(RouteSceneName);
                    while(!unloadSceneOperation.isDone)
                    {
                        yield return null;
                    }
                }
                if (route != null)
                {
                    Destroy(route.gameObject);
                }
            }
            else
            {
                if (route != null)
                {
                    Destroy(route.gameObject);
                }
            }

            if (assetBundle != null)
            {
                // Passing true also unloads the objects created from the bundle.
                assetBundle.Unload(true);
                assetBundle = null;
            }

            // Runs after the route and bundle are gone, so their assets can be freed.
            var unloadUnusedAssetsOperation = Resources.UnloadUnusedAssets();
            while (!unloadUnusedAssetsOperation.isDone)
            {
                yield return null;
            }

            // HasVideo and IsAR still read routeData here. That is why routeData is cleared only
            // near the end of Destroy.
            if (HasVideo)
            {
                videoPlayer.Stop();
                videoPlayer.frameReady -= VideoPlayer_frameReady;
                videoPlayer.prepareCompleted -= VideoPlayer_prepareCompleted;
                videoPlayer.seekCompleted -= VideoPlayer_seekCompleted;
                videoPlayer.errorReceived -= VideoPlayer_ErrorReceived;
            }

            videoInterpolator.enabled = false;
            videoInterpolator.videoResolution = Vector2Int.zero;

            if (mapController != null)
                Destroy(mapController.gameObject);

            if (roadSignController != null)
                Destroy(roadSignController.gameObject);

            trainingPagerController.DestroyPages();

            uiContainer.Destroy();
            
            // Removes the ghost, net and virtual riders and their models, after the base reset.
            Reset();

            route = null;
            Splits = null;

            routeData = null;
            arData = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();

            Initialized = false;
            Destroying = false;
        }

        /// <summary>
        /// Removes each ghost, net and virtual rider together with its model.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            RemoveGhostRiders();
            RemoveNetRiders();
            RemoveVirtualRiders();
        }

        protected override void Update()
        {
            if (!Initialized)
                return;
            base.Update();

            // At the finish, a race is finished once, and an online race also records its finish
            // time (the setter writes only once). A non-race ride is paused instead.
            if (MainRider != null && MainRider.IsAtFinish)
            {
                if (RaceMode)
                {
                    if (!Training.IsFinished)
                    {
                        if (OnlineRace)
                        {
                            OnlineRaceFinishTime = OnlineRaceTime;
                        }
                        FinishRide();
                    }
                }
                else if (!Training.IsPaused)
                {
                    PauseRide();
                }
            }


            if (HasVideo)
            {
                // prevVideoFrame keeps the previous frame before VideoFrame is recomputed from the
                // clock.
                prevVideoFrame = VideoFrame;
                VideoFrame = VideoTime * route.VideoFps;
                UpdateVideo();
            }

            if (IsAR)
            {
                UpdateCamera();

                if (MainRider != null)
                {
                    // The main rider's model shows only when the camera follows from behind (Near
                    // or Far) and the video is visible.
                    var mainRiderActive = GetCameraFollowDistance(settingsController.Settings.CameraDistance) > 0 && this.IsVideoActive;
                    realRiderControllers[MainRider.ID].gameObject.SetActive(mainRiderActive);
                }

                UpdateGhostRiders();

                // Rider windows, lane layout and visibility are measured from the route distance
                // at the camera frame, not from the main rider.
                var cameraDistance = route.GetDistanceForFrame(CameraFrame);
                DetectRidersCollisions(cameraDistance);
                CheckRidersGameObjectsEnable(cameraDistance);

                // Raycasts for titles run at most every 2 seconds. DetectRiderTitlesCollisions
                // stamps the time itself.
                if (DateTime.UtcNow.Subtract(lastDetectRiderTitlesCollisions).TotalSeconds > 2)
                {
                    DetectRiderTitlesCollisions();
                }
            }

            // Resistance and playback run for every route type, AR or not.
            UpdateResistance();
            UpdateVideoPlayback();
        }

        protected override void LateUpdate()
        {
            if (!Initialized)
                return;

            base.LateUpdate();
        }

        /// <summary>
        /// When the app runs in the background, only resistance messages are kept up.
        /// </summary>
        protected override void UpdateOnBackground()
        {
            base.UpdateOnBackground();
            UpdateResistance();
        }

        private float prevVideoFrame;

        double updateCameraTimestamp;

        private void UpdateCamera()
        {
            double now = UnixTimestamp.Now;

            // If the clock-based frame is more than 10 frames off the last rendered one, the
            // camera follows the rendered frame. For example, 120 against 105 becomes 105.
            if (Math.Abs(VideoFrame - lastRenderedFrame) > 10)
            {
                VideoFrame = lastRenderedFrame;
            }

            // Both the transform and the projection of the main camera come from the route's data
            // at the camera frame.
            route.SetCameraTransform(CameraFrame, Camera.main.transform);
            route.SetCameraProjection(CameraFrame, Camera.main, false);

            updateCameraTimestamp = now;
        }

        private void UpdateVideo()
        {
            // Keeps the video surface 0.1 units beyond the main camera's near clip plane.
            videoInterpolator.transform.localPosition = new Vector3(0, 0, Camera.main.nearClipPlane + 0.1f);

            if (!this.videoInterpolator.Initialized)
                return;
            
            // Smoothing is on only when the setting is on, the route data allows optical flow and
            // playback is slower than 1x.
            var enableSmooth = settingsController.Settings.videoSmooth && routeData.useOpticalFlow && VideoPlaybackSpeed < 1;

            videoInterpolator.Interpolate = enableSmooth;
        }

        /// <summary>
        /// While running, the slope is sent when at least MinSendSlopeInterval has passed since the
        /// last set_slope. While paused, a fixed power is sent with the same kind of throttle.
        /// </summary>
        private void UpdateResistance()
        {
            if (this.Training.IsRunning == true)
            {
                if (messagingController.IntervalFromLastMessageSend("set_slope") >= MinSendSlopeInterval)
                {
                    SendSlope();
                }
            }

            if (this.Training.IsPaused == true)
            {
                if (messagingController.IntervalFromLastMessageSend("set_power") >= MinSendPowerInterval)
                {
                    SendPower(PausePowerResistance);
                }
            }
        }

        /// <summary>
        /// The video plays only when there is video, it is visible and the training runs. Otherwise
        /// it is paused on every frame.
        /// </summary>
        private void UpdateVideoPlayback()
        {
            if (HasVideo && IsVideoActive && this.Training.IsRunning)
            {
                UpdateVideoPlaybackSpeed();

                if (videoPlaybackSpeed > 0)
                {
                    videoPlayer.playbackSpeed = videoPlaybackSpeed;
                    PlayVideo();
                }
                else
                {
                    PauseVideo();
                    logger.Debug($"Video paused - playback speed was set to 0");
                }
            }
            else
            {
                PauseVideo();
            }
        }

        /// <summary>
        /// Shows or hides every rider model and the road signs along with the video. Does nothing
        /// for routes without video.
        /// </summary>
        public void SetVideoActive(bool active)
        {
            if (!HasVideo)
                return;
            
            IsVideoActive = active;

            foreach (var riderController in GetAllRiderControllers().Values)
            {
                riderController.gameObject.SetActive(active);
            }

            if (roadSignController != null)
            {
                roadSignController.SetActive(active);
            }
        }

        /// <summary>
        /// The map and its camera are created on the first activation. Deactivating before then
        /// does nothing.
        /// </summary>
        public void SetMapActive(bool active)
        {
            if (mapController == null & active)
            {
                var mapGameObject = Instantiate(mapPrefab, this.transform);
                mapGameObject.name = "Map";

                var cameraGameObject = Instantiate(mapCameraPrefab, mapGameObject.transform);
                cameraGameObject.name = "MapCamera";

                var camera = cameraGameObject.GetComponent<Camera>();

                mapController = mapGameObject.GetComponent<MapController>();
                mapController.Initialize(this, camera);
            }

            if (mapController != null)
            {
                mapController.SetActive(active);
            }
        }

        /// <summary>
        /// The statistics script is looked up and initialized on the first activation. Nothing
        /// happens if the pager has no statistics page.
        /// </summary>
        public void SetStatisticsActive(bool active)
        {
            IsStatisticsActive = active;

            var statisticsPageGameObject = trainingPagerController.GetStatisticsPageGameObject();
            if (statisticsPageGameObject == null)
                return;

            statisticsPageGameObject.SetActive(active);

            if (statisticsScript == null & active)
            {
                statisticsScript = statisticsPageGameObject.GetComponent<StatisticsScript>();
                statisticsScript.Initialize(this, settingsController.Settings.UnitSystem);
            }
        }

        /// <summary>
        /// Net, ghost and virtual riders are updated here under backgroundLock, one lock per rider.
        /// Real riders go through the base class.
        /// </summary>
        protected override void UpdateRiders()
        {
            base.UpdateRiders();

            foreach (var rider in netRiders.Values)
            {
                lock (backgroundLock)
                {
                    rider.Update();
                    rider.LateUpdate();
                }
            }

            foreach (var rider in ghostRiders.Values)
            {
                lock (backgroundLock)
                {
                    rider.Update();
                    rider.LateUpdate();
                }
            }

            foreach (var rider in virtualRiders.Values)
            {
                lock (backgroundLock)
                {
                    rider.Update();
                    rider.LateUpdate();
                }
            }
        }

        

        /// <summary>
        /// Shows only models from 10 m behind to 500 m ahead of the camera, sorted by distance, up
        /// to a cap set by graphics quality. Models of other riders outside that window are hidden.
        /// A negative time difference, for example after a clock change, does not block the check.
        /// </summary>
        private void CheckRidersGameObjectsEnable(float cameraDistance)
        {
            if (!IsVideoActive)
            {
                return;
            }

            var now = DateTime.UtcNow;
            var timeDiff = now.Subtract(lastRiderGameObjectEnableCheck).TotalSeconds;
            if (timeDiff >= 0 && timeDiff <= 0.3f)
                return;

            lastRiderGameObjectEnableCheck = now;

            var controllers = GetAllRiderControllers().Values.Where(x => x.Rider != MainRider);

            var aheadControllers = new List<RouteRiderController>();
            foreach (var controller in controllers)
            {
                if (controller.Rider.RouteDistance > (cameraDistance - 10) &&
                    controller.Rider.RouteDistance < (cameraDistance + 500))
                {
                    aheadControllers.Add(controller);
                }
                else
                {
                    controller.gameObject.SetActive(false);
                }
            }

            aheadControllers.Sort((a, b) => a.Rider.RouteDistance.CompareTo(b.Rider.RouteDistance));

            // The cap is 50 by default, 30 at quality level 1 and 15 at level 0. With 40 riders in
            // the window at level 1, the 30 with the smallest distances show.
            var maxRidersPerformanceProfile = 50;
            if (settingsController.Settings.graphicsQualityLevel == 1)
            {
                maxRidersPerformanceProfile = 30;
            }
            else if (settingsController.Settings.graphicsQualityLevel == 0)
            {
                maxRidersPerformanceProfile = 15;
            }

            for (int i = 0; i < aheadControllers.Count; i++)
            {
                aheadControllers[i].gameObject.SetActive(i < maxRidersPerformanceProfile);
            }
        }

        private void DetectRidersCollisions(float cameraDistance)
        {
            // Considers riders from 50 m behind to 200 m ahead of the camera that have not
            // finished.
            var controllers = new List<RouteRiderController>(
                GetAllRiderControllers().Values
                .Where(x => x.Rider.RouteDistance > cameraDistance - 50 &&
                            x.Rider.RouteDistance < cameraDistance + 200 &&
                            x.Rider.IsAtFinish == false));

            // Sorted by lane, then by distance with the furthest first. Each controller is then
            // checked only against those sorted before it.
            controllers.Sort((r1, r2) =>
            {
                int compare = r1.Lane.CompareTo(r2.Lane);
                if (compare == 0)
                {
                    compare = r2.Rider.RouteDistance.CompareTo(r1.Rider.RouteDistance);
                }
                return compare;
            });

            float maxLane = 0;
            for (int i = 0; i < controllers.Count; i++)
            {
                var controller = controllers[i];

                float destinationLane = 0;
                for (int j = i - 1; j >= 0; j--)
                {
                    var otherController = controllers[j];

                    // A positive collision parameter means the rider must move to at least that
                    // many lanes beyond the other rider. The highest such lane wins.
                    var laneShift = controller.GetCollisionParameter(otherController);
                    if (laneShift > 0)
                    {
                        destinationLane = Mathf.Max(otherController.Lane + laneShift, destinationLane);
                    }
                }

                // The lane speed changes by 5 per second toward the target and is clamped to the
                // larger of 1 and the remaining lane gap. At the target it decays back to zero.
                var maxLaneShift = Math.Max(1, Math.Abs(destinationLane - controller.Lane));
                if (destinationLane > controller.Lane)
                {
                    controller.LaneChangeVector = Mathf.Clamp(controller.LaneChangeVector + (Time.deltaTime * 5), -maxLaneShift, maxLaneShift);
                }
                else if (destinationLane < controller.Lane)
                {
                    controller.LaneChangeVector = Mathf.Clamp(controller.LaneChangeVector - (Time.deltaTime * 5), -maxLaneShift, maxLaneShift);
                }
                else if (controller.LaneChangeVector > 0)
                {
                    controller.LaneChangeVector = Mathf.Clamp(controller.LaneChangeVector - (Time.deltaTime * 5), 0, maxLaneShift);
                }
                else if (controller.LaneChangeVector < 0)
                {
                    controller.LaneChangeVector = Mathf.Clamp(controller.LaneChangeVector + (Time.deltaTime * 5), -maxLaneShift, 0);
                }


                // Clamped between the current lane and the target so it never overshoots. For
                // example, lane 0, target 1.2, speed 0.1 and a 0.02 s frame give lane 0.002.
                controller.Lane = Mathf.Clamp(controller.Lane + controller.LaneChangeVector * Time.deltaTime,
                        Math.Min(controller.Lane, destinationLane), Math.Max(controller.Lane, destinationLane));
                maxLane = Mathf.Max(controller.Lane, maxLane);
            }

            float laneWidth = DefaultLaneWidth;
            if (maxLane != 0)
            {
                // Lanes narrow once more than 5 are used. A highest lane of 10 gives 0.7 × 0.5 =
                // 0.35.
                laneWidth *= Mathf.Min(5f / maxLane, 1);
            }

            for (int i = 0; i < controllers.Count; i++)
            {
                controllers[i].LaneWidth = laneWidth;
            }


            for (int i = 0; i < controllers.Count; i++)
            {
                var controller = controllers[i];

                var cameraDist = Math.Abs(controller.Rider.RouteDistance - cameraDistance);
                var visibleDist = 10f;
                var laneCameraChanges = 2f;
                // Falls off linearly from 2 at the camera to 0 at 10 m away. A rider 5 m away gets
                // 1.
                controller.LaneCamera = Math.Max(laneCameraChanges / visibleDist * (visibleDist - cameraDist), 0);
            }
        }

        /// <summary>
        /// A name shows only if it is inside the viewport, in front of the camera, and the first
        /// hit of a ray from the camera on the title layer is that name. The main rider's name is
        /// shown only when the camera follows from behind.
        /// </summary>
        private void DetectRiderTitlesCollisions()
        {
            var controllers = GetAllRiderControllers().Values;

            foreach (var controller in controllers)
            {
                if (controller.nameGameObject == null)
                    continue;

                bool show = false;

                var nameWorldPosition = controller.nameGameObject.transform.position;
                var nameScreenPosition = Camera.main.WorldToViewportPoint(nameWorldPosition);
                var isOnScreen = nameScreenPosition.x > 0 && nameScreenPosition.x < 1 &&
                                    nameScreenPosition.y > 0 && nameScreenPosition.y < 1 &&
                                    nameScreenPosition.z > 0;

                var cameraFollowDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);
                if (isOnScreen)
                {
                    if (MainRider != controller.Rider || cameraFollowDistance != 0)
                    {
                        var cameraPosition = Camera.main.transform.position;
                        var ray = new Ray(cameraPosition, (nameWorldPosition - cameraPosition));

                        // Rays reach 501 m scaled by the route scale.
                        var maxDist = 501f * route.scale;
                        if (Physics.Raycast(ray, out RaycastHit hit, maxDist, controller.titleLayerMask))
                        {
                            show = hit.transform == controller.nameGameObject.transform;
                        }
                    }
                }

                controller.showTitle = show;
            }

            lastDetectRiderTitlesCollisions = DateTime.UtcNow;
        }

        /// <summary>
        /// Percentage that scales uphill slopes in SendSlope outside race mode. It is set to 100 on
        /// initialization.
        /// </summary>
        public float RealityLevel { get; set; } = 100;

        /// <summary>
        /// Steers playback so the camera frame stays at the rider's distance minus the follow
        /// distance. Large gaps seek; small gaps are closed through speed, using a one-second
        /// look-ahead.
        /// </summary>
        private void UpdateVideoPlaybackSpeed()
        {
            var rider = MainRider;
            if (rider == null)
                return;

            var riderFrame = route.GetFrameForDistance(rider.RouteDistance);

            var cameraFollowDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);

            // Camera points to this distance.
            var desiredCameraDistance = Math.Max(0, rider.RouteDistance - cameraFollowDistance);
            // Far gives 40 − 22 = 18 and Me gives 40. This margin is compared with frames in the
            // camera-ahead check below.
            var maxCameraDistanceError = MaxCameraDistanceError - (cameraFollowDistance * 2);

            // THIS IS NOT REGULAR CASE
            // When main rider moves back or when training continue from pause
            if (CameraFrame > riderFrame + maxCameraDistanceError)
            {
                SkipVideoToDistance(desiredCameraDistance);
                return;
            }

            var cameraDistance = route.GetDistanceForFrame(CameraFrame);
            var distanceDiff = desiredCameraDistance - cameraDistance;

            // When distance between rider and camera is to big - skip video to match distances (slow motion skip).
            if (Math.Abs(distanceDiff) > MaxCameraDistanceError)
            {
                SkipVideoToDistance(desiredCameraDistance);
                return;
            }

            var now = DateTime.UtcNow;
            var timeDiff = now.Subtract(lastPlaybackSpeedChange).TotalSeconds;
            // A negative time difference does not block the change.
            if (timeDiff >= 0 && timeDiff < MinVideoPlaybackChangeInterval)
                return;

            var checkTime = 1f; // approximately check next time after change

            var riderDistance = rider.Speed * checkTime;

            float desiredDistance = desiredCameraDistance + riderDistance;
            float nextCameraFrame = CameraFrame + checkTime * videoPlaybackSpeed * route.VideoFps;
            float nextCameraDistance = route.GetDistanceForFrame(nextCameraFrame);

            // The speed is recomputed only when keeping the current speed for a second would widen
            // the gap.
            if (Math.Abs(desiredDistance - nextCameraDistance) > Math.Abs(distanceDiff))
            {
                float riderNextRouteFrame = route.GetFrameForDistance(rider.RouteDistance + riderDistance);
                var averageVideoSpeed = route.AverageVideoSpeed(riderFrame, riderNextRouteFrame);

                // The base speed matches the rider's speed to the video's average speed over the
                // next second of riding. For example, 10 m/s against 8 m/s gives 1.25. An average
                // of 0 gives 0.
                float playbackSpeed = averageVideoSpeed != 0 ? rider.Speed / averageVideoSpeed : 0;

                var videoFrame = route.GetFrameForDistance(desiredCameraDistance);
                var frameDiff = videoFrame - CameraFrame;

                // Closes half the frame gap per second. For example, 30 frames behind at 29.97 fps
                // adds about 0.5.
                playbackSpeed += (frameDiff / 2) / route.VideoFps;

                var maxPlaybackSpeed = MaxPlaybackSpeed;
                maxPlaybackSpeed += settingsController.Settings.graphicsQualityLevel / 2f;

                playbackSpeed = Mathf.Clamp(playbackSpeed, 0, maxPlaybackSpeed);

                // The timestamp moves only on a real change, so the throttle is not restarted
                // without need.
                if (playbackSpeed != videoPlaybackSpeed)
                {
                    videoPlaybackSpeed = playbackSpeed;
                    lastPlaybackSpeedChange = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Skip timewise to specified frame.
        /// </summary>
        /// <param name="frame">Frame number.</param>
        public void SkipVideoToFrame(long frame)
        {
            // Seeks are dropped for MinVideoSkipInterval seconds after the last completed seek.
            // Until a first seek completes, lastSeekFinished is far in the past, so seeking is
            // allowed.
            var d = DateTime.UtcNow.Subtract(lastSeekFinished);
            if (d.TotalSeconds >= 0 && d.TotalSeconds < MinVideoSkipInterval)
                return;

            // Frame to seconds at the route frame rate. For example, frame 2997 at 29.97 fps is
            // 100 s.
            videoPlayer.time = (double)frame / route.VideoFps;
        }

        /// <summary>
        /// Skip timewise to specified distance.
        /// </summary>
        /// <param name="distance">Distance in meters.</param>
        public void SkipVideoToDistance(float distance)
        {
            float frame = route.GetFrameForDistance(distance);

            // The fractional frame is truncated before seeking.
            SkipVideoToFrame((int)frame);
        }

        public override void StartRide()
        {
            base.StartRide();
        }

        public override void PauseRide()
        {
            // Races cannot be paused, whether the pause comes from the UI, auto-pause or the
            // finish line.
            if (RaceMode)
                return;
            base.PauseRide();
        }

        public override void ResumeRide()
        {
            base.ResumeRide();
        }

        public override void FinishRide()
        {
            base.FinishRide();
        }

        /// <summary>
        /// Moves real and virtual riders back to the start and removes the ghosts, which
        /// UpdateGhostRiders recreates once they apply again. Then resumes.
        /// </summary>
        public void RestartTraining()
        {
            foreach (var rider in realRiders.Values)
            {
                rider.BackToStart();
            }

            foreach (var rider in virtualRiders.Values)
            {
                rider.BackToStart();
            }

            RemoveGhostRiders();

            ResumeRide();
        }

        #region Riders

        public override bool AddRealRider(RouteRealRider rider)
        {
            // The rider gets the training and route before the base adds it. A model is created
            // only if the base accepts the rider.
            rider.Initialize(this.Training, route);

            var result = base.AddRealRider(rider);
            if (result)
            {
                // The main rider keeps its own color. Other riders get the least-used rider color.
                rider.Color = rider == MainRider ? MainRiderColor : GetNextRiderColor();

                if (IsAR)
                {
                    var riderPrefab = rider.Sex == Sex.Male ? malePrefab : femalePrefab;
                    var riderGameObject = Instantiate(riderPrefab, transform);
                    riderGameObject.SetActive(this.IsVideoActive);
                    var riderController = riderGameObject.GetComponent<RouteRiderController>();
                    riderController.Rider = rider;
                    riderController.Lane = 0;
                    riderController.LaneWidth = DefaultLaneWidth;
                    realRiderControllers.Add(rider.ID, riderController);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the rider in the base, then its model if there is one.
        /// </summary>
        public override void RemoveRealRider(int ID)
        {
            base.RemoveRealRider(ID);

            if (realRiderControllers.TryGetValue(ID, out var riderController))
            {
                Destroy(riderController.gameObject);
                realRiderControllers.Remove(ID);
            }
        }

        public bool AddNetRider(RouteNetRider rider)
        {
            // A second rider with the same user id is rejected.
            if (GetNetRiderByUserID(rider.UserID) != null)
            {
                return false;
            }

            rider.ID = GenerateRiderId();
            rider.Color = GetNextRiderColor();

            netRiders.Add(rider.ID, rider);

            rider.Initialize(this.Training, route);

            // AR only.
            if (IsAR)
            {

                var riderPrefab = rider.Sex == Sex.Male ? malePrefab : femalePrefab;
                var riderGameObject = Instantiate(riderPrefab, transform);
                riderGameObject.SetActive(IsVideoActive);
                var riderController = riderGameObject.GetComponent<RouteRiderController>();
                riderController.Rider = rider;
                riderController.Lane = 0;
                riderController.LaneWidth = DefaultLaneWidth;
                netRiderControllers.Add(rider.ID, riderController);
            }

            return true;
        }

        public void RemoveNetRider(int ID)
        {
            var rider = GetNetRider(ID);
            if (rider != null)
            {
                rider.Dispose();
                netRiders.Remove(ID);
            }

            if (netRiderControllers.TryGetValue(ID, out var riderController))
            {
                Destroy(riderController.gameObject);
                netRiderControllers.Remove(ID);
            }
        }

        public void RemoveNetRiderByUserID(int userID)
        {
            var rider = GetNetRiderByUserID(userID);
            if (rider != null)
            {
                RemoveNetRider(rider.ID);
            }
        }

        public virtual void RemoveNetRiders()
        {
            // The keys are copied first because RemoveNetRider changes the dictionary during the
            // loop.
            var riderIdKeys = new List<int>(netRiders.Keys);
            foreach (var riderId in riderIdKeys)
            {
                RemoveNetRider(riderId);
            }
        }

        public RouteNetRider GetNetRider(int ID)
        {
            netRiders.TryGetValue(ID, out var rider);
            return rider;
        }

        public RouteNetRider GetNetRiderByUserID(int userID)
        {
            foreach (var rider in netRiders.Values)
            {
                if (rider.UserID == userID)
                {
                    return rider;
                }
            }
            return null;
        }

        public Dictionary<int, RouteNetRider> NetRiders
        {
            get
            {
                return netRiders;
            }
        }

        /// <summary>
        /// Unlike net riders, virtual riders are not checked for duplicates, and each call adds a
        /// new entry.
        /// </summary>
        public bool AddVirtualRider(VirtualRider rider)
        {
            rider.ID = GenerateRiderId();
            rider.Color = GetNextRiderColor();

            virtualRiders.Add(rider.ID, rider);

            rider.Initialize(this.Training, route);

            // AR only.
            if (IsAR)
            {

                var riderPrefab = rider.Sex == Sex.Male ? malePrefab : femalePrefab;
                var riderGameObject = Instantiate(riderPrefab, transform);
                riderGameObject.SetActive(IsVideoActive);
                var riderController = riderGameObject.GetComponent<RouteRiderController>();
                riderController.Rider = rider;
                riderController.Lane = 0;
                riderController.LaneWidth = DefaultLaneWidth;
                virtualRiderControllers.Add(rider.ID, riderController);
            }

            return true;
        }

        public void RemoveVirtualRider(int ID)
        {
            var rider = GetVirtualRider(ID);
            if (rider != null)
            {
                rider.Dispose();
                virtualRiders.Remove(ID);
            }

            if (virtualRiderControllers.TryGetValue(ID, out var riderController))
            {
                Destroy(riderController.gameObject);
                virtualRiderControllers.Remove(ID);
            }
        }

        public virtual void RemoveVirtualRiders()
        {
            var riderIdKeys = new List<int>(virtualRiders.Keys);
            foreach (var riderId in riderIdKeys)
            {
                RemoveVirtualRider(riderId);
            }
        }

        public VirtualRider GetVirtualRider(int ID)
        {
            virtualRiders.TryGetValue(ID, out var rider);
            return rider;
        }

        public Dictionary<int, VirtualRider> VirtualRiders
        {
            get
            {
                return virtualRiders;
            }
        }

        /// <summary>
        /// Ghost ids are included here. GetAllRouteRiders leaves ghosts out unless asked.
        /// </summary>
        public override List<int> GetAllRidersIds()
        {
            var idsList = new List<int>();
            idsList.AddRange(RealRiders.Keys);
            idsList.AddRange(NetRiders.Keys);
            idsList.AddRange(VirtualRiders.Keys);
            idsList.AddRange(GhostRiders.Keys);
            return idsList;
        }

        public List<IRouteRider> GetAllRouteRiders(bool addGhosts = false)
        {
            var list = new List<IRouteRider>();
            list.AddRange(RealRiders.Values);
            list.AddRange(NetRiders.Values);
            list.AddRange(VirtualRiders.Values);
            if (addGhosts)
            {
                list.AddRange(GhostRiders.Values);
            }
            return list;
        }

        /// <summary>
        /// Returns Dictionary of all riders with riders set to be owned by Real, Net, Virtual (and optionaly Ghost).
        /// </summary>
        public Dictionary<int, IRouteRider> GetAllRiders(bool addGhosts = true)
        {
            var dictionary = new Dictionary<int, IRouteRider>();
            foreach (var item in realRiders.Values)
            {
                dictionary.Add(item.ID, item);
            }
            foreach (var item in netRiders.Values)
            {
                dictionary.Add(item.ID, item);
            }
            foreach (var item in virtualRiders.Values)
            {
                dictionary.Add(item.ID, item);
            }
            if (addGhosts)
            {
                foreach (var item in ghostRiders.Values)
                {
                    dictionary.Add(item.ID, item);
                }
            }
            return dictionary;
        }

        #endregion

        #region Riders controllers

        /// <summary>
        /// Only AR routes create controllers, so on other routes this dictionary stays empty. It is
        /// rebuilt on each call.
        /// </summary>
        private Dictionary<int, RouteRiderController> GetAllRiderControllers()
        {
            var dictionary = new Dictionary<int, RouteRiderController>();
            foreach (var item in realRiderControllers.Values)
            {
                dictionary.Add(item.Rider.ID, item);
            }
            foreach (var item in netRiderControllers.Values)
            {
                dictionary.Add(item.Rider.ID, item);
            }
            foreach (var item in virtualRiderControllers.Values)
            {
                dictionary.Add(item.Rider.ID, item);
            }
            foreach (var item in ghostRiderControllers.Values)
            {
                dictionary.Add(item.Rider.ID, item);
            }
            return dictionary;
        }

        private Dictionary<int, RouteRiderController> realRiderControllers = new Dictionary<int, RouteRiderController>();
        private Dictionary<int, RouteNetRider> netRiders = new Dictionary<int, RouteNetRider>();
        private Dictionary<int, RouteRiderController> netRiderControllers = new Dictionary<int, RouteRiderController>();
        private Dictionary<int, GhostRider> ghostRiders = new Dictionary<int, GhostRider>();
        private Dictionary<int, RouteRiderController> ghostRiderControllers = new Dictionary<int, RouteRiderController>();
        private Dictionary<int, VirtualRider> virtualRiders = new Dictionary<int, VirtualRider>();
        private Dictionary<int, RouteRiderController> virtualRiderControllers = new Dictionary<int, RouteRiderController>();

        #endregion

        #region Ghosts

        /// <summary>
        /// A ghost copies the main rider's rider and bike weight. It needs MainRider to be set.
        /// </summary>
        private GhostRider AddGhostRider()
        {
            var rider = new GhostRider()
            {
                ID = GenerateRiderId(),
                Name = "Ghost",
                Weight = MainRider.Weight,
                BikeWeight = MainRider.BikeWeight,
            };
            ghostRiders.Add(rider.ID, rider);

            rider.Initialize(this.Training, route);

            // AR only.
            if (IsAR)
            {
                var riderGameObject = Instantiate(ghostPrefab, transform);
                riderGameObject.SetActive(IsVideoActive);
                var riderController = riderGameObject.GetComponent<RouteRiderController>();
                riderController.Rider = rider;
                riderController.Lane = 0;
                riderController.LaneWidth = DefaultLaneWidth;
                ghostRiderControllers.Add(rider.ID, riderController);
            }

            return rider;
        }

        private void RemoveGhostRider(int ID)
        {
            var rider = GetGhostRider(ID);
            if (rider != null)
            {
                rider.Dispose();
                ghostRiders.Remove(ID);
            }

            if (ghostRiderControllers.TryGetValue(ID, out var riderController))
            {
                Destroy(riderController.gameObject);
                ghostRiderControllers.Remove(ID);
            }
        }

        private GhostRider GetGhostRider(int ID)
        {
            ghostRiders.TryGetValue(ID, out var rider);
            return rider;
        }

        public Dictionary<int, GhostRider> GhostRiders
        {
            get
            {
                return ghostRiders;
            }
        }

        private void RemoveGhostRiders()
        {
            var riderIdKeys = new List<int>(ghostRiders.Keys);
            foreach (var riderId in riderIdKeys)
            {
                RemoveGhostRider(riderId);
            }
        }

        /// <summary>
        /// Runs only on AR frames. Keeps two ghosts around the main rider between 100 m from the
        /// start and 100 m before the end. When an overtake is seen, the passed ghost jumps ahead,
        /// or the overtaking one drops behind, and the power targets are recomputed.
        /// </summary>
        private void UpdateGhostRiders()
        {
            // Test ghost rider implementation.

            if (!showGhostRiders)
            {
                RemoveGhostRiders();
                return;
            }

            if (MainRider == null)
            {
                RemoveGhostRiders();
                return;
            }

            const float ghostRidersOffset = 100;

            if (MainRider.RouteDistance + ghostRidersOffset > route.Length)
            {
                RemoveGhostRiders();
                return;
            }

            if (MainRider.RouteDistance < ghostRidersOffset)
            {
                return;
            }

            var samples = MainRider.GetSamples(Trainings.Samples.SampleType.Power);
            if (samples == null)
                return;

            GhostRider ghostRider1, ghostRider2;

            if (ghostRiders.Count == 0)
            {
                var riderNear = AddGhostRider();
                var riderFar = AddGhostRider();

                // On creation, one ghost starts 75 m ahead and one 25 m behind. Both get the
                // rider's average power over the last 20 seconds of training time.
                riderNear.RouteDistance = MainRider.RouteDistance + 75;
                riderFar.RouteDistance = MainRider.RouteDistance - 25;

                var d = this.Training.TotalTime;
                var avg = (float)samples.Average(d - 20, d);
                riderNear.SetCurrentSample(new Trainings.Samples.Sample(Trainings.Samples.SampleType.Power, avg, VTTimestamp.Now));
                riderFar.SetCurrentSample(new Trainings.Samples.Sample(Trainings.Samples.SampleType.Power, avg, VTTimestamp.Now));

                targetGhostPower1 = avg;
                targetGhostPower2 = avg;

                return;
            }

            var ghosts = new List<GhostRider>(GhostRiders.Values);
            // Sorted by distance with the furthest first, so index 0 is the ghost ahead.
            ghosts.Sort((g1, g2) => g2.RouteDistance.CompareTo(g1.RouteDistance));

            ghostRider1 = ghosts[0]; // near main rider (ahead)
            ghostRider2 = ghosts[1]; // far from main rider (behind)

            int overtakeLogic = 0;
            // When the rider passes the front ghost, the rear ghost is moved 100 m ahead of it and
            // the two swap roles. When the rider falls behind the rear ghost, the mirror case
            // applies.
            if (MainRider.RouteDistance > ghostRider1.RouteDistance)
            {
                overtakeLogic = +1;
                ghostRider2.RouteDistance = ghostRider1.RouteDistance + ghostRidersOffset;

                var temp = ghostRider1;
                ghostRider1 = ghostRider2;
                ghostRider2 = temp;
            }
            else if (MainRider.RouteDistance < ghostRider2.RouteDistance)
            {
                overtakeLogic = -1;
                ghostRider1.RouteDistance = ghostRider2.RouteDistance - ghostRidersOffset;

                var temp = ghostRider1;
                ghostRider1 = ghostRider2;
                ghostRider2 = temp;
            }

            var d2 = DateTime.UtcNow.Subtract(lastTargetGhostPowerUpdate).TotalSeconds;
            if (overtakeLogic != 0 && d2 > 5)
            {
                var currentPower1 = (float)ghostRider1.GetCurrentValue(Trainings.Samples.SampleType.Power, out bool ghost1HasCurrentSample);
                if (!ghost1HasCurrentSample)
                {
                    currentPower1 = 0;
                }

                var d = this.Training.TotalTime;
                var averagePower = (float)samples.Average(d - 20, d);
                // Halfway between the ghost's current power and the recent average, plus 5 W in
                // the overtake direction. For example, 200 and 220 with +1 give 215, never below
                // 0.
                float value = Mathf.Lerp(currentPower1, averagePower, 0.5f) + 5 * overtakeLogic;
                value = Mathf.Max(0, value);

                if (overtakeLogic > 0)
                {
                    targetGhostPower1 = value;
                    targetGhostPower2 = currentPower1;
                }
                else
                {
                    targetGhostPower1 = currentPower1;
                    targetGhostPower2 = value;
                }

                lastTargetGhostPowerUpdate = DateTime.UtcNow;
            }

            var d3 = DateTime.UtcNow.Subtract(lastGhostPowerUpdate).TotalSeconds;
            if (d3 > 1)
            {
                // Both ghosts get the same power each second. It is taken from VTMath.Lerp over
                // the two ghosts' distances and target powers at the main rider's distance.
                var power = VTMath.Lerp(ghostRider2.RouteDistance, targetGhostPower2, ghostRider1.RouteDistance, targetGhostPower1, MainRider.RouteDistance);
                ghostRider1.SetCurrentSample(new Trainings.Samples.Sample(Trainings.Samples.SampleType.Power, power, VTTimestamp.Now));
                ghostRider2.SetCurrentSample(new Trainings.Samples.Sample(Trainings.Samples.SampleType.Power, power, VTTimestamp.Now));

                lastGhostPowerUpdate = DateTime.UtcNow;
            }
        }

        #endregion

        /// <summary>
        /// Starts from the base activity and sets the training type. Finish times are replaced when
        /// the rider finished: online races use the recorded race time, and offline races use the
        /// timer total.
        /// </summary>
        protected override Activity CreateActivity(int riderId)
        {
            var rider = GetRealRider(riderId);

            var activity = base.CreateActivity(riderId);

            if (OnlineRace)
            {
                activity.trainingType = TrainingType.OnlineRace;
                activity.onlineRaceId = routeData.onlineRaceId;
                if (rider.IsAtFinish && OnlineRaceFinishTime > 0)
                {
                    activity.totalTime = OnlineRaceFinishTime;
                    activity.movingTime = OnlineRaceFinishTime;
                }
            }
            else
            {
                activity.trainingType = TrainingType.Route;
                activity.onlineRaceId = 0;
            }

            if (RaceMode && !OnlineRace && rider.IsAtFinish)
            {
                activity.totalTime = Training.Timer.Total;
                activity.movingTime = Training.Timer.Total;
            }

            activity.name = Route.title;
            activity.routeId = Route.ID;

            // An activity counts as a race only if the rider reached the finish in race mode.
            activity.race = RaceMode && rider.IsAtFinish;
            activity.climb = rider.Climb;

            return activity;
        }
        /// <summary>
        /// Sends one slope per real rider at that rider's own distance. Outside races, uphill
        /// slopes are scaled by RealityLevel: 6% at level 50 becomes 3%. Downhill slopes are not
        /// scaled.
        /// </summary>
        private void SendSlope()
        {
            foreach (var rider in realRiders.Values)
            {
                var slope = route.GetSlope(rider.RouteDistance);

                if (!RaceMode)
                {
                    if (slope > 0)
                    {
                        slope *= this.RealityLevel * 0.01f;
                    }
                    rider.RealityLevel = this.RealityLevel;
                }

                slope = (float)Assets.Scripts.Riders.RiderMath.FlattenSlope(slope);
                var data = new SetSlopeData { ID = rider.UserID, slope = slope };
                messagingController.Send("set_slope", JsonUtility.ToJson(data));
            }
        }

        /// <summary>
        /// Sends the same power target to each real rider. Used while paused.
        /// </summary>
        private void SendPower(float power)
        {
            foreach (var rider in realRiders.Values)
            {
                var data = new SetPowerData { ID = rider.UserID, power = power };
                messagingController.Send("set_power", JsonUtility.ToJson(data));
            }
        }

        /// <summary>
        /// Counts how often each palette color is used by all riders, ghosts included, and returns
        /// the least used. On a tie the earliest color wins.
        /// </summary>
        private Color GetNextRiderColor()
        {
            int[] riderColorCounter = new int[UI.VTColor.RiderColors.Length];
            Array.Clear(riderColorCounter, 0, riderColorCounter.Length);

            foreach (var item in GetAllRiders(true).Values)
            {
                var i = Array.IndexOf(UI.VTColor.RiderColors, item.Color);
                if (i != -1)
                {
                    riderColorCounter[i]++;
                }
            }

            var minCount = riderColorCounter.Min();
            var minIndex = Array.IndexOf(riderColorCounter, minCount);
            return UI.VTColor.RiderColors[minIndex];
        }

        /// <summary>
        /// Any value not listed falls back to the Me distance of 0.
        /// </summary>
        private float GetCameraFollowDistance(CameraDistance cameraDistance)
        {
            switch (cameraDistance)
            {
                case Messaging.Data.CameraDistance.Far:
                    return CameraFollowDistanceFar;
                case Messaging.Data.CameraDistance.Me:
                    return CameraFollowDistanceMe;
                case Messaging.Data.CameraDistance.Near:
                    return CameraFollowDistanceNear;
                default:
                    return CameraFollowDistanceMe;
            }
        }
    }
}
