using System;

namespace alroVel.Device
{
    public class dravivioDeviceAttributeValue : dravivioAttributeValue
    {
        /// <summary>
        /// Once this is set false it stays false, so an expired value never becomes valid again.
        /// </summary>
        private volatile bool isValid = true;

        public DateTime TimeStamp { get; } = DateTime.Now;

        //valid time should be large because otherwise when a device pause transmitting values the software may falsly assume it's disonnected
        public static TimeSpan VALID_TIME { get; internal set; } = TimeSpan.FromSeconds(10);

        public dravivioDeviceAttributeValue(dravivioDevice device, dravivioAttribute attribute, double value, int priority = 0)
            : base(attribute, value)
        {
            Device = device;
            Priority = priority;
        }

        public dravivioDevice Device { get; private set; }
        public int Priority { get; private set; }

        // returns true if value is younger than VALID_TIME.
        public override bool IsValid
        {
            get
            {
                if (!base.IsValid)
                    return false;
                if (!isValid)
                    return false;
                // The comparison uses local clock time, so a clock change can expire values early
                // or keep them longer.
                if (DateTime.Now.Subtract(TimeStamp) >= VALID_TIME)
                {
                    isValid = false;
                    return false;
                }
                return true;
            }
        }
        /* deleggate pro vstupy eventu*/
        public delegate void dravivioDeviceAttributeValueAction(dravivioDeviceAttributeValue val);
    }
}
