/*
 * Holds one training's totals, zones, laps, pauses and samples, and turns them into nested
 * dictionaries and arrays that a JSON writer can emit without further conversion.
 * SerializeToJsonObject is the only logic. It reads every field, copies laps and pauses into new
 * lists of dictionaries, and splits the sample list into parallel arrays keyed by value name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Trainings.Samples;

namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// A rider's record of one training, written to the activity file.
    /// </summary>
    public class Activity
    {
        public int userID;
        public DateTime startTimeUTC;
        public double totalTime;
        public double movingTime;
        public float distance;
        /// <summary>
        /// The zone arrays go to the writer as they stand, so a null array becomes a JSON null.
        /// </summary>
        public int[] powerZones;
        public int[] heartRateZones;
        public List<ActivityLap> laps;
        public List<TrainingPause> pauses;
        public ActivityType activityType;

        public double work;
        public double normalizedPower;
        public double TSS;
        public double IF;

        /// <summary>
        /// May be null; serialization then writes empty sample arrays instead of failing.
        /// </summary>
        public List<ActivitySample> allActivitySamples;

        public TrainingType trainingType;
        public int onlineRaceId;
        public string name;
        public int routeId;
        public bool race;
        public float climb;

        /// <summary>
        /// The activity as plain JSON values: enums as their numbers, the start as an ISO 8601 UTC
        /// string, the samples as one array per value (invalid seconds have valid = false).
        /// </summary>
        public object SerializeToJsonObject()
        {
            // A null sample list gives eight empty arrays rather than a missing "samples" entry.
            // The arrays then always exist and always have the same length, and index i in each
            // holds the i-th sample.
            var samples = allActivitySamples ?? new List<ActivitySample>();
            // startTimeUTC must already hold UTC time, because the format prints T and Z as
            // literal characters and converts nothing. The invariant culture keeps digits and
            // separators the same on every locale. Laps keep only startTime, duration and
            // distance, pauses keep only time and duration, and a null list becomes a null value.
            return new Dictionary<string, object>
            {
                { "userID", userID },
                { "startTimeUTC", startTimeUTC.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) },
                { "totalTime", totalTime },
                { "movingTime", movingTime },
                { "distance", distance },
                { "powerZones", powerZones },
                { "heartRateZones", heartRateZones },
                { "laps", laps?.Select(l => new Dictionary<string, object> { { "startTime", l.startTime }, { "duration", l.duration }, { "distance", l.distance } }).ToList() },
                { "pauses", pauses?.Select(p => new Dictionary<string, object> { { "time", p.time }, { "duration", p.duration } }).ToList() },
                { "activityType", (int)activityType },
                { "work", work },
                { "normalizedPower", normalizedPower },
                { "TSS", TSS },
                { "IF", IF },
                { "samples", new Dictionary<string, object>
                    {
                        { "time", samples.Select(s => s.time).ToArray() },
                        { "valid", samples.Select(s => s.valid).ToArray() },
                        { "power", samples.Select(s => s.power).ToArray() },
                        { "heartRate", samples.Select(s => s.heartRate).ToArray() },
                        { "speed", samples.Select(s => s.speed).ToArray() },
                        { "latitude", samples.Select(s => s.latitude).ToArray() },
                        { "longitude", samples.Select(s => s.longitude).ToArray() },
                        { "altitude", samples.Select(s => s.altitude).ToArray() },
                    }
                },
                { "trainingType", (int)trainingType },
                { "onlineRaceId", onlineRaceId },
                { "name", name },
                { "routeId", routeId },
                { "race", race },
                { "climb", climb },
            };
        }
    }
}
