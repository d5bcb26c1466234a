// Stands in for the BlueGiga USB BLE dongle and its driver.
using System;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// The one dongle controller of the process, made on first use of Instance; Dispose releases
    /// it, so the next Instance opens a new one.
    /// </summary>
    public class dravivioBlueGigaHWController : IDisposable
    {
        private static dravivioBlueGigaHWController instance;

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        public static dravivioBlueGigaHWController Instance
        {
            get { return instance ?? (instance = new dravivioBlueGigaHWController()); }
        }

        public void Dispose()
        {
            if (instance == this)
                instance = null;
        }
    }
}
