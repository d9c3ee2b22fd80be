/*
 * Its message embeds the rejected URL as "<url> is not a valid download url."; the protected
 * constructor supports serialization.
 */
namespace Nordalix.AutoUpdate.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class InvalidDownloadUrlException : Exception
    {
        public InvalidDownloadUrlException(string url)
            : base($"{url} is not a valid download url.")
        {
        }

        protected InvalidDownloadUrlException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
