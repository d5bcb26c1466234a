namespace alroVel.Synchronization
{
    /// <summary>
    /// Performs the synchronization work of a dravivioISynchronizable.
    /// </summary>
    public class dravivioSynchronizer
    {
    }
}
