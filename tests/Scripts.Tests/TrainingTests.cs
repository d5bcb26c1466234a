/*
 * Checks Training's states and clocks, LinearSpline's averaging, IdGenerator, and the per-second
 * activity samples that RouteRealRider builds from raw samples. It also checks the zone counts and
 * power metrics derived from those samples. Engine time is advanced by EngineLoop.RunFrame, so
 * every time in the asserts is a sum of the frame lengths the test passes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Maths.Spline;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
    public class TrainingTests
    {
        [Fact]
        public void TrainingStatesAndTimes()
        {
            EngineLoop.Reset();
            var training = new Training();
            // Pause and Resume before Start are ignored, and the 5 s frame before Start adds no
            // running time.
            training.Pause();
            training.Resume();
            Assert.True(training.IsPrepared);
            EngineLoop.RunFrame(5);
            Assert.Equal(0, training.RunningTime);

            training.Start();
            Assert.True(training.IsRunning);
            // 10 s running and then 4 s paused give a RunningTime of 10 and a TotalTime of 14.
            EngineLoop.RunFrame(10);
            training.Pause();
            EngineLoop.RunFrame(4);
            Assert.True(training.IsPaused);
            Assert.Equal(10, training.RunningTime, 3);
            Assert.Equal(14, training.TotalTime, 3);
            // Start while paused does not resume the training.
            training.Start();
            Assert.True(training.IsPaused);

            training.Resume();
            EngineLoop.RunFrame(6);
            training.Pause();
            EngineLoop.RunFrame(2);
            // Running 6 s more brings RunningTime to 16. Finish during the second pause ends the
            // clocks at 16 and 22, so the 100 s after it and the later Resume change nothing.
            training.Finish();
            EngineLoop.RunFrame(100);
            training.Resume();
            Assert.Equal(TrainingState.Finished, training.State);
            Assert.Equal(16, training.RunningTime, 3);
            Assert.Equal(22, training.TotalTime, 3);
            Assert.Equal(22, training.Timer.Total, 3);
            // Each pause is stored as the running time when it began, followed by its length: 10
            // for 4 s, then 16 for 2 s, the second one closed by Finish.
            Assert.Equal(new[] { 10.0, 4, 16, 2 }, training.Pauses.SelectMany(p => new[] { p.time, p.duration }).Select(x => System.Math.Round(x, 3)));
        }

        [Fact]
        public void SplineAverageAndIdGenerator()
        {
            // An empty spline averages to 0.
            var spline = new LinearSpline();
            Assert.Equal(0, spline.Average(0, 10));
            spline.Add(0, 100);
            spline.Add(10, 200);
            // Points may be added out of order; the spline holds 0→100, 5→200 and 10→200.
            spline.Add(5, 200);
            Assert.Equal(3, spline.Count);
            // The area over 0 to 10 is 150 × 5 + 200 × 5 = 1750, giving 175. Outside the points
            // the end values hold, so -10 to 10 gives (1000 + 1750) / 20 = 137.5. A range of zero
            // width gives the value at that point, 150 at 2.5.
            Assert.Equal(175, spline.Average(0, 10), 6);
            Assert.Equal(100, spline.Average(-10, 0), 6);
            Assert.Equal(200, spline.Average(10, 20), 6);
            Assert.Equal(150, spline.Average(2.5, 2.5), 6);
            Assert.Equal(137.5, spline.Average(-10, 10), 6);

            // All three cases give the lowest id not in the list, counting up from the start
            // value: 3 fills the gap after 1 and 2, an empty list gives 5, and the unsorted list
            // {6, 5} gives 7.
            Assert.Equal(3, IdGenerator.GenerateId(new List<int> { 1, 2, 4 }, 1));
            Assert.Equal(5, IdGenerator.GenerateId(new List<int>(), 5));
            Assert.Equal(7, IdGenerator.GenerateId(new List<int> { 6, 5 }, 5));
        }

        [Fact]
        public void ActivityValuesFromTheSamples()
        {
            EngineLoop.Reset();
            var route = new GameObject("Route").AddComponent<Route>();
            // A flat 10 km route, from a default point to one at 10000 m.
            route.LoadRouteData(new SetRouteData { points = new[] { new RoutePoint(), new RoutePoint { distance = 10000 } } });
            var training = new Training();
            var rider = new RouteRealRider(new AddRiderData { userId = 3, weight = 70, bikeWeight = 10, ftp = 200, maxHeartRate = 200 });
            rider.Initialize(training, route);

            // 30 s at 100 W, then 30 s at 300 W, all at 150 bpm.
            training.Start();
            for (var second = 1; second <= 60; second++)
            {
                EngineLoop.RunFrame(1);
                // Samples are stamped with the second number itself.
                rider.AddSample(new Sample(SampleType.Power, second <= 30 ? 100 : 300, second));
                rider.AddSample(new Sample(SampleType.HeartRate, 150, second));
            }
            rider.UpdateActivitySamples(false);
            var samples = rider.GetAllActivitySamples();
            // One sample for each second from 0 to 60 gives 61 in all; second 0 takes the first
            // value, 100 W.
            Assert.Equal(61, samples.Count);
            Assert.True(samples.All(s => s.valid));
            Assert.Equal(new[] { 100.0, 100, 300 }, new[] { samples[0].power, samples[30].power, samples[31].power });
            // At an FTP of 200, 100 W (50%) falls in the first of seven power zones and 300 W
            // (150%) falls in the last. 150 bpm, which is 75% of the 200 maximum, falls in the
            // third of five heart rate zones.
            Assert.Equal(new[] { 31, 0, 0, 0, 0, 0, 30 }, rider.PowerZones);
            Assert.Equal(new[] { 0, 0, 61, 0, 0 }, rider.HeartRateZones);
            // Work in kJ: 31 × 100 + 30 × 300 = 12100 J, which is 12.1 kJ.
            Assert.Equal((31 * 100 + 30 * 300) / 1000.0, rider.Work, 6);
            var np = rider.NormalizedPower;
            // NP lies above the average of 198.4 W (12100 / 61). IF is NP over FTP, and TSS is 61
            // s × NP × IF over 200 × 3600, times 100.
            Assert.Equal(221.378, np, 3);
            Assert.Equal(np / 200, rider.IntensityFactor, 6);
            Assert.Equal(61 * np * (np / 200) / (200 * 3600) * 100, rider.TrainingStressScore, 6);

            // Seconds without power are added only at the final save, as invalid.
            EngineLoop.RunFrame(5);
            rider.UpdateActivitySamples(false);
            Assert.Equal(61, rider.GetAllActivitySamples().Count);
            // The final update fills seconds 61 to 65, giving 66 samples, the last at time 65.
            rider.UpdateActivitySamples(true);
            samples = rider.GetAllActivitySamples();
            Assert.Equal(66, samples.Count);
            Assert.False(samples.Last().valid);
            Assert.Equal(65, samples.Last().time);
        }
    }
}
