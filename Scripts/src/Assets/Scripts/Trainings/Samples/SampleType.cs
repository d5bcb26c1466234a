/*
 * Names the six kinds of value a training sample can hold.
 */
namespace Assets.Scripts.Trainings.Samples
{
    public enum SampleType
    {
        Power,
        Speed,
        HeartRate,
        Latitude,
        Longitude,
        Altitude
    }
}
