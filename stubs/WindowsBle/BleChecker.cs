// Stand-in for the Windows BLE stack: the check for BLE support and the adapter's state. The
// simulated stack is always present; the adapter state is what BlePeripherals.AdapterState says.
using System.Threading.Tasks;

namespace WindowsBle
{
    public enum BleState
    {
        Unstated,
        Unknown,
        Off,
        Available
    }

    public static class BleChecker
    {
        public static bool IsBleSupported() => true;

        public static Task<BleState> GetBleState() => Task.FromResult(BlePeripherals.AdapterState);
    }
}
