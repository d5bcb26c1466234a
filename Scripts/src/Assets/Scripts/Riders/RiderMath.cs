using System;

namespace Assets.Scripts.Riders {
  /// <summary>
  /// Cycling physics: power against rolling resistance, gravity and air drag.
  /// </summary>
  public static class RiderMath {
    public const double Gravity = 9.81;
    public const double AirDensity = 1.226;

    /// <summary>
    /// Below this speed (m/s) the force from pedaling stays at what it is here, as a rider
    /// starting from a standstill cannot push harder than the legs allow.
    /// </summary>
    public const double MinDriveSpeed = 1.0;

    private const double MaxStep = 0.05;

    /// <summary>
    /// Drag area Cw·A (m²) for the slope (a fraction): 0.32 on the flat, more upright on climbs
    /// (up to 0.40), tucked on descents (down to 0.25).
    /// </summary>
    public static double ComputeCw(double slope) {
      return Math.Clamp(0.32 + slope * 0.8, 0.25, 0.40);
    }

    /// <summary>
    /// Speed (m/s) after dt seconds at the power (W), from the speed now, on the slope (a
    /// fraction) with the rider and bike mass (kg), rolling resistance coefficient crr and drag
    /// area cw. Solves m·dv/dt = P/v − m·g·(crr·cos a + sin a) − ½·ρ·cw·v² in small steps; the
    /// speed does not go below 0.
    /// </summary>
    public static double CalcSpeed(double speed, double slope, double mass, double power, double crr, double cw, double dt) {
      var angle = Math.Atan(slope);
      var resistance = mass * Gravity * (crr * Math.Cos(angle) + Math.Sin(angle));

      var steps = Math.Max(1, (int) Math.Ceiling(dt / MaxStep));
      var h = dt / steps;
      var v = speed;
      for (var i = 0; i < steps; i++) {
        var drive = power / Math.Max(v, MinDriveSpeed);
        var force = drive - resistance - 0.5 * AirDensity * cw * v * v;
        v = Math.Max(0, v + force / mass * h);
      }
      return v;
    }

    /// <summary>
    /// The slope the trainer is set to: descents at half their grade, since a trainer cannot
    /// push the rider, and the whole within -10% to 20%.
    /// </summary>
    public static double FlattenSlope(double slope) {
      if (slope < 0)
        slope *= 0.5;
      return Math.Clamp(slope, -0.10, 0.20);
    }
  }
}
