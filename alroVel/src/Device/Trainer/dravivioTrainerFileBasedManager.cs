/*
 * Keeps trainer data in the application-wide Trainers subdirectory rather than in a user's data.
 */
namespace alroVel.Device.Trainer
{
    public class dravivioTrainerFileBasedManager : dravivioTrainerManager
    {
        public dravivioTrainerFileBasedManager()
            : base(dravivioApplicationBackend.CreateDataSubdir("Trainers"))
        {
        }
    }
}
