/*
 * Moves a rider along a route by turning its current power and the route's slope into speed and
 * distance on each update. Update caps the distance at the route's end, stamps the finish time
 * once, and adds up the climb covered. AddCalculatedSamples adds latitude, longitude and altitude
 * samples for the current route distance. Initialize must set a route before either method runs.
 */
using System;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using UnityEngine;

namespace Assets.Scripts.Riders {
  public class RouteRealRider : RealRider, IRouteRider {
    #region Members

    public const float MaxSpeed = 20.0f;
    /// <summary>
    /// Largest speed change per second; Update multiplies it by the elapsed time.
    /// </summary>
    public const float MaxSpeedChange = 1.0f;

    /// <summary>
    /// Percentage applied only to uphill slopes; at 50, a slope of 0.06 becomes 0.03.
    /// </summary>
    public float RealityLevel { get; set; } = 100.0f;

    public Route Route { get; private set; }
    public float RouteDistance { get; set; }

    public float Climb { get; private set; }

    public bool IsAtFinish {
      get { return RouteDistance >= Route.Length; }
    }

    public DateTime FinishTimeUtc { get; private set; }

    #endregion
    #region Construction

    public RouteRealRider(int userID) : base(userID) {
      
    }

    public RouteRealRider(AddRiderData data) : base(data) {
      RouteDistance = data.initialDistance;
    }

    public void Initialize(Training training, Route route) {
      base.Initialize(training);
      
      Route = route;
      Climb = 0.0f;

      // MinValue means the rider has not finished yet.
      FinishTimeUtc = DateTime.MinValue;
    }

    public void BackToStart() {
      RouteDistance = 0.0f;
      Speed = 0.0f;
      FinishTimeUtc = DateTime.MinValue;
    }
    #endregion

    #region Overrides

    protected override void AddCalculatedSamples(double timestamp) {
      base.AddCalculatedSamples(timestamp);

      double latitude;
      double longitude;
      Route.GetLocation(RouteDistance, out latitude, out longitude);
      double altitude = Route.GetAltitude(RouteDistance);
      AddSample(new Sample(SampleType.Latitude, latitude, timestamp));
      AddSample(new Sample(SampleType.Longitude, longitude, timestamp));
      AddSample(new Sample(SampleType.Altitude, altitude, timestamp));
    }

    public override void Update() {
      base.Update();

      // Calc speed by current power

      var power = (float) GetCurrentValue(SampleType.Power, out var powerSampleExists);
      if (!powerSampleExists)
        power = 0.0f;

      var slope = Route.GetSlope(RouteDistance);
      if (slope > 0)
        slope *= RealityLevel * 0.01f;

      var Crr = 0.004;
      var Cw = RiderMath.ComputeCw(slope);
      var combinedWeight = Weight + BikeWeight;

      var speed = (float)RiderMath.CalcSpeed(Speed, slope, combinedWeight, power, Crr, Cw, deltaUpdateRunningTime);

      var maxSpeedChange = (float) deltaUpdateRunningTime * MaxSpeedChange; 
      // With 0.5 s elapsed and a current speed of 10, the new speed is held between 9.5 and 10.5.
      Speed = Mathf.Clamp(speed, Speed - maxSpeedChange, Speed + maxSpeedChange);

      if (Speed > MaxSpeed)
        Speed = MaxSpeed;

      // Stops slow creeping when there is no power and no downhill to keep the rider moving.
      if (Speed < 1.0f && slope <= 0 && power == 0)
        Speed = 0;

      var startRouteDistance = RouteDistance;

      // Update distance

      var distance = Speed * (float) deltaUpdateRunningTime;
      Distance += distance;
      RouteDistance += distance;

      RouteDistance = Math.Min(RouteDistance, Route.Length);

      // Only the update that crosses the end sets the time, so later updates at the capped length
      // keep it unchanged.
      if (startRouteDistance < Route.Length &&
          RouteDistance >= Route.Length) {
        FinishTimeUtc = MPCommon.UtcTimeSource.Now;
      }

      // Calc climb
      Climb += Route.GetClimbBetween(startRouteDistance, RouteDistance);
    }

    #endregion
  }
}
