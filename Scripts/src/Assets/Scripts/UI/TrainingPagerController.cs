using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The pages shown beside the ride; of them the statistics page is made from its prefab, when
    /// one is set.
    /// </summary>
    public class TrainingPagerController : MonoBehaviour
    {
        public GameObject statisticsPagePrefab;

        private GameObject statisticsPage;

        public void CreatePages()
        {
            if (statisticsPagePrefab != null && statisticsPage == null)
                statisticsPage = Instantiate(statisticsPagePrefab, transform);
        }

        public void DestroyPages()
        {
            if (statisticsPage != null)
                Destroy(statisticsPage);
            statisticsPage = null;
        }

        public GameObject GetStatisticsPageGameObject()
        {
            return statisticsPage;
        }
    }
}
