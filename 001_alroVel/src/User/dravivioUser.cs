namespace alroVel.User
{
    /// <summary>
    /// A user of the application.
    /// </summary>
    public class dravivioUser
    {
    }
}
