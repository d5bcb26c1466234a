namespace alroVel
{
    /// <summary>
    /// An error reported by the backend.
    /// </summary>
    public class dravivioError
    {
    }
}
