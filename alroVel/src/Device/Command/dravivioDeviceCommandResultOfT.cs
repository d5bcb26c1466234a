/*
 * A command result that also carries a value of type T, set together with the success flag.
 */
namespace alroVel.Device.Command
{
    public class dravivioDeviceCommandResult<T> : dravivioDeviceCommandResult
    {
        public dravivioDeviceCommandResult(bool success, T value)
            : base(success)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
