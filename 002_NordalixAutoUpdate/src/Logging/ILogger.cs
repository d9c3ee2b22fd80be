namespace Nordalix.AutoUpdate.Logging
{
    /// <summary>
    /// <para>Interface for logger, implements logger API in a
    /// logger-independent way.</para>
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// The implementation can use this to ask rather or not to
        /// log debug messages, low-level tracing builds etc.
        /// </summary>
        bool IsDebugEnabled { get; }

        /// <summary>
        /// Log a debug message.
        /// </summary>
        /// <param name="message">
        /// Log message, may have string formatting placeholders ({0}, {1}, ...).
        /// </param>
        /// <param name="values">Values to be formatted.</param>
        void Debug(string message, params object[] values);

        /// <summary>
        /// Log an info message.
        /// </summary>
        /// <param name="message">
        /// Log message, may have string formatting placeholders ({0}, {1}, ...).
        /// </param>
        /// <param name="values">Values to be formatted.</param>
        void Info(string message, params object[] values);

        /// <summary>
        /// Log a warning message.
        /// </summary>
        /// <param name="message">
        /// Log message, may have string formatting placeholders ({0}, {1}, ...).
        /// </param>
        /// <param name="values">Values to be formatted.</param>
        void Warn(string message, params object[] values);

        /// <summary>
        /// Log an error message.
        /// </summary>
        /// <param name="message">
        /// Log message, may have string formatting placeholders ({0}, {1}, ...).
        /// </param>
        /// <param name="values">Values to be formatted.</param>
        void Error(string message, params object[] values);

        /// <summary>
        /// Log an critical error message.
        /// </summary>
        /// <param name="message">
        /// Log message, may have string formatting placeholders ({0}, {1}, ...).
        /// </param>
        /// <param name="values">Values to be formatted.</param>
        void Fatal(string message, params object[] values);
    }
}
