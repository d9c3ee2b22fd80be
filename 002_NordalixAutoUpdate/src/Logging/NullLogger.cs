/*
 * Discards every message and reports debug logging as off; it is used whenever no logging backend
 * is installed.
 */
namespace Nordalix.AutoUpdate.Logging
{
    internal class NullLogger : ILogger
    {
        public static readonly ILogger Instance;

        private NullLogger()
        {
        }

        /// <summary>
        /// The single shared instance is created once here, and the private constructor prevents
        /// other copies.
        /// </summary>
        static NullLogger()
        {
            Instance = new NullLogger();
        }

        public bool IsDebugEnabled => false;

        public void Debug(string message, params object[] values)
        {
        }

        public void Info(string message, params object[] values)
        {
        }

        public void Warn(string message, params object[] values)
        {
        }

        public void Error(string message, params object[] values)
        {
        }

        public void Fatal(string message, params object[] values)
        {
        }
    }
}
