using System.Linq;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Timestamp;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Scripts.Tests
{
    /// <summary>
    /// Routes the tests ride in the scene the example builds (RouteRide.RouteScene).
    /// </summary>
    static class TestRoutes
    {
        /// <summary>
        /// A power sample of now, as the desktop app passes the rider's power on.
        /// </summary>
        public static Sample[] Power(double watts)
        {
            return new[] { new Sample(SampleType.Power, watts, VTTimestamp.Now) };
        }

        /// <summary>
        /// A flat route of the given length, without video.
        /// </summary>
        public static SetRouteData PlainRoute(float length = 5000)
        {
            return new SetRouteData
            {
                routeId = 12,
                title = "Flat",
                points = new[]
                {
                    new RoutePoint { distance = 0, latitude = 49.0, longitude = 16.0, altitude = 200 },
                    new RoutePoint { distance = length, latitude = 49.0, longitude = 16.1, altitude = 200 },
                },
            };
        }

        /// <summary>
        /// A flat route with a video of 3 frames a metre (9.99 m/s at 29.97 fps).
        /// </summary>
        public static SetRouteData VideoRoute(float length = 1000)
        {
            var data = PlainRoute(length);
            data.videoPoints = new[] { new VideoPoint(), new VideoPoint { frame = 3 * length, distance = length } };
            data.videoUrl = "ride.mp4";
            return data;
        }

        /// <summary>
        /// The camera track of an AR route already in the scene (as a route scene brings it): 1.5 m
        /// above a straight road along z, 3 camera frames a metre.
        /// </summary>
        public static Route SceneRoute(float length = 1000)
        {
            var route = new GameObject("Route").AddComponent<Route>();
            var frames = (int)(3 * length) + 1;
            route.cameraPositions = Enumerable.Range(0, frames).Select(i => new Vector3(0, 1.5f, i / 3f)).ToArray();
            route.cameraRotations = Enumerable.Repeat(Quaternion.identity, frames).ToArray();
            route.routeYOffset = 1.5f;
            return route;
        }
    }
}
