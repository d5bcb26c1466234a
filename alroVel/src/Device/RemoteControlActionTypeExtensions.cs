namespace alroVel.Device
{
    /// <summary>
    /// Groups remote-control action types into dialogue buttons. Short and long presses count the
    /// same.
    /// </summary>
    public static class RemoteControlActionTypeExtensions
    {
        /// <summary>
        /// returns true if this action's type is a dialogue left action
        /// </summary>
        /// <param name="thiz"></param>
        /// <returns></returns>
        public static bool IsDialogLeft(this RemoteControlActionType thiz) => thiz == RemoteControlActionType.Left || thiz == RemoteControlActionType.LeftLong;

        /// <summary>
        /// returns true if this action's type is a dialogue right action
        /// </summary>
        /// <param name="thiz"></param>
        /// <returns></returns>
        public static bool IsDialogRight(this RemoteControlActionType thiz) => thiz == RemoteControlActionType.Right || thiz == RemoteControlActionType.RightLong;

        /// <summary>
        /// returns true if this action's type is a default dialogue action
        /// </summary>
        /// <param name="thiz"></param>
        /// <returns></returns>
        public static bool IsDialogDefault(this RemoteControlActionType thiz) => thiz == RemoteControlActionType.None || thiz == RemoteControlActionType.Space;
    }
}
