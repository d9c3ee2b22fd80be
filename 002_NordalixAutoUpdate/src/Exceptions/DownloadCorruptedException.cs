/*
 * Thrown by HttpDownload when a downloaded chunk cannot be written to the target file, so that
 * Download deletes the file and rethrows.
 */
namespace Nordalix.AutoUpdate.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DownloadCorruptedException : Exception
    {
        public DownloadCorruptedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DownloadCorruptedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
