/*
 * Outcome of a download: Downloaded, NotModified, or an error status with a text. Only HttpError
 * and IOError count as errors, and the three factory methods fill in each case.
 */
namespace alroVel.Downloader {
	public class DownloaderResult {
		public DownloaderResultStatus Status { get; private set; }

		public bool IsError {
			get {
				return ( Status == DownloaderResultStatus.HttpError || Status == DownloaderResultStatus.IOError );
			}
		}

		public string ErrorText { get; private set; }

		public static DownloaderResult CreateError( DownloaderResultStatus status, string errorText ) {
			return new DownloaderResult() {
				Status = status,
				ErrorText = errorText
			};
		}

		public static DownloaderResult CreateCached() {
			return new DownloaderResult() {
				Status = DownloaderResultStatus.NotModified
			};
		}

		public static DownloaderResult CreateDownloaded() {
			return new DownloaderResult() {
				Status = DownloaderResultStatus.Downloaded
			};
		}
	}
}
