namespace alroVel.Device.Trainer
{
    /// <summary>
    /// A trainer model the user can choose.
    /// </summary>
    public class dravivioTrainerType
    {
        public string Producer { get; set; }

        public string Model { get; set; }

        /// <summary>
        /// The kind of trainer, which decides how it is found and driven.
        /// </summary>
        public dravivioTrainerTypeClass TrainerClass { get; set; }

        public string Name => Model;

        public string GetFullName(bool withProducer)
        {
            if (!withProducer || string.IsNullOrEmpty(Producer))
                return Model;
            return $"{Producer} {Model}";
        }
    }
}
