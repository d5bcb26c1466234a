/*
 * Roots one user's workout storage at the directory CreateUserDataSubdir gives for the user's Id
 * and "Workouts".
 */
using alroVel.User;

namespace alroVel.Workout
{
    public class dravivioWorkoutFileBasedManager : dravivioWorkoutManager
    {
        public dravivioWorkoutFileBasedManager(dravivioUser user)
            : base(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Workouts"))
        {
        }
    }
}
