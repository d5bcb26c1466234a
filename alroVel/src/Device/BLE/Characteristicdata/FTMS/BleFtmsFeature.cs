/*
 * Decodes the fitness machine feature characteristic into two flag sets. The first four bytes list
 * the measurements the machine reports, and the next four list the targets it accepts. A message
 * shorter than eight bytes is logged and leaves both sets with no flags set.
 */
using System;

namespace alroVel.Device.BLE.Characteristicdata.FTMS
{
    public class BleFtmsFeature : BleCharacteristicData
    {
        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        #region Features
        /// <summary>
        /// These are bit positions in the first 32-bit word. A bit that is set in the message but
        /// not named here survives the cast as an unnamed flag.
        /// </summary>
        [Flags]
        public enum Features
        {
            AverageSpeed       = 1<<0,
            Cadence            = 1<<1,
            TotalDistance      = 1<<2,
            Inclination        = 1<<3,
            ElevationGain      = 1<<4,
            Pace               = 1<<5,
            StepCount          = 1<<6,
            ResistanceLevel    = 1<<7,
            StrideCount        = 1<<8,
            ExtendedEnergy     = 1<<9,
            HeartRate          = 1<<10,
            MetabolicEquivalent= 1<<11,
            ElapsedTime        = 1<<12,
            RemainingTime      = 1<<13,
            Power              = 1<<14,
            ForceOnBeltAndPowerOutput = 1<<15,
            DataRetention      = 1<<16
        }
        #endregion

        #region TargetSettings
        /// <summary>
        /// These are bit positions in the second 32-bit word, read from offset 4. Several bits are
        /// usually set together, so test them with a mask or HasFlag rather than with equality.
        /// </summary>
        [Flags]
        public enum TargetSettings
        {
            Speed              = 1<<0,
            Inclination        = 1<<1,
            ResistanceLevel    = 1<<2,
            Power              = 1<<3,
            HearRate           = 1<<4,
            ExpendedEnergy     = 1<<5,
            StepNumber         = 1<<6,
            StrideNumber       = 1<<7,
            Distance           = 1<<8,
            Time               = 1<<9,
            TimeIn2HRZones     = 1<<10,
            TimeIn3HRZones     = 1<<11,
            TimeIn5HRZones     = 1<<12,
            BikeSimulationParams =1<<13,
            WheelCircumference = 1<<14,
            SpinDown           = 1<<15,
            Cadence            = 1<<16
        }

        #endregion

        public BleFtmsFeature(byte[] data) : base(data, BleApi.GUID_CHAR_FITNESS_MACHINE_FEATURE)
        {
            // Both words need eight bytes. Any bytes past offset 7 are ignored here but still
            // remain in RawData.
            if (data.Length > 7)
            {
                SupportedFeatures = (Features)BitConverterHelper.ToUInt32(data, 0);
                SupportedTargetSettings = (TargetSettings)(BitConverterHelper.ToUInt32(data, 4));
            }
            else
            {
                log.Warn($"Invalid BLE message. Received data length [{data.Length}] < required length [{8}]. Message - [{BitConverter.ToString(data)}]");
            }
        }

        public TargetSettings SupportedTargetSettings { get; }
        public Features SupportedFeatures             { get; }
    }
}
