namespace alroVel.User.Bike
{
    public class dravivioBike
    {
        /// <summary>
        /// Weight in kg.
        /// </summary>
        public double Weight { get; set; }

        /// <summary>
        /// Wheel circumference in m.
        /// </summary>
        public double Perimeter { get; set; }

        public dravivioBikeGears Gears { get; set; } = new dravivioBikeGears();
    }
}
