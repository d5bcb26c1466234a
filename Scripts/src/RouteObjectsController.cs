/*
 * Enables only the child RouteObjects whose videoFrame lies up to 5000 frames ahead of the
 * controller's frame and whose camera distance, divided by the route scale, is at most 500,
 * re-checking at most once a second. The objects are collected once in Start, so children added
 * later are never checked.
 */
using System;
using UnityEngine;

/// <summary>
/// Pro tyhle objekty může být překročen obžrovací interval pro culling
/// </summary>
public class RouteObjectsController:MonoBehaviour
{
    RouteObject[] objectstoCheck;

    Assets.Scripts.Trainings.Controllers.RouteTrainingController trainingController;

    DateTime lastcheck = DateTime.MinValue;
    public void Start()
    {
        objectstoCheck = GetComponentsInChildren<RouteObject>();

        trainingController = FindObjectOfType<Assets.Scripts.Trainings.Controllers.RouteTrainingController>();
    }

    private void Update()
    {

        if (trainingController == null || trainingController.Route == null)
            return;

        // lastcheck starts at DateTime.MinValue, so the first Update always checks; a negative gap
        // (clock set back) also passes through.
        var sinceLastCheck = DateTime.UtcNow.Subtract(lastcheck).TotalSeconds;
        if  (sinceLastCheck >= 0 && sinceLastCheck < 1)
            return;// jen jednou za sekundu

        lastcheck = DateTime.UtcNow;


        foreach (RouteObject o in objectstoCheck)
        {
            // At frame 1000, an object at frame 7000 or 999 is disabled.
            if (o.videoFrame < trainingController.VideoFrame || o.videoFrame > trainingController.VideoFrame + 5000)// maximální resfresh range
            {
                o.gameObject.SetActive(false);
            }
            else {
                float vzdalenost = Vector3.Distance(Camera.main.transform.position, o.transform.position)/ trainingController.Route.scale;
                if (vzdalenost > 500)
                {
                    o.gameObject.SetActive(false);
                }
                else
                    o.gameObject.SetActive(true);
            }
        }
    }
}
