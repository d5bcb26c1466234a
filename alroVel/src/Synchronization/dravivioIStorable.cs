namespace alroVel.Synchronization
{
    /// <summary>
    /// An object kept in local storage.
    /// </summary>
    public interface dravivioIStorable
    {
    }
}
