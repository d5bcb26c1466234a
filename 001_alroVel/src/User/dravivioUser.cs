namespace alroVel.User
{
    /// <summary>
    /// A user of the application.
    /// </summary>
    public class dravivioUser
    {
        /// <summary>
        /// Weight in kg.
        /// </summary>
        public double Weight { get; set; }
    }
}
