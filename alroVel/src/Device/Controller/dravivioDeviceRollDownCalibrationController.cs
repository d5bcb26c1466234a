/*
 * Groups the roll-down calibration enums: the status values, from Calibration_Stb through to
 * success or failure, and the calibration type, of which KeepSpeed is the only one.
 */
namespace alroVel.Device.Controller
{
    public static class dravivioDeviceRollDownCalibrationController
    {
        public enum dravivioDeviceRollDownCalibrationStatus
        {
            Calibration_Stb,
            Calibration_Init,
            Calibration_Progress,
            Calibration_Coast,
            Calibration_Success,
            Calibration_Failed
        }

        public enum dravivioDeviceRollDownCalibrationType
        {
            KeepSpeed
        }
    }
}
