using System.Reflection;
using log4net;

namespace alroVel
{
    /// <summary>
    /// Hands out log4net loggers named after the declaring type of a method or the type of an
    /// object.
    /// </summary>
    public static class dravivioLogger
    {
        public static ILog GetLogger(MethodBase method)
        {
            return LogManager.GetLogger(method.DeclaringType);
        }

        public static ILog GetLogger(object owner)
        {
            return LogManager.GetLogger(owner.GetType());
        }
    }
}
