namespace alroVel
{
    /// <summary>
    /// Base of the classes that raise dravivioWeakEvent events.
    /// </summary>
    public class dravivioEventRaiser
    {
        /// <summary>
        /// Does nothing for an event nobody subscribed to.
        /// </summary>
        protected void CallEvent<T>(dravivioWeakEvent<T> ev, params object[] args) where T : System.Delegate
        {
            ev?.Call(args);
        }
    }
}
