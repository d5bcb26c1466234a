/*
 * Holds one gear's ratio as a plain settable double, with no range check.
 */
namespace alroVel.User.Bike
{
    public class dravivioBikeGear
    {
        public double GearRatio { get; set; }
    }
}
