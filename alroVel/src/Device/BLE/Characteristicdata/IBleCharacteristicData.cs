/*
 * Declares a member-less interface for BLE characteristic data.
 */
namespace alroVel.Device.BLE.Characteristicdata
{
    public interface IBleCharacteristicData
    {
    }
}
