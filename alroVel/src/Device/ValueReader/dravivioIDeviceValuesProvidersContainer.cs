/*
 * Groups several value providers behind one NewValue event and exposes the individual providers as
 * an array.
 */
using alroVel;
using alroVel.Device.Controller;

namespace alroVel.Device.ValueReader
{
    public interface dravivioIDeviceValuesProvidersContainer
    {
        event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue;

        IDeviceValuesProvider[] ValuesProviders { get; }
    }
}
