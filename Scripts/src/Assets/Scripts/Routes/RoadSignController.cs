using Assets.Scripts.Trainings.Controllers;
using UnityEngine;

namespace Assets.Scripts.Routes
{
    /// <summary>
    /// Road signs of an AR route, standing in roadSignLane (negative: the left side of the road).
    /// </summary>
    public class RoadSignController : MonoBehaviour
    {
        public float roadSignLane = 1f;

        public void Initialize(RouteTrainingController trainingController)
        {
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
