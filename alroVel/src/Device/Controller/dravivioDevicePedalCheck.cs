namespace alroVel.Device.Controller
{
    public static class dravivioDevicePedalCheck
    {
        /// <summary>
        /// Carries one advanced pedal data packet as the device sent it.
        /// </summary>
        public delegate void PedalAdvanceDataAction(byte[] data);
    }
}
