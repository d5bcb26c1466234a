using alroVel.User;

namespace alroVel.Workout
{
    public class dravivioWorkoutFileBaseManager : dravivioWorkoutManager
    {
        public dravivioWorkoutFileBaseManager(dravivioUser user)
            : base(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Workouts"))
        {
        }
    }
}
