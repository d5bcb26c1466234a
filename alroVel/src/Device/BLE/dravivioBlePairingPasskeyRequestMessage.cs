namespace alroVel.Device.BLE
{
    /// <summary>
    /// Asks the user for the passkey a BLE device needs to pair.
    /// </summary>
    public class dravivioBlePairingPasskeyRequestMessage
    {
        public dravivioBlePairingPasskeyRequestMessage(dravivioIBleBondableDevice device, dravivioDeviceManager sender)
        {
            Device = device;
            Sender = sender;
        }

        public dravivioIBleBondableDevice Device { get; }

        public dravivioDeviceManager Sender { get; }
    }
}
