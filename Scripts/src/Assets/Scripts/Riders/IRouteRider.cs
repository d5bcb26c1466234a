using UnityEngine;

namespace Assets.Scripts.Riders {
  /// <summary>
  /// A rider on the route, as the route and its models see it.
  /// </summary>
  public interface IRouteRider {
    int ID { get; }
    float RouteDistance { get; }
    bool IsAtFinish { get; }
    Color Color { get; }
  }
}
