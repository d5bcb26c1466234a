using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// set_power: the power (watts) the trainer of the user ID is to hold.
    /// </summary>
    [Serializable]
    public class SetPowerData
    {
        public int ID;
        public float power;
    }
}
