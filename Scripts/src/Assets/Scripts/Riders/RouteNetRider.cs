using System;
using Assets.Scripts.Trainings;
using UnityEngine;

namespace Assets.Scripts.Riders {
  /// <summary>
  /// A rider riding the route on another machine. Its distance and speed come over the network;
  /// between those updates it goes on at its last speed.
  /// </summary>
  public class RouteNetRider : IRouteRider {
    public int UserID { get; private set; }
    public int ID { get; set; }
    public Sex Sex { get; private set; }
    public Color Color { get; set; }

    public Route Route { get; private set; }
    public float RouteDistance { get; set; }
    public float Speed { get; set; }

    public bool IsAtFinish {
      get { return RouteDistance >= Route.Length; }
    }

    public RouteNetRider(int userID, Sex sex) {
      UserID = userID;
      Sex = sex;
    }

    public void Initialize(Training training, Route route) {
      Route = route;
    }

    public void Dispose() {
      Speed = 0.0f;
    }

    public void Update() {
      RouteDistance = Math.Min(RouteDistance + Speed * Time.deltaTime, Route.Length);
    }

    public void LateUpdate() {
    }
  }
}
