using System;
using System.IO;

namespace alroVel
{
    /// <summary>
    /// Settings of the backend; the folders default to the user's local application data.
    /// </summary>
    public static class dravivioApplicationBackendConfig
    {
        public static DirectoryInfo AppDataLocalDir { get; set; } = new DirectoryInfo(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alroVel"));

        public static DirectoryInfo DataDir { get; set; } = new DirectoryInfo(Path.Combine(AppDataLocalDir.FullName, "Data"));

        /// <summary>
        /// Turns Windows BLE off even where the platform supports it.
        /// </summary>
        public static bool WinBleNotSupported { get; set; }
    }
}
