/*
 * Outcome of a download: fetched, not modified, or failed by HTTP or IO.
 */
namespace alroVel.Downloader
{
    public enum DownloaderResultStatus
    {
        Downloaded,
        NotModified,
        HttpError,
        IOError
    }
}
