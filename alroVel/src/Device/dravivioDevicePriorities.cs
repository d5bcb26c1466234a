/*
 * Maps a reader source and a measured attribute to a priority, which decides between values when
 * several sources report the same attribute. Power, cadence, speed and heart rate each have their
 * own table. Any other pairing falls through to the default of 100.
 */
using alroVel.Api;

namespace alroVel.Device {
	/// <summary>
	/// Static Class for recieving priorities by compination of reader type and attribute type.
	/// Priority is used for decide, which value of attribute use, when there is some conflict.
	/// </summary>
	public static class dravivioDevicePriorities {
		/// <summary>
		/// A higher number wins a conflict. The simulator always loses with -1000. Any source or
		/// attribute not listed gets DEFAULT_ATTRIBUTE_PRIORITY.
		/// </summary>
		public static int GetPriorityForReader( ReaderSource src, dravivioAttribute attribute ) {
			// Checked before the attribute, so simulator values lose to every source for every
			// attribute.
			if( src == ReaderSource.Simulator )
				return -1000;
			switch( attribute ) {
				// Pedal power meters win for power (200), followed by Ant_Torq_Freqence_reader
				// (160) and crank (150). PowerCal at 40 sits below the default, so even an
				// unlisted source beats it.
				case dravivioAttribute.Power:
					switch( src ) {
						case ReaderSource.PowerMeter_Pedal:
							return 200;
						case ReaderSource.PowerMeter_Crank:
							return 150;
						case ReaderSource.PowerMeter_RearHub:
							return 120;
						case ReaderSource.Ant_Torq_Freqence_reader:
							return 160;
						case ReaderSource.Trainer_FEC_TrainerTorqPage:
							return 110;
						case ReaderSource.Trainer_FEC_StationaryBikePage:
							return 109;
						case ReaderSource.FTMS:
						case ReaderSource.Trainer_FEC_TrainerReader:
							return 108;
						case ReaderSource.PowerMeter_general:
							return 105;
						case ReaderSource.PowerMeter_PowerCal:
							return 40;
						case ReaderSource.JetBlack:
							return 108;
					}
					break;
				// Crank beats pedal here, the reverse of the power table: for cadence, a crank
				// meter at 200 wins over a pedal meter at 150.
				case dravivioAttribute.Cadence:
					switch( src ) {
						case ReaderSource.PowerMeter_Crank:
							return 200;
						case ReaderSource.PowerMeter_Pedal:
							return 150;
						case ReaderSource.CadenceOnlySensor:
							return 120;
						case ReaderSource.ComboSensor:
							return 110;
						case ReaderSource.PowerMeter_RearHub:
							return 50;
						case ReaderSource.Ant_Torq_Freqence_reader:
							return 190;
						case ReaderSource.PowerMeter_general:
						case ReaderSource.Cyclus2:
						case ReaderSource.Kettler:
						case ReaderSource.HeartRateSensor:
						case ReaderSource.Trainer_FEC_GeneralDataPage:
						case ReaderSource.Trainer_FEC_TrainerTorqPage:
							return 100;
						case ReaderSource.Trainer_FEC_StationaryBikePage:
						case ReaderSource.Trainer_FEC_TrainerReader:
						case ReaderSource.FTMS:
							return 90;
						case ReaderSource.Cycleops_Indoor_HUB:
							return 40;
						case ReaderSource.JetBlack:
							return 90;
					}
					break;
				// Pedal and crank meters rank only 10 for speed, so nearly any other source wins;
				// the rear hub leads at 130.
				case dravivioAttribute.Speed:
					switch( src ) {
						case ReaderSource.PowerMeter_Crank:
							return 10;
						case ReaderSource.PowerMeter_Pedal:
							return 10;
						case ReaderSource.SpeedOnlySensor:
							return 120;
						case ReaderSource.ComboSensor:
							return 110;
						case ReaderSource.PowerMeter_RearHub:
							return 130;
						case ReaderSource.Trainer_FEC_TrainerTorqPage:
							return 105;
						case ReaderSource.Trainer_FEC_GeneralDataPage:
							return 104;
						case ReaderSource.FTMS:
							return 90;
						case ReaderSource.JetBlack:
							return 90;
					}
					break;
				// These sources get 90, below the default 100, so any unlisted source,
				// HeartRateSensor included, outranks them for heart rate.
				case dravivioAttribute.HeartRate:
					switch( src ) {
						case ReaderSource.Kettler:
						case ReaderSource.Cyclus2:
						case ReaderSource.FTMS:
							return 90;
					}
					break;
			}
			return dravivioPriorityAttributeValue.DEFAULT_ATTRIBUTE_PRIORITY;
		}
	}
}
