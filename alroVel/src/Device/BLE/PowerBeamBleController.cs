/*
 * Adds a roll-down calibration to the inherited trainer controller. StartRollDownCalibration sets
 * Calibration_Init. While the state is Init, Progress or Coast, SendData writes calibration
 * messages instead of normal data, and ReceiveData uses speed, a timeout and control point replies
 * to move the state on. Init becomes Progress once speed passes the threshold, status 5 follows
 * after the required time, and replies then report coasting, success with a roll-down time, or
 * failure. calibrationStatus and the timing fields are shared by these paths and changed under
 * lock(this).
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;
using alroVel.Device.Controller;
using System;
using System.Linq;
using System.Collections.Generic;
using alroVel.Device.BLE.Characteristicdata;



namespace alroVel.Device.BLE
{
    public class PowerBeamBleController : CycleopsTrainerBleController
    {
        public PowerBeamBleController(BleDeviceBase device) : base(device)
        {
        }

        /// <summary>
        /// Seconds counted from calibrationInitTime before status 5 replaces status 4, and before
        /// the time-to-finish query reaches 0.
        /// </summary>
        const double POWERBEAM_CALIBRATION_REQUIRED_TIME = 20; // sec
        /// <summary>
        /// Always multiplied by BleApi.KMH2TRAINERSPEED, so the live speed check and the
        /// required-speed query use the same converted unit.
        /// </summary>
        const float POWERBEAM_CALIBRATION_REQUIRED_SPEED_KPH = 30;
        /// <summary>
        /// Seconds allowed after the latest status 5 write before ReceiveData marks the calibration
        /// failed.
        /// </summary>
        const float POWERBEAM_CALIBRATION_DURATION_LIMIT = 90; // sec

        /// <summary>
        /// Only Init, Progress and Coast count as running. Stb, Success and Failed all allow a new
        /// start.
        /// </summary>
        dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Stb;
        DateTime lastNoneSend = DateTime.MinValue;
        DateTime lastCalibSend = DateTime.MinValue;
        /// <summary>
        /// Set once, when speed first passes the threshold during Init. MinValue means this has not
        /// happened yet, and it blocks parsing of replies whose byte 2 is 9.
        /// </summary>
        DateTime calibrationInitTime = DateTime.MinValue;
        /// <summary>
        /// Refreshed on every status 5 write, so the timeout runs from the last retry. MinValue
        /// turns the timeout off.
        /// </summary>
        DateTime calibrationInitSpinDownTime = DateTime.MinValue;
        /// <summary>
        /// Holds the value from the last successful reply; starting a new calibration does not
        /// clear it.
        /// </summary>
        float rollDownTime = 0;

        /// <summary>
        /// Writes the 10-byte message 0x00, 0x10, status, followed by zeros, to the control point
        /// characteristic. Each distinct status is written at most five times, at least one second
        /// apart. Only SendData calls this, inside its lock.
        /// </summary>
        protected void TrainerSendCalibrationMessage()
        {
            byte[] data = new byte[10];
            data[0] = 0x00;
            data[1] = 0x10;            
            int myStatus = 0;

            switch (calibrationStatus)
            {
                // Status 4 continues from Init into Progress. Because the value does not change at
                // that step, the send count carries over rather than resetting.
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init: // from Controller (for calibration kick off)
                    myStatus = 4; // Powerbeam requirement to be sent 4
                    break;

                // The counters and calibrationInitSpinDownTime are left untouched, so the timeout
                // keeps running from the last status 5 write.
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast:
                    myStatus = 5;
                    return; // do not send anything

                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress: // from Powerbeam (for coasting duration)
                    // The clamp at 0 selects status 5 once 20 s have passed since
                    // calibrationInitTime. If Progress began at t=0, a call at t=19 s still sends
                    // 4, and a call at t=20 s sends 5.
                    if (Math.Max(0, POWERBEAM_CALIBRATION_REQUIRED_TIME - DateTime.Now.Subtract(calibrationInitTime).TotalSeconds) == 0)
                        myStatus = 5;
                    else
                        myStatus = 4;
                    break;
            }

            // A new status resets the count and the last send time, so its first message goes out
            // on the next call. modeInternalStatus starts at 0, so the first status 4 also takes
            // this path.
            if (myStatus != modeInternalStatus)
            {
                // overwrite mode count if status is not same
                modeInternalStatus = myStatus;
                modeInternalSendCount = 0;

                modeInternalLastSend = DateTime.MinValue;
            }
            // For example, status 4 goes out on calls at least 1 s apart, and after the fifth
            // write nothing more is sent until the status changes.
            if (DateTime.Now.Subtract(modeInternalLastSend).TotalSeconds < 1 || modeInternalSendCount == 5)
                return;
            modeInternalSendCount++;

            modeInternalLastSend = DateTime.Now;

            data[2] = (byte)modeInternalStatus;

            // Each status 5 write restarts the timeout clock that ReceiveData checks.
            if (myStatus == 5)
            {
                calibrationInitSpinDownTime = DateTime.Now;
            }

            Device.WriteCharacteristicData(BleApi.GUID_CHAR_CYCLEOPS_CONTROLPOINT, data);
        }

        /// <summary>
        /// The state check and calibration message run under the lock. base.SendData runs after the
        /// lock is released, and only when no calibration is running.
        /// </summary>
        protected override void SendData()
        {
            lock (this)
            {
                if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                    calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress ||
                    calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast)
                {
                    TrainerSendCalibrationMessage();
                    return;
                }
            }
            base.SendData();
        }

        
        /// <summary>
        /// The status last chosen for sending: 0 before any has been chosen, then 4 or 5.
        /// ReceiveData requires 5 before it accepts replies whose byte 2 is 10 or 0.
        /// </summary>
        int modeInternalStatus = 0;
        int modeInternalSendCount = 0;
        DateTime modeInternalLastSend = DateTime.MinValue;

        /// <summary>
        /// Updates the calibration state, then always hands the data to the inherited ReceiveData
        /// outside the lock. The speed and timeout checks run on notifications from any
        /// characteristic, while phase parsing looks only at the control point.
        /// </summary>
        public override void ReceiveData(Guid characteristic, byte[] data)
        {

            lock (this)
            {
                if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                   calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress ||
                   calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast)
                {
                    // A missing or invalid speed value is taken as 0.
                    dravivioDeviceAttributeValue speedVal = Device.GetCurrentValueByAttribute(dravivioAttribute.Speed);
                    double speed = 0.0;

                    if ((speedVal != null) && speedVal.IsValid)
                    {
                        speed = speedVal.Value;
                    }

                    // Init moves to Progress only once. calibrationInitTime records that moment
                    // and starts the required-time countdown.
                    if ((speed > POWERBEAM_CALIBRATION_REQUIRED_SPEED_KPH * BleApi.KMH2TRAINERSPEED) && (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init))
                    {
                        calibrationInitTime = DateTime.Now;
                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress;
                    }

                    // If the last status 5 write was at t=0, any notification at t=91 s marks the
                    // calibration failed, with no reply from the trainer needed.
                    if (calibrationInitSpinDownTime != DateTime.MinValue)
                    {
                        if (DateTime.Now.Subtract(calibrationInitSpinDownTime).TotalSeconds > POWERBEAM_CALIBRATION_DURATION_LIMIT)
                        {
                            BleDeviceController.log.Info("Power Beam Win BLE calibration failed - timeout");
                            calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                        }
                    }
                    
                }
                // While calibration runs, bytes 2 and 3 of each reply are read. Once the header
                // matches, byte 9 is read as well, so a shorter array throws
                // IndexOutOfRangeException.
                if (characteristic == BleApi.GUID_CHAR_CYCLEOPS_CONTROLPOINT)
                {
                    if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                    calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress ||
                    calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast)
                    {
                        if (BleDeviceController.log.IsDebugEnabled)
                            BleDeviceController.log.Debug("cdata:" + BitConverter.ToString(data));

                        // receive 10, 9           
                        if (data[2] == 10 || data[2] == 0)
                        {
                            // Until the go calibration message (status 5) is sent, the reply
                            // holds no phase.
                            if (data[3] == 0x10 && modeInternalStatus == 5)
                            {
                                // Phase byte: 4 means coasting, 5 success and 6 failure. Any other
                                // value leaves the state unchanged.
                                switch (data[9])
                                {
                                    case 4:
                                        BleDeviceController.log.Info("Power Beam Win BLE calibration cost phase");
                                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                                        break;
                                    case 5:
                                        // Bytes 4 and 5 form a little-endian count divided by
                                        // 1000, so 0x10 and 0x27 give 10000, which is stored as
                                        // 10.0.
                                        rollDownTime = (data[4] + data[5] * 256) / 1000.0f;
                                        BleDeviceController.log.Info("Power Beam Win BLE calibration finished successfully");
                                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                                        break;
                                    case 6:
                                        BleDeviceController.log.Info("Power Beam Win BLE calibration failed");
                                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                                        break;
                                }
                                    
                            }
                        }
                        // Replies whose byte 2 is 9 are parsed the same way. They are accepted
                        // once speed has reached the threshold, whether or not status 5 was sent.
                        // One reply cannot match both branches, because its byte 2 differs.
                        if (calibrationInitTime != DateTime.MinValue)
                        {
                            if (data[2] == 9 && data[3] == 0x10)
                            {
                                switch (data[9])
                                {
                                    case 4:
                                        BleDeviceController.log.Info("Power Beam Win BLE calibration cost phase");
                                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                                        break;
                                    case 5:
                                        rollDownTime = (data[4] + data[5] * 256) / 1000.0f;
                                        BleDeviceController.log.Info("Power Beam Win BLE calibration finished successfully");
                                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                                        break;
                                    case 6:
                                        BleDeviceController.log.Info("Power Beam Win BLE calibration failed");
                                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                                        break;
                                }
                            }
                        }                                       
                    }                    
                }
            }

            base.ReceiveData(characteristic, data);
        }

        /// <summary>
        /// Calibration commands are handled only if the inherited StartCommand accepts the command.
        /// Every accepted command returns true, including types this switch ignores.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
                return false;
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.KeepSpeed));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, POWERBEAM_CALIBRATION_REQUIRED_SPEED_KPH*BleApi.KMH2TRAINERSPEED));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
                    // Reports the full 20 s until speed reaches the threshold, then counts down to
                    // 0. For example, 7 s after calibrationInitTime it reports 13.
                    double time = POWERBEAM_CALIBRATION_REQUIRED_TIME;
                    if (calibrationInitTime != DateTime.MinValue)
                    {
                        time = Math.Max(0, POWERBEAM_CALIBRATION_REQUIRED_TIME - DateTime.Now.Subtract(calibrationInitTime).TotalSeconds);
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)time));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true, calibrationStatus));
                    break;
                case dravivioDeviceCommandType.StartRollDownCalibration:
                    // The lock covers the whole if/else, so the check and the reset cannot
                    // interleave with SendData or ReceiveData. Clearing both timers keeps the
                    // countdown and the timeout from carrying over from an earlier run.
                    lock (this)
                    if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast ||
                        calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                        calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                    {
                        FinishCommandWithFailResult(cmd, "calibration is in progress already");
                    }
                    else
                    {
                        calibrationInitSpinDownTime = DateTime.MinValue;
                        calibrationInitTime = DateTime.MinValue;
                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }
                    break;
                case dravivioDeviceCommandType.StopRollDownCalibration:
                    // Marking a running calibration Failed stops calibration messages from the
                    // next SendData call onward.
                    lock (this)
                    if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast ||
                        calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                        calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                    {
                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));                       
                    }
                    else
                    {
                        FinishCommandWithFailResult(cmd, "calibration is not running");
                    }
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)POWERBEAM_CALIBRATION_REQUIRED_TIME));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
                    // Uses the same converted unit as the required speed, or 0 when the value is
                    // missing or invalid.
                    dravivioDeviceAttributeValue speedVal = Device.GetCurrentValueByAttribute(dravivioAttribute.Speed);
                    double speed = 0.0;

                    if ((speedVal != null) && speedVal.IsValid)
                    {
                        speed = speedVal.Value;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)speed));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime:
                    // Returns 0 until the first successful calibration, and after that the last
                    // stored value, even if a later run fails.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, rollDownTime));
                    break;
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// Appends the nine calibration commands handled in StartCommand to the base list.
        /// </summary>
        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> ret = new List<dravivioDeviceCommandType>();
            ret.AddRange(base.GetSupportedCommands());
            ret.Add(dravivioDeviceCommandType.StartRollDownCalibration);
            ret.Add(dravivioDeviceCommandType.StopRollDownCalibration);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationType);
            ret.Add(dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime);
            return ret.ToArray();
        }
    }

} 
