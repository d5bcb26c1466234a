using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using alroVel.Device.Command;

namespace alroVel.Device.BLE {
    public class TechnogymBleController : BleDeviceController {
        public TechnogymBleController(BleDeviceBase device) : base(device) {
            Clock = Stopwatch.StartNew();
        }

        /// <summary>
        ///     A measure of time that passed since the start of microcontroller.
        /// </summary>
        private Stopwatch Clock { get; }

        /// <summary>
        ///     Total bike weight in kilograms.
        /// </summary>
        private double CurrentBikeWeight {
            get { return (Settings as dravivioDeviceUserDefinedEnvironment)?.Bike.Weight ?? 11; }
        }

        /// <summary>
        ///     User weight in kilograms.
        /// </summary>
        private double CurrentUserWeight {
            get { return (Settings as dravivioDeviceUserDefinedEnvironment)?.User.Weight ?? Settings?.Weight ?? 75; }
        }

        public static byte[] TargetPowerCommand(int targetPower) {
            var cmd1 = BitConverter.GetBytes(PowerFlags);
            var cmd2 = BitConverter.GetBytes(RawPower(targetPower));

            // Four bytes: flags then power, each as two bytes.
            return new[] {cmd1[0], cmd1[1], cmd2[0], cmd2[1]};
        }

        /// <summary>
        ///     Target slope command.
        /// </summary>
        /// <param name="targetSlope">Target slope.</param>
        /// <param name="totalWeight">User weight + bike weight.</param>
        /// <param name="windSpeed">Wind speed.</param>
        /// <param name="windResistance">Wind resistance.</param>
        /// <param name="rollingResistance">Rolling resistance.</param>
        public static byte[] TargetSlopeCommand(double targetSlope, double totalWeight, double windSpeed,
                                                double windResistance, double rollingResistance) {
            var cmd1 = BitConverter.GetBytes(SlopeFlags);
            var cmd2 = BitConverter.GetBytes(RawSlope(targetSlope));
            // Weight is sent in tenths of a kilogram: 86 kg gives 860.
            var tw = BitConverter.GetBytes((ushort) MathHelper.Clamp(totalWeight * 10, 0, ushort.MaxValue));
            // Rolling resistance is in thousandths: 0.004 gives 4; values above 0.255 clamp to
            // 255.
            var rr = (byte) MathHelper.Clamp(rollingResistance * 1000, 0, byte.MaxValue);
            // Wind resistance is in hundredths: 0.52 gives 52.
            var wr = (byte) MathHelper.Clamp(windResistance * 100, 0, byte.MaxValue);
            // Wind speed is in tenths, clamped to 0..255, so negative values become 0.
            var ws = (byte) MathHelper.Clamp(windSpeed * 10, 0, byte.MaxValue);

            // Layout is flags, slope, weight (each two bytes, little-endian from BitConverter on
            // typical hosts), then three single bytes, nine bytes in all.
            return new[] {cmd1[0], cmd1[1], cmd2[0], cmd2[1], tw[0], tw[1], rr, wr, ws};
        }

        /// <summary>
        ///     Called when device is disconnected.
        /// </summary>
        public override void DeviceDisconnected() {
            base.DeviceDisconnected();
            // Reset all fields
            runningCPOperation = null;
            // Clearing confirmed values and the timer makes the stored targets be sent immediately
            // after reconnection.
            targetPowerOnDevice = null;
            targetSlopeOnDevice = null;
            lastResistanceSetTimestamp = 0;
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands() {
            var list = new List<dravivioDeviceCommandType>();
            list.AddRange(base.GetSupportedCommands());

            list.Add(dravivioDeviceCommandType.SetSlope);
            list.Add(dravivioDeviceCommandType.SetPower);

            return list.ToArray();
        }

        public override void ReceiveData(Guid characteristic, byte[] data) {
            base.ReceiveData(characteristic, data);
            // Invalidate the running CP command
            TryInvalidateRunningCPOperation();

            // The echo on the simulation characteristic is what confirms a command; other
            // characteristics only trigger the send loop.
            if (characteristic == BleApi.GUID_CHAR_TECHNOGYM_ST_SIMULATION) ProcessControlPointMessage(data);

            // Start resistance set loop
            SendResistance();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd) {
            if (cmd == null || !GetSupportedCommands().Contains(cmd.CommandType))
                return false;

            switch (cmd.CommandType) {
                case dravivioDeviceCommandType.SetPower:

                    // Test if negotiated power (targetPowerOnDevice) is different from requested power (cmd.Parameter)
                    if (cmd.Parameter == null) return false;
                    // The parameter must be a boxed int for this unboxing cast to succeed.
                    var rawPower = RawPower((int) cmd.Parameter);
                    // A value the trainer already confirmed is not resent while power mode holds;
                    // a differing request, or one leaving slope mode, resets the gap timer to force
                    // an immediate send.
                    if (targetPowerOnDevice != rawPower || targetPower == null) {
                        targetSlope = null; // Deactivate slope mode
                        targetPower = RawPower((int) cmd.Parameter);
                        // Zero timestamp makes elapsed time exceed the minimal gap on the next
                        // ReceiveData.
                        lastResistanceSetTimestamp = 0; // Set the resistance NOW!
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;

                case dravivioDeviceCommandType.SetSlope:
                    // Test if negotiated slope (targetSlopeOnDevice) is different from requested slope (cmd.Parameter)
                    if (cmd.Parameter == null) return false;
                    // The parameter must be a boxed float; a boxed double would make this unboxing
                    // cast throw.
                    var rawSlope = RawSlope((float) cmd.Parameter);
                    // Comparison is on the raw tenths value, so 2.04% and 2.0% both give 20 and
                    // count as equal.
                    if (targetSlopeOnDevice != rawSlope || targetSlope == null) {
                        targetPower = null; // Deactivate resistance mode
                        targetSlope = (float) cmd.Parameter;
                        lastResistanceSetTimestamp = 0; // Set the resistance NOW!
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                default:
                    base.StartCommand(cmd);
                    break;
            }

            return true;
        }

        /// <summary>
        ///     Converts watts to a raw power value. (Power is sent to bike as 2 byte value)
        /// </summary>
        /// <param name="power">Power in watts.</param>
        /// <returns>Raw power (2 bytes)</returns>
        private static ushort RawPower(int power) {
            // Negative watts become 0; values above 65535 become 65535.
            return (ushort) MathHelper.Clamp(power, ushort.MinValue, ushort.MaxValue);
        }

        /// <summary>
        ///     Converts slope (in percect) to a one decimal point number and finally multiply by ten.
        /// </summary>
        /// <param name="slope">Slope in percent.</param>
        /// <returns>Result of previous operation.</returns>
        private static short RawSlope(double slope) {
            // Slope is sent in tenths of a percent: 5.5% gives 55, -3.2% gives -32.
            return (short) Math.Round(MathHelper.Clamp(slope * 10, short.MinValue, short.MaxValue));
        }

        /// <summary>
        ///     Resistance set timeout in milliseconds if target power/slope did not change. The server probably kills its
        ///     session if does not receive
        ///     at least one CP command every 600 ms but we use 30 seconds timeout just to be sure that the server is still
        ///     there but does not
        ///     stream current power at that moment
        /// </summary>
        private static readonly long KeepAliveResistanceSetTimeGap = 30000;

        /// <summary>
        ///     Minimal resistance set timeout in milliseconds. CP commands need to be spaced at least 1000 ms otherwise the bike
        ///     will behave like it
        ///     is jammed.
        /// </summary>
        private static readonly long MinimalResistanceSetTimeGap = 1000;

        /// <summary>
        ///     Flags for Control Point command of Set Target Slope
        /// </summary>
        private const ushort SlopeFlags = 0x1E9;

        /// <summary>
        ///     Flags for Control Point command of Set Target Power
        /// </summary>
        private const ushort PowerFlags = 0x100;

        /// <summary>
        ///     An outcome power from control point message sent to control point char.
        /// </summary>
        private int? targetPower;

        /// <summary>
        ///     Target power that has been set via ReceiveData method.
        /// </summary>
        private short? targetPowerOnDevice;

        /// <summary>
        ///     Target slope master command for control point.
        /// </summary>
        private double? targetSlope;

        /// <summary>
        ///     Target slope that has been set via ReceiveData method.
        /// </summary>
        private short? targetSlopeOnDevice;

        /// <summary>
        ///     CP operation that is currently running. This is not necessarily command sent after GUI request that has set
        ///     power/slope. This
        ///     may be command that keep the device in the slope or power mode.
        /// </summary>
        private ControlPointOperation? runningCPOperation;

        #region Timers

        /// <summary>
        ///     Timestamp of last SetTargetPower or SetTargetSlope call. Used to meet minimal time restriction between commands
        ///     that bike Operation Control Point can't handle more often than 1000 ms.
        /// </summary>
        private long lastResistanceSetTimestamp;

        #endregion

        private struct ControlPointOperation {
            public ControlPointOperation(byte[] message, long timestamp) {
                Message = message;
                Timestamp = timestamp;
            }

            /// <summary>
            ///     A commanda that is sent to device.
            /// </summary>
            public byte[] Message { get; }

            /// <summary>
            ///     Timestamp of command.
            /// </summary>
            public long Timestamp { get; }

            /// <summary>
            ///     Determines whether the gicen timestamp is after <seealso cref="Timestamp" /> plus
            ///     <seealso cref="OperationTimeout" />
            /// </summary>
            /// <param name="timestamp"></param>
            /// <returns></returns>
            public bool IsExpired(long timestamp) {
                // Expired only strictly after 3000 ms; at exactly 3000 ms it is still running.
                return timestamp - Timestamp > OperationTimeout;
            }

            /// <summary>
            ///     If device does not respond within this time, we treat it as non-existent command
            /// </summary>
            public static readonly long OperationTimeout = 3000;
        }
        #region SendingResistance

        /// <summary>
        ///     Prepare and send Slope/Power command.
        /// </summary>
        private void SendResistance() {
            if (!CanSendCPCommand()) return;

            // Both thresholds compare against the same timestamp, so power and slope share one
            // spacing and keep-alive timer.
            var elapsedTime = Clock.ElapsedMilliseconds - lastResistanceSetTimestamp;

            if (targetPower != null) {
                var targetPowerRaw = RawPower(targetPower.Value);
                // If power is the same, then try it again on timeout (KeepAliveResistanceSetTimeGap)
                if (targetPowerRaw != targetPowerOnDevice && elapsedTime > MinimalResistanceSetTimeGap ||
                    elapsedTime > KeepAliveResistanceSetTimeGap) {
                    SetTargetPower(targetPower.Value);
                    // Power takes precedence; since StartCommand clears the other target, normally
                    // only one of the two is set.
                    return;
                }
            }

            if (targetSlope != null) {
                var targetSlopeRaw = RawSlope(targetSlope.Value);
                // If slope setting changed, message it now. Otherwise don't spam to much, but lets try to Control Point
                // command secretly on timeout.
                if (targetSlopeRaw != targetSlopeOnDevice && elapsedTime > MinimalResistanceSetTimeGap ||
                    elapsedTime > KeepAliveResistanceSetTimeGap) SetTargetSlope(targetSlope.Value);
            }
        }

        /// <summary>
        ///     Send resistance to the bike using ControlPoint.
        /// </summary>
        /// <param name="power">Target power in watts.</param>
        private void SetTargetPower(int power) {
            // Even if set is unsuccessfull, treat the resistance as set (otherwise retries will stack)
            lastResistanceSetTimestamp = Clock.ElapsedMilliseconds;

            var command = TargetPowerCommand(power);

            // Prepare running operation structure
            runningCPOperation = new ControlPointOperation(command, Clock.ElapsedMilliseconds);

            if (!Device.WriteCharacteristicData(BleApi.GUID_CHAR_TECHNOGYM_ST_SIMULATION, command, true, false))
                runningCPOperation = null; // Clear the operation if command was not sent
        }

        /// <summary>
        ///     Send slope to the bike.
        /// </summary>
        /// <param name="slope">Target slope in percent.</param>
        private void SetTargetSlope(double slope) {
            // Even if set is unsuccessfull, treat the resistance as set (otherwise retries will stack)
            lastResistanceSetTimestamp = Clock.ElapsedMilliseconds;

            // Wind speed 0, wind resistance 0.52 and rolling resistance 0.004 are fixed; total
            // weight defaults to 75 + 11 = 86 kg when no user settings exist.
            var command = TargetSlopeCommand(slope, CurrentUserWeight + CurrentBikeWeight, 0.0, 0.52, 0.004);

            // Prepare running operation structure
            runningCPOperation = new ControlPointOperation(command, Clock.ElapsedMilliseconds);

            if (!Device.WriteCharacteristicData(BleApi.GUID_CHAR_TECHNOGYM_ST_SIMULATION, command, true, false))
                runningCPOperation = null; // Clear the operation if command was not sent
        }
        #endregion

        #region BleHandling

        /// <summary>
        ///     Test if Control Point request may be sent via BLE to bike.
        /// </summary>
        /// <returns>True if request may be sent.</returns>
        private bool CanSendCPCommand() {
            // Only one control point operation may be in flight; a new one waits for the echo or
            // the timeout.
            return Device.ConnectionStatus == dravivioDeviceConnectionStatus.Connected && runningCPOperation == null &&
                   Device?.SupportCharacteristic(BleApi.GUID_CHAR_TECHNOGYM_ST_SIMULATION) == true;
        }

        /// <summary>
        ///     Parse message obtained from Control Point and store last target slope/power in tenths of percent / watts.
        /// </summary>
        /// <param name="data">Data to be parsed.</param>
        private void ProcessControlPointMessage(byte[] data) {
            // Any message on this characteristic ends the running operation, even one too short to
            // parse.
            runningCPOperation = null;

            // At least flags and a two-byte value are needed.
            if (data == null || data.Length < 4) return;

            var flags = BitConverter.ToUInt16(data, 0);

            // The confirmed value replaces the other mode's value, since the trainer holds only
            // one mode at a time.
            if (flags == SlopeFlags) {
                targetPowerOnDevice = null;
                targetSlopeOnDevice = BitConverter.ToInt16(data, 2);
            } else if (flags == PowerFlags) {
                targetSlopeOnDevice = null;
                // Power is read as signed, so a confirmed value above 32767 never equals the
                // unsigned RawPower result.
                targetPowerOnDevice = BitConverter.ToInt16(data, 2);
            }
        }

        #endregion

        /// <summary>
        ///     Clear running CP operation if it has timeouted.
        /// </summary>
        private void TryInvalidateRunningCPOperation() {
            // A command the trainer has not echoed within OperationTimeout is dropped, otherwise
            // CanSendCPCommand would stay false and no further commands would ever be sent.
            if (runningCPOperation?.IsExpired(Clock.ElapsedMilliseconds) == true)
                runningCPOperation = null;
        }
    }
}
