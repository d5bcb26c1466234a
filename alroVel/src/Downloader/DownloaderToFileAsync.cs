/*
 * Downloads into a sibling ".part" file and moves it over the target only after a complete
 * transfer, so a failed download leaves the previous file in place. On success, the target's
 * last-write time is set to the server's Last-Modified. InitByFile reads that time back as a
 * validator, and CheckFile drops the validators when the target is gone.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace alroVel.Downloader {
	public class DownloaderToFileAsync : DownloaderAsync {
		private static readonly ILog log = dravivioLogger.GetLogger( MethodBase.GetCurrentMethod() );

		public DownloaderToFileAsync( string requestUri, string filePath ) : this( CreateUri( requestUri ), filePath ) { }

		public DownloaderToFileAsync( Uri requestUri, string filePath ) : base( requestUri ) {
			Preconditions.CheckArgument( !string.IsNullOrEmpty( filePath ), "filePath" );

			FilePath = filePath;
			TmpFilePath = filePath + ".part";
			CreateOutStream = CreateFileStream;
			OutStreamName = TmpFilePath;
		}

		public string FilePath { get; }
		public string TmpFilePath { get; }

		public override async Task<DownloaderResult> DownloadAsync() {
			DownloaderResult result = await base.DownloadAsync();
			DateTimeOffset? lastModified = LastModified;
			if( result.Status == DownloaderResultStatus.Downloaded ) {
				if( !MoveTmpFile() ) {
					// The target does not hold the new data, so its validators go too.
					ETag = null;
					LastModified = null;
					result = DownloaderResult.CreateError( DownloaderResultStatus.IOError, $"Cannot replace: {FilePath}" );
				}
			}
			else {
				// Runs for NotModified and for errors alike; the temporary file exists only if the
				// base call had started writing a body.
				DeleteTmpFile();
			}
			// A NotModified result also rewrites the timestamp, keeping it in line with the held
			// validator.
			if( !result.IsError && lastModified != null ) {
				SetFileTimeStamp( lastModified.Value );
			}
			return result;
		}

		private FileStream CreateFileStream() {
			// FileMode.Create truncates any leftover .part file, and useAsync true suits the
			// awaited CopyToAsync.
			return new FileStream( TmpFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true );
		}

		public void CheckFile() {
			if( !File.Exists( FilePath ) ) {
				// Download again without conditional headers.
				ETag = null;
				LastModified = null;
			}
		}

		public void InitByFile() {
			if( LastModified != null ) {
				// Nothing to do
				return;
			}
			try {
				DateTime time = File.GetLastWriteTimeUtc( FilePath );
				// Lets a file from an earlier run act as the cache: its write time, set by
				// SetFileTimeStamp, becomes If-Modified-Since.
				LastModified = new DateTimeOffset( time );
			}
			catch( FileNotFoundException ) {
				LastModified = null;
			}
			catch( Exception exception ) {
				LastModified = null;
				log.Warn( $"GetLastWriteTimeUtc failed for: {FilePath} ", exception );
			}
		}

		private void SetFileTimeStamp( DateTimeOffset lastModified ) {
			try {
				File.SetLastWriteTimeUtc( FilePath, lastModified.UtcDateTime );
			}
			catch( Exception exception ) {
				log.Warn( $"SetLastWriteTimeUtc failed for: {FilePath} ", exception );
			}
		}

		private bool MoveTmpFile() {
			try {
				// File.Move fails when the destination exists, so the old file is deleted first.
				File.Delete( FilePath );
				File.Move( TmpFilePath, FilePath );
				return true;
			}
			catch( Exception exception ) {
				log.Error( $"MoveTmpFile failed for: {TmpFilePath}", exception );
				return false;
			}
		}

		private void DeleteTmpFile() {
			try {
				File.Delete( TmpFilePath );
			}
			catch( Exception exception ) {
				log.Warn( $"DeleteTmpFile failed for: {TmpFilePath}", exception );
			}
		}
	}
}
