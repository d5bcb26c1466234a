/*
 * A training member that also raises events carrying pedal advance data.
 */
using alroVel.Device.ValueReader;


namespace alroVel.Training.Member
{
    public interface dravivioITrainingLocalUser:dravivioITrainingMember
    {
        event Device.Controller.dravivioDevicePedalCheck.PedalAdvanceDataAction OnAdvanceDataReceived;

    }
}
