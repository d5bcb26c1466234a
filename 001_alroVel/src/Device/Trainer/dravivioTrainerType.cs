namespace alroVel.Device.Trainer
{
    /// <summary>
    /// A trainer model the user can choose.
    /// </summary>
    public class dravivioTrainerType
    {
        public string Producer { get; set; }

        public string Model { get; set; }

        public string GetFullName(bool withProducer)
        {
            if (!withProducer || string.IsNullOrEmpty(Producer))
                return Model;
            return $"{Producer} {Model}";
        }
    }
}
