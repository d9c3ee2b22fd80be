/*
 * Pairs the path of a downloaded file with the release it came from.
 */
namespace Nordalix.AutoUpdate
{
    using AutoUpdate.ReleaseInfo;

    public class Update
    {
        public string Path { get; set; }

        public ApiVersion Release { get; set; }
    }
}
