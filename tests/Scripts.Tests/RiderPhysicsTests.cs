/*
 * Rides a RouteRealRider frame by frame over routes loaded from points, and checks its speed
 * limits, its finish, its position samples and its reset. Then it checks RiderMath's formulas and
 * Route's profile and frame-to-distance lookups on their own. The route tests share one order of
 * setup: reset the engine loop, load the Route, initialize each rider with the Training and Route,
 * and only then start the Training. Ride drives one step: engine time moves by dt, a power sample
 * stamped now is added, and Update moves the rider over that step.
 */
using System;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Timestamp;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
    public class RiderPhysicsTests
    {
        // 500 m flat at 100 m, then 500 m climbing 6% to 130 m.
        static Route LoadRoute(params RoutePoint[] points)
        {
            // Route is a component, so it is added to a new GameObject; with no points given, the
            // three-point default profile is loaded.
            var route = new GameObject("Route").AddComponent<Route>();
            route.LoadRouteData(new SetRouteData
            {
                points = points.Length > 0 ? points : new[]
                {
                    new RoutePoint { distance = 0, latitude = 50.0, longitude = 14.0, altitude = 100 },
                    new RoutePoint { distance = 500, latitude = 50.004, longitude = 14.0, altitude = 100 },
                    new RoutePoint { distance = 1000, latitude = 50.008, longitude = 14.0, altitude = 130 },
                }
            });
            return route;
        }

        static RouteRealRider Rider(Route route, Training training, float realityLevel = 100)
        {
            // Rider and bike together weigh 80 kg, the mass that the speed figures in the tests
            // below are worked for.
            var rider = new RouteRealRider(new AddRiderData { userId = 1, weight = 70, bikeWeight = 10 });
            rider.Initialize(training, route);
            // RealityLevel is set after Initialize; at 50 the second test expects the climb to be
            // felt at half its slope.
            rider.RealityLevel = realityLevel;
            return rider;
        }

        // One frame of dt seconds: the rider's power sample, then its update.
        static void Ride(RouteRealRider rider, float power, float dt)
        {
            // Engine time advances before the sample and Update, so the update sees the new step;
            // a dt of 0 adds a sample and runs an update without adding time in that call.
            EngineLoop.RunFrame(dt);
            rider.AddSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
            rider.Update();
        }

        [Fact]
        public void RouteRiderRidesTheClimbToTheFinish()
        {
            EngineLoop.Reset();
            var route = LoadRoute();
            var training = new Training();
            var rider = Rider(route, training);
            training.Start();

            // At most 2000 steps of 0.5 s, which is 1000 s for the 1 km route; the loop stops at
            // the first step that sets a finish time.
            for (var i = 0; i < 2000 && rider.FinishTimeUtc == DateTime.MinValue; i++)
            {
                var speed = rider.Speed;
                Ride(rider, 300, 0.5f);
                // In each 0.5 s step the speed may rise by at most 0.5 m/s (1 m/s², with 1e-4
                // slack) and fall by at most 1 m/s (2 m/s²).
                Assert.InRange(rider.Speed - speed, -1f, 0.5f + 1e-4f);
            }
            var finish = rider.FinishTimeUtc;
            Assert.NotEqual(DateTime.MinValue, finish);
            // RouteDistance stops exactly at the 1000 m end, and Climb counts the 30 m from 100 m
            // up to 130 m.
            Assert.Equal(1000f, rider.RouteDistance);
            Assert.True(rider.IsAtFinish);
            Assert.InRange(rider.Climb, 29.99f, 30.01f);

            // Riding on past the finish keeps RouteDistance at 1000 while Distance grows beyond
            // it, and the first finish time stays.
            for (var i = 0; i < 3; i++)
                Ride(rider, 300, 0.5f);
            Assert.Equal(1000f, rider.RouteDistance);
            Assert.True(rider.Distance > 1000f);
            Assert.Equal(finish, rider.FinishTimeUtc);

            // Position samples come from the route at the rider's distance.
            route.GetLocation(rider.RouteDistance, out var latitude, out var longitude);
            // Compared to 6 decimal places, and the out flag must report that a latitude value
            // exists; altitude is the route's 130 m at the end.
            Assert.Equal(latitude, rider.GetCurrentValue(SampleType.Latitude, out var hasLatitude), 6);
            Assert.True(hasLatitude);
            Assert.Equal(longitude, rider.GetCurrentValue(SampleType.Longitude, out _), 6);
            Assert.Equal(130.0, rider.GetCurrentValue(SampleType.Altitude, out _), 3);

            // BackToStart must clear distance, speed, finish time and the finish flag together, so
            // the route can be ridden again.
            rider.BackToStart();
            Assert.Equal(0f, rider.RouteDistance);
            Assert.Equal(0f, rider.Speed);
            Assert.Equal(DateTime.MinValue, rider.FinishTimeUtc);
            Assert.False(rider.IsAtFinish);
        }

        [Fact]
        public void RealityLevelSpeedCapAndRollingStop()
        {
            EngineLoop.Reset();
            // A rise of 400 m over 5000 m is an 8% climb; points without coordinates are enough to
            // give the slope.
            var climb = LoadRoute(
                new RoutePoint { distance = 0, altitude = 0 },
                new RoutePoint { distance = 5000, altitude = 400 });
            var training = new Training();
            var full = Rider(climb, training);
            // Both riders share one Training and one route; only the reality level differs.
            var half = Rider(climb, training, 50);
            training.Start();
            // 120 passes give 60 s, long enough for both riders to settle at a steady speed; the
            // half rider's dt of 0 keeps each pass at the full rider's 0.5 s.
            for (var i = 0; i < 120; i++)
            {
                Ride(full, 250, 0.5f);
                Ride(half, 250, 0f);
            }
            // At 250 W on 8% a 80 kg rider holds 3.633 m/s; at 4% 5.935 m/s.
            Assert.Equal(3.633f, full.Speed, 3);
            Assert.Equal(5.935f, half.Speed, 3);

            // Downhill the slope is not scaled, and the speed stops at 20 m/s.
            var descent = LoadRoute(
                new RoutePoint { distance = 0, altitude = 1000 },
                new RoutePoint { distance = 5000, altitude = 0 });
            training = new Training();
            // A drop of 1000 m over 5000 m is a 20% descent; even at reality level 10, 40 s at 400
            // W must reach the cap exactly.
            var fast = Rider(descent, training, 10);
            training.Start();
            for (var i = 0; i < 80; i++)
                Ride(fast, 400, 0.5f);
            Assert.Equal(RouteRealRider.MaxSpeed, fast.Speed);

            // Without power on the flat the rider slows, then below 1 m/s stops at once.
            var flat = LoadRoute(new RoutePoint { distance = 0 }, new RoutePoint { distance = 5000 });
            training = new Training();
            var coasting = Rider(flat, training);
            training.Start();
            for (var i = 0; i < 6; i++)
                Ride(coasting, 200, 0.5f);
            // Six 0.5 s steps at 200 W from rest give 2.935 m/s, checked to 3 decimals before the
            // coasting starts.
            Assert.Equal(2.935f, coasting.Speed, 3);
            var stopped = false;
            // The rider gets up to 600 steps of 0.5 s, which is 300 s, to come to a stop without
            // power.
            for (var i = 0; i < 600 && !stopped; i++)
            {
                var speed = coasting.Speed;
                Ride(coasting, 0, 0.5f);
                stopped = coasting.Speed == 0;
                // In each step the speed never rises, and it never lies strictly between 0 and 1
                // m/s.
                Assert.True(coasting.Speed == 0 || coasting.Speed >= 1f);
                Assert.True(speed >= coasting.Speed);
            }
            Assert.True(stopped);
        }

        [Fact]
        public void RiderMathRules()
        {
            // Steady speed: power equals rolling plus air resistance times speed.
            double v = 0;
            // 600 one-second steps at 200 W on the flat settle the speed; as the resistance
            // formula below reads them, the arguments are speed, slope, total mass 80 kg, power,
            // rolling coefficient 0.004, drag value and step length in seconds.
            for (var i = 0; i < 600; i++)
                v = RiderMath.CalcSpeed(v, 0, 80, 200, 0.004, RiderMath.ComputeCw(0), 1);
            // Rolling force is mass × Gravity × 0.004, and air drag is half of AirDensity × 0.32 ×
            // v², where 0.32 is ComputeCw(0).
            var resistance = 80 * RiderMath.Gravity * 0.004 + 0.5 * RiderMath.AirDensity * 0.32 * v * v;
            // Force times speed must match 200 W when both are rounded to one decimal place.
            Assert.Equal(200, resistance * v, 1);

            // Climbing costs speed, and without power the rider never rolls backwards.
            Assert.True(RiderMath.CalcSpeed(5, 0.05, 80, 200, 0.004, 0.35, 1) < RiderMath.CalcSpeed(5, 0, 80, 200, 0.004, 0.32, 1));
            // A rider at 0.5 m/s on a 10% climb with no power ends at exactly 0 after 5 s, not at
            // a negative speed.
            Assert.Equal(0, RiderMath.CalcSpeed(0.5, 0.1, 80, 0, 0.004, 0.32, 5));
            // On a 5% descent, a rider at rest with no power starts to roll.
            Assert.True(RiderMath.CalcSpeed(0, -0.05, 80, 0, 0.004, 0.32, 1) > 0);

            // The drag value grows with slope: 0.25 at -20%, 0.32 on the flat and 0.40 at 20%.
            Assert.Equal(0.32, RiderMath.ComputeCw(0), 6);
            Assert.Equal(0.40, RiderMath.ComputeCw(0.2), 6);
            Assert.Equal(0.25, RiderMath.ComputeCw(-0.2), 6);

            // Climbs keep their slope up to a 20% cap (30% gives 20%). Descents are halved (-6%
            // gives -3%) down to a -10% floor (-40% gives -10%).
            Assert.Equal(0.05, RiderMath.FlattenSlope(0.05), 6);
            Assert.Equal(-0.03, RiderMath.FlattenSlope(-0.06), 6);
            Assert.Equal(0.20, RiderMath.FlattenSlope(0.3), 6);
            Assert.Equal(-0.10, RiderMath.FlattenSlope(-0.4), 6);
        }

        [Fact]
        public void RouteProfileAndVideoMapping()
        {
            EngineLoop.Reset();
            var route = new GameObject("Route").AddComponent<Route>();
            // Before any route data is loaded, slope and frame lookups answer 0.
            Assert.Equal(0f, route.GetSlope(10));
            Assert.Equal(0f, route.GetFrameForDistance(10));

            route.LoadRouteData(new SetRouteData
            {
                points = new[]
                {
                    new RoutePoint { distance = 0, latitude = 10, longitude = 20, altitude = 100 },
                    new RoutePoint { distance = 100, latitude = 11, longitude = 22, altitude = 110 },
                    new RoutePoint { distance = 200, latitude = 12, longitude = 24, altitude = 105 },
                    new RoutePoint { distance = 300, latitude = 13, longitude = 26, altitude = 125 },
                },
                videoPoints = new[]
                {
                    new VideoPoint { frame = 0, distance = 0 },
                    new VideoPoint { frame = 300, distance = 150 },
                    new VideoPoint { frame = 400, distance = 150 },
                    new VideoPoint { frame = 500, distance = 300 },
                },
            });

            // Segment slopes: a rise of 10 m over 100 m is 0.1, a drop of 5 m is -0.05 and a rise
            // of 20 m is 0.2; at 400 m, past the last point, the last segment's slope holds.
            Assert.Equal(0.1f, route.GetSlope(50), 5);
            Assert.Equal(-0.05f, route.GetSlope(150), 5);
            Assert.Equal(0.2f, route.GetSlope(400), 5);
            // Altitude is interpolated: 105 m halfway between 100 m and 110 m, held at the last
            // 125 m past the end. Location at 250 m lies halfway between the third and fourth
            // points.
            Assert.Equal(105.0, route.GetAltitude(50), 4);
            Assert.Equal(125.0, route.GetAltitude(999), 4);
            route.GetLocation(250, out var latitude, out var longitude);
            Assert.Equal(12.5, latitude, 5);
            Assert.Equal(25.0, longitude, 5);

            // Climb counts ascent only: 10 up, 5 down, 20 up.
            Assert.Equal(30f, route.GetClimbBetween(0, 300), 3);
            // From 50 m along (105 m high), the rise to 110 m at 100 m counts 5 m, and the drop
            // after it counts nothing; a range given backwards gives 0.
            Assert.Equal(5f, route.GetClimbBetween(50, 150), 3);
            Assert.Equal(0f, route.GetClimbBetween(150, 100));

            // Frames and distances map both ways; where the video stands still the distance maps to
            // its first frame.
            Assert.Equal(75f, route.GetDistanceForFrame(150), 3);
            Assert.Equal(150f, route.GetFrameForDistance(75), 3);
            Assert.Equal(300f, route.GetFrameForDistance(150), 3);
            Assert.Equal(150f, route.GetDistanceForFrame(350), 3);
            Assert.Equal(300f, route.GetDistanceForFrame(900), 3);

            // 0.5 m a frame at 29.97 fps is 14.985 m/s; a standing video has speed 0.
            Assert.Equal(14.985f, route.AverageVideoSpeed(0, 300), 3);
            // An empty frame range gives the speed at that frame. Frames 400 to 500 cover 150 m,
            // which is 1.5 m a frame, so 3 × 14.985 = 44.955 m/s.
            Assert.Equal(14.985f, route.AverageVideoSpeed(100, 100), 3);
            Assert.Equal(0f, route.AverageVideoSpeed(310, 390), 3);
            Assert.Equal(44.955f, route.AverageVideoSpeed(400, 500), 3);
        }
    }
}
