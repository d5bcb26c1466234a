/*
 * Supplies a fixed rider weight and wheel circumference, plus a gear ratio that GearUp and
 * GearDown move in steps of 0.5, clamped to 1.0–5.0 after each step.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Device {
	public class dravivioDeviceManualEnvironment: dravivioIDeviceEnvironment {
		private double ratio;
		private double circumference;
		private double weight;

		public dravivioDeviceManualEnvironment( double weight, double circumference, double ratio ) {
			this.weight = weight;
			this.circumference = circumference;
			this.ratio = ratio;
		}

		public void GearUp() {
			ratio += 0.5;
			// Clamped, so a GearUp from 4.8 gives 5.0, not 5.3.
			if( ratio >= 5.0 )
				ratio = 5.0;
		}

		public void GearDown() {
			ratio -= 0.5;
			if( ratio <= 1.0 )
				ratio = 1.0;
		}

		public double Weight {
			get { return weight; }
		}

		public double Circumference {
			get { return circumference; }
		}

		public double GearRatio {
			get { return ratio; }
		}
	}
}
