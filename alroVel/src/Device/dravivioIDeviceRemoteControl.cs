/*
 * Button actions a device raises through the OnRemoteControlAction event of
 * dravivioIDeviceRemoteControl, each with a sender; None is the default value.
 */
namespace alroVel.Device
{
    public enum RemoteControlActionType
    {
        None,
        Left,
        LeftLong,
        Right,
        RightLong,
        Middle,
        MiddleLong,
        Space
    }

    public delegate void RemoteControlAction(object sender, RemoteControlActionType action);

    /// <summary>
    /// A device whose buttons drive the application.
    /// </summary>
    public interface dravivioIDeviceRemoteControl
    {
        event RemoteControlAction OnRemoteControlAction;
    }
}
