using System;
using log4net;

namespace alroVel.Logging
{
    /// <summary>
    /// While in scope, sets the log4net thread property NoLogGA, which tells the analytics logging
    /// to leave the entries of this thread out; Dispose restores the previous value.
    /// </summary>
    public class NoLogGAProperty : IDisposable
    {
        private const string PropertyName = "NoLogGA";

        private readonly object previous;

        public NoLogGAProperty(bool noLog)
        {
            previous = ThreadContext.Properties[PropertyName];
            ThreadContext.Properties[PropertyName] = noLog;
        }

        public void Dispose()
        {
            if (previous == null)
                ThreadContext.Properties.Remove(PropertyName);
            else
                ThreadContext.Properties[PropertyName] = previous;
        }
    }
}
