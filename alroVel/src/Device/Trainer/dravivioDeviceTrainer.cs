using System.Linq;

namespace alroVel.Device.Trainer
{
    /// <summary>
    /// The trainer the user rides: its type and the device that controls its resistance, which is
    /// the manager's device representing that type, or none.
    /// </summary>
    public class dravivioDeviceTrainer
    {
        public dravivioDeviceTrainer(dravivioTrainerType trainerType, dravivioDeviceMainManager manager)
        {
            TrainerType = trainerType;
            InitFromManager(manager);
        }

        public dravivioTrainerType TrainerType { get; }

        public dravivioDevice ResistanceControllerDevice { get; private set; }

        public void InitFromManager(dravivioDeviceMainManager manager)
        {
            ResistanceControllerDevice = manager.Devices.FirstOrDefault(d => d.DeviceInfo.RepresentedTrainerInfo == TrainerType);
        }
    }
}
