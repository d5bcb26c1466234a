/*
 * A command result whose Success is always false and which carries a message.
 */
namespace alroVel.Device.Command
{
    public class dravivioDeviceCommandFailResult : dravivioDeviceCommandResult
    {
        public dravivioDeviceCommandFailResult(string message)
            : base(false)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
