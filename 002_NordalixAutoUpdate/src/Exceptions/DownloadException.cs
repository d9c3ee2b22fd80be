/*
 * Signals a download failure such as a missing response stream or a local file longer than the
 * remote one.
 */
namespace Nordalix.AutoUpdate.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DownloadException : Exception
    {
        public DownloadException(string message)
            : base(message)
        {
        }

        protected DownloadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
