/*
 * Lists the commands a device can be given: setting power or slope, starting and stopping
 * roll-down calibration, and querying that calibration's type, requirements, progress and results.
 */
namespace alroVel.Device.Command
{
    public enum dravivioDeviceCommandType
    {
        SetPower,
        SetSlope,
        StartRollDownCalibration,
        StopRollDownCalibration,
        GetRollDownCalibrationType,
        GetRollDownCalibrationRequiredSpeed,
        GetRollDownCalibrationTimeToFinish,
        GetRollDownCalibrationStatus,
        GetRollDownCalibrationRequiredTime,
        GetRollDownCalibrationSpeed,
        GetRollDownCalibrationRollDownTime
    }
}
