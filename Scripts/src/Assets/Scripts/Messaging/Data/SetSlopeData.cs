using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// set_slope: the slope (a fraction, 0.05 = 5%) the trainer of the user ID is to apply.
    /// </summary>
    [Serializable]
    public class SetSlopeData
    {
        public int ID;
        public float slope;
    }
}
