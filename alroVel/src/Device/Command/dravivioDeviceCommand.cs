using System;

namespace alroVel.Device.Command
{
    public delegate void dravivioDeviceCommandAction(dravivioDevice device, dravivioDeviceCommand command);

    /// <summary>
    /// A command for a device. The parameter is a boxed int (watts) for SetPower and a boxed float
    /// (percent) for SetSlope; the device finishes the command once, through FinishHandler.
    /// </summary>
    public class dravivioDeviceCommand
    {
        private readonly Action<dravivioDevice, dravivioDeviceCommandResult> onFinished;

        public dravivioDeviceCommand(dravivioDeviceCommandType commandType, object parameter = null,
                                     Action<dravivioDevice, dravivioDeviceCommandResult> onFinished = null)
        {
            CommandType = commandType;
            Parameter = parameter;
            this.onFinished = onFinished;
        }

        public dravivioDeviceCommandType CommandType { get; }

        public object Parameter { get; }

        public void FinishHandler(dravivioDevice device, dravivioDeviceCommandResult result)
        {
            onFinished?.Invoke(device, result);
        }
    }
}
