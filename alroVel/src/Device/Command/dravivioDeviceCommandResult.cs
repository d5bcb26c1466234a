/*
 * The outcome of a device command, holding only whether it succeeded.
 */
namespace alroVel.Device.Command
{
    public class dravivioDeviceCommandResult
    {
        public dravivioDeviceCommandResult(bool success)
        {
            Success = success;
        }

        public bool Success { get; }
    }
}
