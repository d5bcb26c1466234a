namespace alroVel
{
    public static class dravivioWeakEventExtensions
    {
        /// <summary>
        /// Raises the event; does nothing for an event nobody subscribed to (a null field).
        /// </summary>
        public static void CallEvent<T>(this dravivioWeakEvent<T> ev, params object[] args) where T : System.Delegate
        {
            ev?.Call(args);
        }
    }
}
