using System;
using System.Collections.Generic;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using UnityEngine;

namespace Assets.Scripts.Riders {
  /// <summary>
  /// A rider the computer rides along the route at the power of its current sample, by the same
  /// physics as a route rider at full reality, over the training's running time.
  /// </summary>
  public class GhostRider : IRouteRider {
    #region Members

    public int ID { get; set; }
    public string Name { get; set; }
    public float Weight { get; set; } = RealRider.DefaultWeight;
    public float BikeWeight { get; set; } = RealRider.DefaultBikeWeight;
    public Color Color { get; set; }

    public Route Route { get; private set; }
    public float RouteDistance { get; set; }
    public float Speed { get; protected set; }

    public bool IsAtFinish {
      get { return RouteDistance >= Route.Length; }
    }

    private Training training;
    private double lastRunningTime;
    private readonly Dictionary<SampleType, Sample> currentSamples = new Dictionary<SampleType, Sample>();

    #endregion
    #region Construction

    public void Initialize(Training training, Route route) {
      this.training = training;
      Route = route;
      lastRunningTime = training.RunningTime;
    }

    public void Dispose() {
      training = null;
    }

    #endregion

    public void SetCurrentSample(Sample sample) {
      currentSamples[sample.type] = sample;
    }

    public double GetCurrentValue(SampleType type, out bool success) {
      success = currentSamples.TryGetValue(type, out var sample);
      return success ? sample.value : 0;
    }

    public void Update() {
      var runningTime = training.RunningTime;
      var dt = runningTime - lastRunningTime;
      lastRunningTime = runningTime;
      if (dt <= 0)
        return;

      var power = GetCurrentValue(SampleType.Power, out _);
      var slope = Route.GetSlope(RouteDistance);
      var speed = (float) RiderMath.CalcSpeed(Speed, slope, Weight + BikeWeight, power, 0.004, RiderMath.ComputeCw(slope), dt);

      var maxSpeedChange = (float) dt * RouteRealRider.MaxSpeedChange;
      Speed = Math.Min(Mathf.Clamp(speed, Speed - maxSpeedChange, Speed + maxSpeedChange), RouteRealRider.MaxSpeed);
      RouteDistance = Math.Min(RouteDistance + Speed * (float) dt, Route.Length);
    }

    public void LateUpdate() {
    }
  }
}
