/*
 * Contract for a source of device attribute values, read as a current snapshot, looked up per
 * attribute, or pushed through NewValue.
 */
using alroVel;
using alroVel.Device.Controller;

namespace alroVel.Device.ValueReader
{
    public interface IDeviceValuesProvider
    {
        event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue;

        dravivioDeviceAttributeValue[] CurrentValues { get; }

        dravivioDeviceAttributeValue GetCurrentValueByAttribute(dravivioAttribute AttributeType);
    }
}
