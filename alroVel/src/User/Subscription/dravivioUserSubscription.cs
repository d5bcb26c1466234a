using System;
using System.IO;
using alroVel.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace alroVel.User.Subscription
{
    /// <summary>
    /// The subscription of a user on this machine, Inactive until LoadFromStorage finds a stored
    /// record for this user and machine: Users/{id}/Subscription/Subscription.json under the data
    /// folder, {"Type": ..., "CheckHash": ...}, whose CheckHash is the save hash of the user id,
    /// the type and the machine fingerprint. Any other record leaves it Inactive.
    /// </summary>
    public class dravivioUserSubscription
    {
        private const string StorageFile = "Subscription.json";

        private readonly dravivioUser user;
        private readonly string fingerprint;

        public dravivioUserSubscription(dravivioUser user, string fingerprint)
        {
            this.user = user;
            this.fingerprint = fingerprint;
            Type = dravivioUserSubscriptionType.Inactive;
        }

        public dravivioUserSubscriptionType Type { get; private set; }

        public void LoadFromStorage()
        {
            Type = dravivioUserSubscriptionType.Inactive;

            var dir = dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Subscription");
            var file = new FileInfo(Path.Combine(dir.FullName, StorageFile));
            if (!file.Exists)
                return;

            JObject stored;
            try
            {
                stored = JObject.Parse(File.ReadAllText(file.FullName));
            }
            catch (JsonException)
            {
                return;
            }

            if (Enum.TryParse((string)stored["Type"], out dravivioUserSubscriptionType type)
                && (string)stored["CheckHash"] == dravivioSaveCheckValidator.GetSaveHash(user.Id + "\n" + type + "\n" + fingerprint))
            {
                Type = type;
            }
        }
    }
}
