using alroVel.Device;

namespace alroVel
{
    public class dravivioAttributeValue : IValidatable
    {
        public dravivioAttributeValue(dravivioAttribute attribute, double value)
        {
            Attribute = attribute;
            Value = value;
        }

        public dravivioAttribute Attribute { get; }

        public double Value { get; }

        /// <summary>
        /// A plain value does not expire; device values do.
        /// </summary>
        public virtual bool IsValid => true;
    }
}
