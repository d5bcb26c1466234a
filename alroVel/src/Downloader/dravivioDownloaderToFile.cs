using log4net;
using System.IO;
using alroVel.Api;
using Logger = log4net.ILog;

namespace alroVel.Downloader {
	public class dravivioDownloaderToFile : dravivioDownloader {
		private FileInfo file;
		public dravivioDownloaderToFile( string fileURL, string localFilePath, long totalSize ) {
			this.fileURL = fileURL;
			this.TotalSize = totalSize;
			this.file = new System.IO.FileInfo( localFilePath );

			// An existing local file counts as bytes already downloaded, so the transfer resumes
			// from its length.
			long currentSize = 0;
			if( file.Exists ) {
				currentSize = file.Length;
			}

			this.currentSize = currentSize;
			// Starts at once from the constructor, so the events exist before any handler can be
			// attached after construction.
			StartDownloading();
		}

		protected override Stream GetOutputStream() {
			// Append mode together with the seek to the end keeps writes after the bytes that are
			// already present; with none to keep the file starts empty. FileShare.Read lets readers
			// see the partial file.
			var stream = new FileStream( file.FullName, currentSize > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read );
			stream.Seek( 0, System.IO.SeekOrigin.End );
			return stream;
		}

		public FileInfo LocalFile {
			get { return file; }
		}
	}
}
