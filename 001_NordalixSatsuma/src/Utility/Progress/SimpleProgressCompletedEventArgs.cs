/*
 * Carries the outcome of a finished progress operation to event handlers: a message, an exception,
 * or neither. Each constructor fills at most one of the two, so handlers check Exception for null
 * to tell failure from success. Message stays empty when the exception constructor or the
 * parameterless one is used.
 */
using System;
using Nordalix.Satsuma.Client;

namespace Nordalix.Satsuma.Utility.Progress
{
    /// <summary>
    ///   Provides data for the event that is raised
    ///   when a progress operation completes.
    /// </summary>
    public class SimpleProgressCompletedEventArgs
        : System.EventArgs
    {
        /// <summary>
        /// Null unless the exception constructor was used.
        /// </summary>
        System.Exception _exception;
        /// <summary>
        /// Starts empty rather than null, so handlers can read it without a null check; passing
        /// null to the message constructor still stores null.
        /// </summary>
        string _message = string.Empty;

        /// <summary>
        ///   Initializes a new instance of the <see cref="SimpleProgressCompletedEventArgs"/> class.
        /// </summary>
        public SimpleProgressCompletedEventArgs()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SimpleProgressCompletedEventArgs"/> class that
        ///   requires a message string.
        /// </summary>
        public SimpleProgressCompletedEventArgs(string message)
        {
            _message = message;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SimpleProgressCompletedEventArgs"/> class that
        ///   requires an exception object.
        /// </summary>
        public SimpleProgressCompletedEventArgs(System.Exception exception)
        {
            _exception = exception;
        }

        #region Properties (2)

        /// <summary>
        ///   Gets the exception object that was thrown.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return _exception;
            }
        }

        /// <summary>
        ///   Gets the message.
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
        }
        #endregion
    }
}
