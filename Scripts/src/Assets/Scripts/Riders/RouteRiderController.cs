using System;
using Assets.Scripts.Trainings.Controllers;
using UnityEngine;

namespace Assets.Scripts.Riders {
  /// <summary>
  /// A rider's model on an AR route: placed on the road at the rider's distance, moved aside by
  /// its lane (lanes lead to the middle of the road), with a title above it.
  /// </summary>
  public class RouteRiderController : MonoBehaviour {
    /// <summary>
    /// Riders closer than this (metres along the road) collide and need a lane between them.
    /// </summary>
    public const float RiderLength = 2.0f;

    public GameObject nameGameObject;
    public int titleLayerMask = ~0;
    public bool showTitle;

    public IRouteRider Rider { get; set; }
    public float Lane { get; set; }
    public float LaneChangeVector { get; set; }
    public float LaneWidth { get; set; }
    public float LaneCamera { get; set; }

    private RouteTrainingController trainingController;

    /// <summary>
    /// The lane shift (in lanes) this rider needs to clear the other: 1 when they overlap along
    /// the road, else 0.
    /// </summary>
    public float GetCollisionParameter(RouteRiderController other) {
      return Math.Abs(Rider.RouteDistance - other.Rider.RouteDistance) < RiderLength ? 1f : 0f;
    }

    private void LateUpdate() {
      if (Rider == null)
        return;
      if (trainingController == null)
        trainingController = FindObjectOfType<RouteTrainingController>();
      if (trainingController == null || !trainingController.Initialized)
        return;

      var route = trainingController.Route;
      var frame = route.GetFrameForDistance(Rider.RouteDistance);
      var rotation = route.GetTrajectoryOrientation(frame);
      var side = (Lane + LaneCamera) * LaneWidth * route.scale * (route.LeftHanded ? 1 : -1);

      transform.position = route.GetCameraPosition(frame) + (rotation * (Vector3.right * side - Vector3.up * route.routeYOffset));
      transform.rotation = rotation;
      transform.localScale = Vector3.one * route.RiderScale;

      if (nameGameObject != null) {
        var title = nameGameObject.GetComponent<Renderer>();
        if (title != null)
          title.enabled = showTitle;
      }
    }
  }
}
