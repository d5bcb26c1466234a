/*
 * Tells where a training's video comes from: nowhere, a stream or a download.
 */
namespace Assets.Scripts.Trainings
{
    public enum VideoSource
    {
        None,
        Stream,
        Download
    }
}
