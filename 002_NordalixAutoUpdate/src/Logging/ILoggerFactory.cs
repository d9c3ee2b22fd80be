/*
 * Pluggable logging backend; LoggerFactory creates the one implementation it finds and asks it for
 * named loggers.
 */
namespace Nordalix.AutoUpdate.Logging
{
    using System;

    public interface ILoggerFactory : IDisposable
    {
        ILogger GetLogger(string loggerName);
    }
}
