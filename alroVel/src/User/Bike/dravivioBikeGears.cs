/*
 * Holds the selected gear, which starts as a new gear with ratio 0.
 */
namespace alroVel.User.Bike
{
    public class dravivioBikeGears
    {
        public dravivioBikeGear SelectedGear { get; set; } = new dravivioBikeGear();
    }
}
