using Assets.Scripts.Messaging.Data;
using UnityEngine;

namespace Assets.Scripts.Settings
{
    /// <summary>
    /// Holds the user's settings, as last received from the desktop app.
    /// </summary>
    public class SettingsController : MonoBehaviour
    {
        public SettingsData Settings { get; set; } = new SettingsData();
    }
}
