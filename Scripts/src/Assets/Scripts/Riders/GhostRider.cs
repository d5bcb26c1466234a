using Assets.Scripts.Trainings.Samples;

namespace Assets.Scripts.Riders {
  /// <summary>
  /// A rider the computer rides along the route at the power of its current sample, as a route
  /// rider at full reality.
  /// </summary>
  public class GhostRider : RouteRealRider {
    public GhostRider() : base(0) {
    }

    public void SetCurrentSample(Sample sample) {
      currentValues[sample.type] = sample.value;
    }
  }
}
