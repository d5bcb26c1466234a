using System.Linq;
using System.Threading;
using Assets.Scripts.Messaging.Data;
using RouteRide;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
    public class RouteObjectTests
    {
        [Fact]
        public void RouteObjectsFadeInHideWhenPassedAndAreCulled()
        {
            var scene = RouteScene.Build();
            var controller = scene.Controller;

            // An AR route already in the scene (as a route scene brings it): the camera moves 0.5
            // units a frame along z; its objects under a RouteObjectsController.
            var route = new GameObject("Route").AddComponent<Route>();
            route.cameraPositions = Enumerable.Range(0, 7000).Select(i => new Vector3(0, 1.5f, i * 0.5f)).ToArray();
            route.cameraRotations = Enumerable.Repeat(Quaternion.identity, 7000).ToArray();
            var objects = new GameObject("ARObjects");
            objects.transform.parent = route.transform;
            objects.AddComponent<RouteObjectsController>();
            RouteObject Place(float videoFrame, float visibleFromFrame, float aside)
            {
                var gameObject = new GameObject("Gate");
                gameObject.transform.parent = objects.transform;
                gameObject.transform.position = route.GetCameraPosition(videoFrame) + new Vector3(aside, 0, 0);
                gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material();
                var routeObject = gameObject.AddComponent<RouteObject>();
                routeObject.videoFrame = videoFrame;
                routeObject.visibleFromFrame = visibleFromFrame;
                return routeObject;
            }
            var gate = Place(100, 80, 0);
            var farAhead = Place(5200, -1, 0);
            var aside = Place(300, -1, 600);
            var near = Place(300, -1, 0);
            // One sharing the gate's material, shown from 30 frames before it is reached.
            var twin = Place(100, 70, 0);
            twin.GetComponent<MeshRenderer>().sharedMaterial = gate.GetComponent<MeshRenderer>().sharedMaterial;

            scene.Initialize(new SetRouteData
            {
                points = new[] { new RoutePoint(), new RoutePoint { distance = 3500 } },
                videoPoints = new[] { new VideoPoint { frame = 0, distance = 0 }, new VideoPoint { frame = 7000, distance = 3500 } },
                videoUrl = "ride.mp4",
            });
            Assert.True(controller.Initialized);
            Assert.True(controller.IsAR);
            EngineLoop.RunFrame(0.1f); // the ride has not started: the controller pauses the video

            // Objects more than 5000 frames ahead or more than 500 units from the camera are off.
            Assert.Equal(new[] { true, false, false, true }, new[] { gate, farAhead, aside, near }.Select(o => o.gameObject.activeSelf));

            var renderer = gate.GetComponent<MeshRenderer>();
            void Frames(float videoFrame)
            {
                scene.VideoPlayer.time = videoFrame / 29.97;
                for (var i = 0; i < 10; i++)
                    EngineLoop.RunFrame(0.1f);
                Assert.Equal(videoFrame, controller.VideoFrame, 3);
            }

            // Shown from 20 frames before it is reached, fading in over the first 10 (alpha changes
            // by at most deltaTime a frame).
            Frames(75);
            Assert.True(renderer.enabled);
            Assert.Equal(0f, renderer.sharedMaterial.color.a);
            Frames(85);
            Assert.Equal(0.5f, renderer.sharedMaterial.color.a, 4);
            Assert.Equal(1f, twin.GetComponent<MeshRenderer>().sharedMaterial.color.a, 4);
            Frames(95);
            Assert.Equal(1f, renderer.sharedMaterial.color.a, 4);

            // Once passed it is hidden, and the controller turns it off at its next check, at most
            // once a second.
            Thread.Sleep(1100);
            EngineLoop.RunFrame(0.1f);
            Frames(101);
            Assert.False(renderer.enabled);
            Thread.Sleep(1100);
            EngineLoop.RunFrame(0.1f);
            Assert.False(gate.gameObject.activeSelf);
            Assert.True(near.gameObject.activeSelf);
        }
    }
}
