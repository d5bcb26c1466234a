/*
 * Switches the route map on and off; Initialize hands over the map's camera, and SetActive then
 * toggles the map object, that camera and IsActive together.
 */
using Assets.Scripts.Trainings.Controllers;
using UnityEngine;

namespace Assets.Scripts.Map
{
    /// <summary>
    /// The map of the route, seen through its own camera.
    /// </summary>
    public class MapController : MonoBehaviour
    {
        private Camera mapCamera;

        public bool IsActive { get; private set; }

        public void Initialize(RouteTrainingController trainingController, Camera camera)
        {
            mapCamera = camera;
        }

        public void SetActive(bool active)
        {
            IsActive = active;
            gameObject.SetActive(active);
            // Without a camera from Initialize, only the object and the flag change.
            if (mapCamera != null)
                mapCamera.enabled = active;
        }
    }
}
