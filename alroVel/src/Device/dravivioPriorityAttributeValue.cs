/*
 * An attribute value that carries the priority it was read with, fixed at construction and
 * defaulting to 100.
 */
using log4net;
using alroVel.Api;
using alroVel.Device;
using alroVel.Synchronization;

namespace alroVel.Device {
	public class dravivioPriorityAttributeValue: dravivioAttributeValue {
		/// <summary>
		/// Matches the fallback priority that dravivioDevicePriorities returns.
		/// </summary>
		public const int DEFAULT_ATTRIBUTE_PRIORITY = 100;
		public dravivioPriorityAttributeValue( dravivioAttribute attribute, double value, int priority = DEFAULT_ATTRIBUTE_PRIORITY )
			: base( attribute, value ) {
			this.Priority = priority;
		}

		public int Priority { get; private set; }
	}
}
