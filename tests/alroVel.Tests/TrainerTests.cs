/*
 * Drives BLE trainer controllers on connected test peripherals through the device command API. It
 * covers which commands a controller supports and how a command finishes only once. For
 * TechnogymBleController it checks the control-point messages with their echo handshake, the
 * resend timeout and the slope message; for PowerBeamBleController it checks roll-down calibration
 * states. Writes to a peripheral are collected in order, so a test can take them one at a time or
 * assert that none came. Timing matters: tests sleep past the controller's spacing and resend
 * timeout, and one test moves a private start time by reflection.
 */
using System;
using System.Reflection;
using System.Threading;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.Command;
using alroVel.Device.WinBle;
using alroVel.User;
using alroVel.User.Bike;
using WindowsBle;
using Xunit;
using CalibrationType = alroVel.Device.Controller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType;
using Status = alroVel.Device.Controller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus;
using static alroVel.Device.Command.dravivioDeviceCommandType;

namespace alroVel.Tests
{
    public class TrainerTests
    {
        /// <summary>
        /// The simulation characteristic the Technogym controller writes its messages to and on
        /// which the peripheral echoes them back.
        /// </summary>
        static readonly Guid Sim = BleApi.GUID_CHAR_TECHNOGYM_ST_SIMULATION;
        static readonly Guid PowerChar = BleApi.GUID_CHAR_CYCLING_POWER_MEASUREMENT;

        /// <summary>
        /// Builds a peripheral with the writable, notifying simulation characteristic and a power
        /// measurement characteristic, connects it with a Technogym controller, and passes back the
        /// peripheral and its write queue.
        /// </summary>
        static WinBleDevice Technogym(out BlePeripheral peripheral, out System.Collections.Concurrent.BlockingCollection<byte[]> writes)
        {
            peripheral = BleRig.Peripheral("Technogym", out writes);
            peripheral.AddService(BleApi.GUID_TECHNOGYM).AddCharacteristic(Sim, BleCharacteristicFlags.Write | BleCharacteristicFlags.Notify);
            peripheral.AddService(BleApi.GUID_POWER).AddCharacteristic(PowerChar, BleCharacteristicFlags.Notify);
            return BleRig.Connect(peripheral, d => new TechnogymBleController(d), Sim);
        }

        [Fact]
        public void CommandsFollowTheControllerAndFinishOnce()
        {
            var device = Technogym(out _, out _);
            Assert.True(device.SupportCommandType(SetPower));
            Assert.True(device.SupportCommandType(SetSlope));
            Assert.False(device.SupportCommandType(StartRollDownCalibration));

            int handled = 0, finished = 0;
            device.CommandFinished += (d, c) => finished++;
            // Roll-down calibration is not supported here, so starting it returns false and its
            // handler never runs; handled only reaches 1 later, through the pending command.
            Assert.False(device.StartCommand(new dravivioDeviceCommand(StartRollDownCalibration, null, (d, r) => handled++)));

            // The controller leaves a power command without watts pending; starting it again is refused.
            var pending = new dravivioDeviceCommand(SetPower, null, (d, r) => handled++);
            Assert.False(device.StartCommand(pending));
            Assert.False(device.StartCommand(pending));
            device.FinishCommandWithResult(pending, new dravivioDeviceCommandResult(true));
            // The second finish is ignored, so the handler and CommandFinished each run once.
            device.FinishCommandWithResult(pending, new dravivioDeviceCommandResult(true));
            Assert.Equal((1, 1), (handled, finished));

            // This command has no handler of its own, so only CommandFinished advances.
            Assert.True(BleRig.Run(device, SetPower, 150).Success);
            Assert.Equal((1, 2), (handled, finished));
        }

        [Fact]
        public void TechnogymWritesControlPointMessagesAndWaitsForTheEcho()
        {
            var device = Technogym(out var peripheral, out var writes);
            // A cycling power measurement. The device then reports 100 as its power, and each such
            // notification gives the controller a chance to write its next message.
            Action sendPower = () => peripheral.Notify(PowerChar, new byte[] { 0, 0, 100, 0 });
            // Messages are spaced at least 1 s from the controller's start.
            Thread.Sleep(1100);

            Assert.True(BleRig.Run(device, SetPower, 200).Success);
            sendPower();
            // The requested 200 appears as the third byte of the first message.
            Assert.Equal(new byte[] { 0x00, 0x01, 200, 0 }, BleRig.NextWrite(writes));
            Assert.Equal(100, device.GetCurrentValueByAttribute(dravivioAttribute.Power).Value);

            // No second message before the echo...
            BleRig.Run(device, SetPower, 250);
            sendPower();
            BleRig.NoWrite(writes);
            // ...which lets it go,
            peripheral.Notify(Sim, new byte[] { 0x00, 0x01, 200, 0 });
            Assert.Equal(new byte[] { 0x00, 0x01, 250, 0 }, BleRig.NextWrite(writes));
            // and the echo of the target stops the sending.
            peripheral.Notify(Sim, new byte[] { 0x00, 0x01, 250, 0 });
            sendPower();
            BleRig.NoWrite(writes);

            // Slope drops the power target: 5.5 % and 75 + 11 kg without a user-defined environment.
            BleRig.Run(device, SetSlope, 5.5f);
            sendPower();
            var slope = new byte[] { 0xE9, 0x01, 55, 0, 0x5C, 0x03, 4, 52, 0 };
            Assert.Equal(slope, BleRig.NextWrite(writes));
            // Without an echo the message is sent again after the 3 s timeout.
            Thread.Sleep(3100);
            sendPower();
            Assert.Equal(slope, BleRig.NextWrite(writes));

            // The confirmed power asked for again before the slope's echo takes power mode back.
            BleRig.Run(device, SetPower, 250);
            peripheral.Notify(Sim, new byte[] { 0xE9, 0x01, 55, 0 });
            Assert.Equal(new byte[] { 0x00, 0x01, 250, 0 }, BleRig.NextWrite(writes));
            peripheral.Notify(Sim, new byte[] { 0x00, 0x01, 250, 0 });
            // A user-defined environment replaces the default weights: a 70 kg rider and a 9 kg
            // bike give 79 kg instead of 86, which changes the written slope message.
            device.Settings = new dravivioDeviceUserDefinedEnvironment(new dravivioUser { Weight = 70 }, new dravivioBike { Weight = 9 });
            BleRig.Run(device, SetSlope, -4.2f);
            sendPower();
            // A negative slope is also sent on the next power notification once the previous
            // message was echoed.
            Assert.Equal(new byte[] { 0xE9, 0x01, 0xD6, 0xFF, 0x16, 0x03, 4, 52, 0 }, BleRig.NextWrite(writes));
        }

        [Fact]
        public void PowerBeamRollDownCalibration()
        {
            var cp = BleApi.GUID_CHAR_CYCLEOPS_CONTROLPOINT;
            var csc = BleApi.GUID_CHAR_CSC_MEASUREMENT;
            var peripheral = BleRig.Peripheral("PowerBeam", out var writes);
            peripheral.AddService(BleApi.GUID_POWERBEAM).AddCharacteristic(cp, BleCharacteristicFlags.Write | BleCharacteristicFlags.Notify);
            peripheral.AddService(BleApi.GUID_COMBO).AddCharacteristic(csc, BleCharacteristicFlags.Notify);
            // Captured so the test can move the controller's private calibration start time.
            PowerBeamBleController controller = null;
            var device = BleRig.Connect(peripheral, d => controller = new PowerBeamBleController(d), csc);
            // Wheel revolutions every 1024/1024 s: 5 turns of 2.096 m a second is 37.7 km/h.
            int turn = 0;
            Action wheel = () => peripheral.Notify(csc, new byte[] { 1, (byte)(100 + 5 * turn), 0, 0, 0, 0, (byte)(4 * turn++) });

            // Before any start the controller is on standby. Required speed is 30 km/h expressed
            // in m/s, 20 s are required and remain, there is no roll-down time or speed yet, and
            // the type is keep-speed.
            Assert.Equal(Status.Calibration_Stb, BleRig.Value<Status>(device, GetRollDownCalibrationStatus));
            Assert.Equal(30 / 3.6f, BleRig.Value<float>(device, GetRollDownCalibrationRequiredSpeed), 4);
            Assert.Equal(20f, BleRig.Value<float>(device, GetRollDownCalibrationRequiredTime));
            Assert.Equal(20f, BleRig.Value<float>(device, GetRollDownCalibrationTimeToFinish));
            Assert.Equal(0f, BleRig.Value<float>(device, GetRollDownCalibrationRollDownTime));
            Assert.Equal(0f, BleRig.Value<float>(device, GetRollDownCalibrationSpeed));
            Assert.Equal(CalibrationType.KeepSpeed, BleRig.Value<CalibrationType>(device, GetRollDownCalibrationType));
            // Stopping while no calibration runs fails.
            Assert.IsType<dravivioDeviceCommandFailResult>(BleRig.Run(device, StopRollDownCalibration));

            Assert.True(BleRig.Run(device, StartRollDownCalibration).Success);
            // A second start while a calibration runs fails.
            Assert.IsType<dravivioDeviceCommandFailResult>(BleRig.Run(device, StartRollDownCalibration));
            wheel();
            // The first wheel notification after the start makes the controller write its start
            // message.
            Assert.Equal(new byte[] { 0, 0x10, 4, 0, 0, 0, 0, 0, 0, 0 }, BleRig.NextWrite(writes));
            wheel();
            wheel();
            // Once wheel notifications give a speed, the status moves to progress.
            Assert.Equal(Status.Calibration_Progress, BleRig.Value<Status>(device, GetRollDownCalibrationStatus));
            Assert.Equal(5 * 2.096f, BleRig.Value<float>(device, GetRollDownCalibrationSpeed), 3);
            // Nothing more is written while less than 20 s have been held.
            BleRig.NoWrite(writes);

            // 20 s held above 30 km/h (moved back rather than waited out) send status 5.
            typeof(PowerBeamBleController).GetField("calibrationInitTime", BindingFlags.NonPublic | BindingFlags.Instance)
                                          .SetValue(controller, DateTime.Now.AddSeconds(-21));
            // With the start moved 21 s back, no time remains.
            Assert.Equal(0f, BleRig.Value<float>(device, GetRollDownCalibrationTimeToFinish));
            wheel();
            Assert.Equal(5, BleRig.NextWrite(writes)[2]);

            peripheral.Notify(cp, new byte[] { 0, 0x10, 10, 0x10, 0, 0, 0, 0, 0, 4 });
            // This control-point notification moves the status to coast.
            Assert.Equal(Status.Calibration_Coast, BleRig.Value<Status>(device, GetRollDownCalibrationStatus));
            peripheral.Notify(cp, new byte[] { 0, 0x10, 10, 0x10, 0xE8, 0x03, 0, 0, 0, 5 });
            // The next notification moves the status to success and sets the roll-down time to
            // 1.0.
            Assert.Equal(Status.Calibration_Success, BleRig.Value<Status>(device, GetRollDownCalibrationStatus));
            Assert.Equal(1.0f, BleRig.Value<float>(device, GetRollDownCalibrationRollDownTime));
            BleRig.NoWrite(writes);

            Assert.True(BleRig.Run(device, StartRollDownCalibration).Success);
            // Stopping a started calibration succeeds but leaves the status at failed, not
            // standby.
            Assert.True(BleRig.Run(device, StopRollDownCalibration).Success);
            Assert.Equal(Status.Calibration_Failed, BleRig.Value<Status>(device, GetRollDownCalibrationStatus));
        }
    }
}
