using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings.Controllers;
using UnityEngine;

namespace Assets.Scripts.UI.Statistics
{
    /// <summary>
    /// The statistics page of the ride, in the user's units.
    /// </summary>
    public class StatisticsScript : MonoBehaviour
    {
        public void Initialize(RouteTrainingController trainingController, UnitSystem unitSystem)
        {
        }
    }
}
