// Stand-in for the Windows BLE stack: the pairing kinds and the pairing request an application
// answers while a device pairs.
namespace WindowsBle
{
    public enum BleDevicePairingKinds
    {
        JustWorks,
        ConfirmOnly,
        DisplayPin
    }

    public class BleDevicePairingRequestedEventArgs
    {
        internal BleDevicePairingRequestedEventArgs(BleDevicePairingKinds kind)
        {
            PairingKind = kind;
        }

        public BleDevicePairingKinds PairingKind { get; }

        internal bool Accepted { get; private set; }

        internal string Pin { get; private set; }

        public void Accept()
        {
            Accepted = true;
        }

        public void Accept(string pin)
        {
            Accepted = true;
            Pin = pin;
        }

        /// <summary>
        /// Pairing goes on once the handler returns, so a handler that answered later (after a
        /// wait of its own) has nothing left to release here.
        /// </summary>
        public void Complete()
        {
        }
    }
}
