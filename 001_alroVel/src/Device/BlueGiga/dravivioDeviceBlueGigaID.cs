namespace alroVel.Device.BlueGiga
{
    public class dravivioDeviceBlueGigaID : dravivioDeviceID
    {
    }
}
