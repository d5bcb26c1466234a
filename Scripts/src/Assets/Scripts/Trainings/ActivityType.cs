/*
 * Tells whether an activity is normal, a warmup or a cooldown; Activity serializes it by its
 * number.
 */
namespace Assets.Scripts.Trainings
{
    public enum ActivityType
    {
        Normal,
        Warmup,
        Cooldown
    }
}
