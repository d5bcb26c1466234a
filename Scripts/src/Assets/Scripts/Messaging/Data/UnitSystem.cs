/*
 * Lists the unit systems a message can carry; Metric is the only one.
 */
namespace Assets.Scripts.Messaging.Data
{
    public enum UnitSystem
    {
        Metric
    }
}
