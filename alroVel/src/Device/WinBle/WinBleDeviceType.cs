/*
 * Device kinds for the WinBle layer; values follow declaration order from General = 0, so
 * inserting a member renumbers every later one.
 */
using alroVel;

namespace alroVel.Device.WinBle
{
    public enum WinBleDeviceType
    {
        General,
        OSyncRemoteControl,
        WahooKickr,
        TacxTrainer,
        KineticInRide,
        KineticSmart,
        SRMTrainer,
        EliteTrainer,
        Bkool,
        JetBlack,
        CycleOpsMagnusOrHammer,
        CycleOpsPowerBeam,
        CycleOpsPhantom5,
        Kettler,
        FTMS,
        TechnoGym
    }
}
