/*
 * Contract shared by HttpDownload and UncDownload: copy a source to destinationPath, honouring the
 * cancellation token.
 */
namespace Nordalix.AutoUpdate
{
    using System.Threading;

    public interface IDownload
    {
        void Download(string source, string destinationPath, CancellationToken cancellationToken);
    }
}
