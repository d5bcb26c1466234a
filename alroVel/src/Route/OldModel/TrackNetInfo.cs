namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Network information of a track
    /// </summary>
    public class TrackNetInfo
    {
    }
}
