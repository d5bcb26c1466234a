/*
 * Workout kinds; All is -1 and Power is the default value 0.
 */
using alroVel.Route.OldModel;

namespace alroVel.Workout
{
    public enum dravivioWorkoutType {
        All=-1,
        Power = 0,
        PowerWeight = 1,
        FTP = 2,
        Slope=3,
    }
}
