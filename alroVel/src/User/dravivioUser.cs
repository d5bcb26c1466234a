using alroVel.User.Subscription;
using Newtonsoft.Json;

namespace alroVel.User
{
    /// <summary>
    /// A user of the application.
    /// </summary>
    public class dravivioUser
    {
        /// <summary>
        /// Weight in kg.
        /// </summary>
        public double Weight { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Loaded after login; not stored with the user.
        /// </summary>
        [JsonIgnore]
        public dravivioUserSubscription Subscription { get; set; }
    }
}
