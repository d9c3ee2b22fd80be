/*
 * Event data for job progress: Index identifies a job by position and Message carries text for
 * display. Both are plain settable properties with no checks, so Index may be any integer and
 * Message may be null.
 */
using System;
using Nordalix.Satsuma.Client;

namespace Nordalix.Satsuma.Utility.JobsProgressNotifier
{
    /// <summary>
    ///   Provides data for job progress events.
    /// </summary>
    public class JobProgressEventArgs
        : EventArgs
    {
        #region Properties (2)
        /// <summary>
        ///   Gets or sets the index of the job.
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        ///   Gets or sets the message.
        /// </summary>
        public string Message
        {
            get;
            set;
        }
        #endregion
    }
}
