/*
 * Turns remote-control button reports into events. The first byte received on
 * BleApi.GUID_CHAR_NORDIC_UART_RX is a bitmask, and each set button bit raises one
 * RemoteControlAction through onRemoteControlAction, the field behind OnRemoteControlAction.
 */
using alroVel.Device.BLE.Characteristicdata;
using System;

namespace alroVel.Device.BLE
{
    public class RemoteControlBleController : BleDeviceController, dravivioIDeviceRemoteControl
    {
        /// <summary>
        /// IsRemoteControlName lowercases the name before the substring test, so this constant must
        /// stay lowercase; "MultiRemote-1" matches.
        /// </summary>
        public const string DeviceNameLowerCase = "multiremote";
        public const string ManufacturerNameLowerCase = "o_synce";

        /// <summary>
        /// A remote control is known by its name, whichever BLE stack hears it.
        /// </summary>
        public static bool IsRemoteControlName(string deviceName) => deviceName?.ToLower().Contains(DeviceNameLowerCase) == true;

        public RemoteControlBleController(BleDeviceBase device) : base(device)
        {

        }

        /// <summary>
        /// Base handling runs first. Events go out only when there is a subscriber, and in that
        /// case data must hold at least one byte or indexing throws.
        /// </summary>
        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);
            if (characteristic == BleApi.GUID_CHAR_NORDIC_UART_RX)
            {
                if (onRemoteControlAction != null)
                {
                    // Bits 0–2 are short presses and bits 4–6 long presses; bits 3 and 7 are
                    // ignored. Several set bits raise several events in the order below, so 0x05
                    // gives Right and then Left.
                    if ((data[0] & 0x01) > 0)
                    {
                        onRemoteControlAction.Call(new object[] { this, RemoteControlActionType.Right });
                    }
                    if ((data[0] & 0x02) > 0)
                    {
                        onRemoteControlAction.Call(new object[] { this, RemoteControlActionType.Middle });
                    }
                    if ((data[0] & 0x04) > 0)
                    {
                        onRemoteControlAction.Call(new object[] { this, RemoteControlActionType.Left });
                    }
                    if ((data[0] & 0x10) > 0)
                    {
                        onRemoteControlAction.Call(new object[] { this, RemoteControlActionType.RightLong });
                    }
                    if ((data[0] & 0x20) > 0)
                    {
                        onRemoteControlAction.Call(new object[] { this, RemoteControlActionType.MiddleLong });
                    }
                    if ((data[0] & 0x40) > 0)
                    {
                        onRemoteControlAction.Call(new object[] { this, RemoteControlActionType.LeftLong });
                    }
                }
            }
        }

        /// <summary>
        /// The public event's add and remove forward to this field. ReceiveData calls it with the
        /// controller and the action type.
        /// </summary>
        protected dravivioWeakEvent<RemoteControlAction> onRemoteControlAction;
        public event RemoteControlAction OnRemoteControlAction
        {
            add { onRemoteControlAction += value; }
            remove { onRemoteControlAction -= value; }
        }       
    }
}
