/*
 * Wraps a log4net ILog, obtained once per owner from dravivioLogger, and passes each message
 * through unchanged. The exception overload swaps the argument order to log4net's message-first
 * form.
 */
using System;
using alroVel;
using log4net;

namespace Assets.Scripts.Utils.Log
{
    /// <summary>
    /// Logger of the scripts, writing through alroVel's log4net loggers.
    /// </summary>
    public class Logger
    {
        private readonly ILog log;

        public Logger(object owner)
        {
            log = dravivioLogger.GetLogger(owner);
        }

        public void Debug(string message)
        {
            log.Debug(message);
        }

        public void Info(string message)
        {
            log.Info(message);
        }

        public void Error(string message)
        {
            log.Error(message);
        }

        public void Error(Exception exception, string message)
        {
            log.Error(message, exception);
        }
    }
}
