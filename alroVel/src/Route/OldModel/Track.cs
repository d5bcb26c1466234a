namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Track of the old route model
    /// </summary>
    public class Track
    {
    }
}
