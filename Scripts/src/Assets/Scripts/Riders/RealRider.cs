using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Maths.Spline;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Timestamp;
using UnityEngine;

namespace Assets.Scripts.Riders {
  /// <summary>
  /// A rider on this machine: the samples from the rider's devices, the values calculated from
  /// them, the activity of the training and the pedaling checks.
  /// </summary>
  public class RealRider {
    #region Members

    /// <summary>
    /// Seconds of training time without power before AutoPause, and before AutoStop.
    /// </summary>
    public const double AutoPauseTime = 3.0;
    public const double AutoStopTime = 300.0;

    public const float DefaultWeight = 75.0f;
    public const float DefaultBikeWeight = 9.0f;

    /// <summary>
    /// Power zones as fractions of FTP (7 zones) and heart-rate zones as fractions of the
    /// maximum heart rate (5 zones): the lower bounds of the zones after the first.
    /// </summary>
    private static readonly double[] PowerZoneBounds = { 0.55, 0.75, 0.90, 1.05, 1.20, 1.50 };
    private static readonly double[] HeartRateZoneBounds = { 0.60, 0.70, 0.80, 0.90 };

    private const int NormalizedPowerWindow = 30;

    public event Action<PedalingChange> OnPedalingChanged;

    public int UserID { get; private set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public Sex Sex { get; protected set; }
    public float Weight { get; set; } = DefaultWeight;
    public float BikeWeight { get; set; } = DefaultBikeWeight;
    public float Ftp { get; private set; }
    public float MaxHeartRate { get; private set; }
    public Color Color { get; set; }

    public string MainTrainingFilePath { get; private set; }
    public string WarmupFilePath { get; private set; }
    public string CooldownFilePath { get; private set; }

    /// <summary>
    /// Metres ridden and speed (m/s), as the subclass calculates them.
    /// </summary>
    public float Distance { get; protected set; }
    public float Speed { get; protected set; }

    public List<ActivityLap> Laps { get; } = new List<ActivityLap>();

    protected Training training;

    /// <summary>
    /// Running seconds since the previous Update.
    /// </summary>
    protected double deltaUpdateRunningTime;

    private double lastUpdateRunningTime;
    private double nextCalculatedSampleTime;

    // Samples on the training's total-time axis, the latest value of each type, and the activity
    // seconds made from them.
    private readonly Dictionary<SampleType, LinearSpline> samples = new Dictionary<SampleType, LinearSpline>();
    protected readonly Dictionary<SampleType, double> currentValues = new Dictionary<SampleType, double>();
    private readonly List<ActivitySample> activitySamples = new List<ActivitySample>();
    private double nextActivitySampleTime;

    private double lapStartTime;
    private float lapStartDistance;

    private PedalingChangeType pedalingState = PedalingChangeType.None;
    private double lastPedalingTime;

    #endregion
    #region Construction

    public RealRider(int userID) {
      UserID = userID;
      Name = userID.ToString();
    }

    public RealRider(AddRiderData data) : this(data.userId) {
      Name = data.name;
      Sex = data.sex;
      Weight = data.weight;
      BikeWeight = data.bikeWeight;
      Ftp = data.ftp;
      MaxHeartRate = data.maxHeartRate;
      MainTrainingFilePath = data.mainTrainingFilePath;
      WarmupFilePath = data.warmupFilePath;
      CooldownFilePath = data.cooldownFilePath;
    }

    protected void Initialize(Training training) {
      this.training = training;
      lastUpdateRunningTime = training.RunningTime;
      nextCalculatedSampleTime = lastUpdateRunningTime;
      lastPedalingTime = training.TotalTime;
      pedalingState = PedalingChangeType.None;
    }

    public void Dispose() {
      OnPedalingChanged = null;
      training = null;
    }

    #endregion
    #region Samples

    public void AddSample(Sample sample) {
      currentValues[sample.type] = sample.value;
      if (!samples.TryGetValue(sample.type, out var spline)) {
        spline = new LinearSpline();
        samples.Add(sample.type, spline);
      }
      spline.Add(training.TotalTime, sample.value);
    }

    /// <summary>
    /// The latest value of the type; success is false when there is none.
    /// </summary>
    public double GetCurrentValue(SampleType type, out bool success) {
      success = currentValues.TryGetValue(type, out var value);
      return value;
    }

    public LinearSpline GetSamples(SampleType type) {
      samples.TryGetValue(type, out var spline);
      return spline;
    }

    /// <summary>
    /// Once a second of running time the calculated values are added as samples.
    /// </summary>
    protected virtual void AddCalculatedSamples(double timestamp) {
      AddSample(new Sample(SampleType.Speed, Speed, timestamp));
    }

    public virtual void Update() {
      var runningTime = training.RunningTime;
      deltaUpdateRunningTime = runningTime - lastUpdateRunningTime;
      lastUpdateRunningTime = runningTime;

      if (training.IsRunning && runningTime >= nextCalculatedSampleTime) {
        AddCalculatedSamples(VTTimestamp.Now);
        nextCalculatedSampleTime = Math.Floor(runningTime) + 1;
      }
    }

    public virtual void LateUpdate() {
    }

    /// <summary>
    /// Raises AutoPause after AutoPauseTime without power, AutoResume at the first power after
    /// it, and AutoStop (once) after AutoStopTime without power; only while the training runs or
    /// is paused.
    /// </summary>
    public void CheckPedaling(double power) {
      if (training == null || !(training.IsRunning || training.IsPaused))
        return;
      if (pedalingState == PedalingChangeType.AutoStop)
        return;

      var now = training.TotalTime;
      if (power > 0) {
        lastPedalingTime = now;
        if (pedalingState == PedalingChangeType.AutoPause)
          ChangePedaling(PedalingChangeType.AutoResume);
      } else if (now - lastPedalingTime >= AutoStopTime) {
        ChangePedaling(PedalingChangeType.AutoStop);
      } else if (now - lastPedalingTime >= AutoPauseTime && pedalingState != PedalingChangeType.AutoPause) {
        ChangePedaling(PedalingChangeType.AutoPause);
      }
    }

    private void ChangePedaling(PedalingChangeType type) {
      pedalingState = type;
      OnPedalingChanged?.Invoke(new PedalingChange(type));
    }

    #endregion
    #region Activity

    /// <summary>
    /// Adds an activity sample for each whole second of training time whose power has come in.
    /// With appendInvalid the seconds up to now without it are added too, marked invalid.
    /// </summary>
    public void UpdateActivitySamples(bool appendInvalid) {
      var power = GetSamples(SampleType.Power);
      for (; nextActivitySampleTime <= training.TotalTime; nextActivitySampleTime += 1) {
        var time = nextActivitySampleTime;
        var valid = power != null && power.LastX >= time;
        if (!valid && !appendInvalid)
          break;

        var sample = new ActivitySample { time = time, valid = valid };
        if (valid) {
          sample.power = power.GetValue(time);
          sample.heartRate = ValueAt(SampleType.HeartRate, time);
          sample.speed = ValueAt(SampleType.Speed, time);
          sample.latitude = ValueAt(SampleType.Latitude, time);
          sample.longitude = ValueAt(SampleType.Longitude, time);
          sample.altitude = ValueAt(SampleType.Altitude, time);
        }
        activitySamples.Add(sample);
      }
    }

    private double ValueAt(SampleType type, double time) {
      var spline = GetSamples(type);
      return spline != null ? spline.GetValue(time) : 0;
    }

    public List<ActivitySample> GetAllActivitySamples() {
      return new List<ActivitySample>(activitySamples);
    }

    private IEnumerable<double> ValidPowers {
      get { return activitySamples.Where(s => s.valid).Select(s => s.power); }
    }

    /// <summary>
    /// Work in kJ: the power of each valid second.
    /// </summary>
    public double Work {
      get { return ValidPowers.Sum() / 1000.0; }
    }

    /// <summary>
    /// Fourth root of the mean fourth power of the 30 s rolling average power; 0 under 30 s.
    /// </summary>
    public double NormalizedPower {
      get {
        var powers = ValidPowers.ToArray();
        if (powers.Length < NormalizedPowerWindow)
          return 0;
        double sum = 0, windowSum = 0;
        var count = 0;
        for (var i = 0; i < powers.Length; i++) {
          windowSum += powers[i];
          if (i >= NormalizedPowerWindow)
            windowSum -= powers[i - NormalizedPowerWindow];
          if (i >= NormalizedPowerWindow - 1) {
            sum += Math.Pow(windowSum / NormalizedPowerWindow, 4);
            count++;
          }
        }
        return Math.Pow(sum / count, 0.25);
      }
    }

    public double IntensityFactor {
      get { return Ftp > 0 ? NormalizedPower / Ftp : 0; }
    }

    public double TrainingStressScore {
      get {
        if (Ftp <= 0)
          return 0;
        var seconds = ValidPowers.Count();
        return seconds * NormalizedPower * IntensityFactor / (Ftp * 3600.0) * 100.0;
      }
    }

    /// <summary>
    /// Seconds spent in each power zone; all 0 without an FTP.
    /// </summary>
    public int[] PowerZones {
      get { return Zones(ValidPowers, Ftp, PowerZoneBounds); }
    }

    /// <summary>
    /// Seconds spent in each heart-rate zone (seconds with a heart rate only); all 0 without a
    /// maximum heart rate.
    /// </summary>
    public int[] HeartRateZones {
      get {
        var rates = activitySamples.Where(s => s.valid && s.heartRate > 0).Select(s => s.heartRate);
        return Zones(rates, MaxHeartRate, HeartRateZoneBounds);
      }
    }

    private static int[] Zones(IEnumerable<double> values, double reference, double[] bounds) {
      var zones = new int[bounds.Length + 1];
      if (reference <= 0)
        return zones;
      foreach (var value in values) {
        var zone = 0;
        while (zone < bounds.Length && value >= bounds[zone] * reference)
          zone++;
        zones[zone]++;
      }
      return zones;
    }

    /// <summary>
    /// Ends the lap running now and starts the next one.
    /// </summary>
    public void Lap() {
      var now = training.RunningTime;
      Laps.Add(new ActivityLap { startTime = lapStartTime, duration = now - lapStartTime, distance = Distance - lapStartDistance });
      lapStartTime = now;
      lapStartDistance = Distance;
    }

    #endregion
  }
}
