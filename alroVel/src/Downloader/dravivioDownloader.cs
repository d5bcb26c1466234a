using log4net;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using alroVel.Api;

namespace alroVel.Downloader {
	/// <summary>
	/// Resumable background downloader that requests a byte range starting at currentSize. Pause
	/// cancels the transfer and Resume restarts it from the bytes already written.
	/// </summary>
	public abstract class dravivioDownloader : dravivioEventRaiser {
		const int READ_WINDOW_LENGTH = 1024;
		/// <summary>
		/// 1024^4 bytes. The L suffix on the last factor makes the multiplication long, so it does
		/// not overflow int.
		/// </summary>
		const long MAX_SIZE = 1024 * 1024 * 1024 * 1024L; // 1 TB

		private static ILog log = dravivioLogger.GetLogger( MethodBase.GetCurrentMethod() );

		public delegate void dravivioDownloadTaskAction( dravivioDownloader downloadTask );

		dravivioWeakEvent<dravivioDownloadTaskAction> _DownloadSuccess;
		public event dravivioDownloadTaskAction DownloadSuccess {
			add { _DownloadSuccess += value; }
			remove { _DownloadSuccess -= value; }
		}

		dravivioWeakEvent<dravivioDownloadTaskAction> _DownloadStatusChanged;
		public event dravivioDownloadTaskAction DownloadStatusChanged {
			add { _DownloadStatusChanged += value; }
			remove { _DownloadStatusChanged -= value; }
		}

		dravivioWeakEvent<dravivioDownloadTaskAction> _DownloadFailed;
		public event dravivioDownloadTaskAction DownloadFailed {
			add { _DownloadFailed += value; }
			remove { _DownloadFailed -= value; }
		}

		/// <summary>
		/// Actual downloaded file size
		/// </summary>
		protected long currentSize = 0;

		/// <summary>
		/// Actual Downloaded file size
		/// </summary>
		public long CurrentSize {
			get { return currentSize; }
		}

		/// <summary>
		/// Expectet total size of the downloaded file
		/// </summary>
		public long TotalSize { get; protected set; }

		/// <summary>
		/// Url of the file to download
		/// </summary>
		protected string fileURL;

		private Exception _downloadException = null;

		private CancellationTokenSource _downloadCancelation;

		private volatile bool paused = false;
		/// <summary>
		/// Set when Resume comes while the paused transfer is still stopping; that transfer then
		/// starts the next one.
		/// </summary>
		private volatile bool restart = false;
		public bool IsPaused { get { return paused; } }

		public Exception DownloadException {
			get { return this._downloadException; }
		}

		/// <summary>
		/// With no transfer running, cancelling just raises DownloadFailed so that listeners still
		/// get a final event.
		/// </summary>
		public void CancelDownload() {
			if( _downloadCancelation != null ) {
				_downloadCancelation.Cancel();
			}
			else {
				CallEvent( _DownloadFailed, this );
			}
		}

		/// <summary>
		/// pauses the current downloading
		/// </summary>
		public void Pause() {
			if( paused ) return;
			paused = true;

			if( _downloadCancelation != null ) {
				_downloadCancelation.Cancel();
			}
		}

		/// <summary>
		/// Resumes the paused downloading in case it is paused
		/// </summary>
		public void Resume() {
			if( !paused ) return;
			paused = false;

			StartDownloading();
		}

		protected abstract System.IO.Stream GetOutputStream();

		/// <summary>
		/// Starts the download if is not paused
		/// </summary>
		protected void StartDownloading() {
			if( paused ) {
				return;
			}
			Download();
			CallEvent( _DownloadStatusChanged, this );
		}

		/// <summary>
		/// Starts the downloading file in background
		/// </summary>
		private void Download() {
			// At most one transfer runs at a time. The token source is cleared in the finally
			// block of DownloadAsync.
			if( _downloadCancelation != null ) {
				restart = _downloadCancelation.IsCancellationRequested;
				log.Warn( "Previous download not finished yet." );
				return;
			}
			_downloadException = null;
			_downloadCancelation = new CancellationTokenSource();
			CancellationToken ct = _downloadCancelation.Token;

			var backgroundTask = new Task( () => { DownloadAsync( ct ); }, ct, TaskCreationOptions.LongRunning );
			backgroundTask.Start();
		}

		private async void DownloadAsync( CancellationToken ct ) {
			Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
			try {
				// A resume offset above the limit ends at once and raises the success event without
				// downloading; the finally block still frees the transfer's slot.
				if( currentSize > MAX_SIZE ) {
					//Strange file so big 
					log.Error( $"Cannot download more than 1TB, url: {fileURL}" );
					CallEvent( _DownloadSuccess, this );
					return;
				}
				var webRequest = WebRequest.CreateHttp( new Uri( fileURL ) );
				webRequest.UserAgent = dravivioUserAgentProvider.UserAgent;
				// Requests bytes from currentSize onwards so the output is appended. The upper
				// bound is MAX_SIZE rather than the file length.
				webRequest.AddRange( currentSize, MAX_SIZE );
				using( var response = await webRequest.GetResponseAsync() ) {
					// A server that ignores the range sends the whole file, which then replaces the
					// bytes already present.
					if( ( (HttpWebResponse)response ).StatusCode != HttpStatusCode.PartialContent )
						currentSize = 0;
					using( var outputWriter = new BinaryWriter( GetOutputStream() ) ) {
						if( response.ContentLength < 0 )
							TotalSize = -1;
						else
							TotalSize = currentSize + response.ContentLength;
						var responseSegmentedStream = response.GetResponseStream();
						var responseSegmentedBuffer = new byte[READ_WINDOW_LENGTH];
						var nLen = await responseSegmentedStream.ReadAsync( responseSegmentedBuffer, 0, responseSegmentedBuffer.Length, ct );
						long lastChangeBytesCount = currentSize;
						while( nLen > 0 ) {
							outputWriter.Write( responseSegmentedBuffer, 0, nLen );
							currentSize += nLen;
							// Progress is raised about every 512 KB rather than for every 1 KB
							// read.
							if( currentSize - lastChangeBytesCount > 1024 * 512 ) {
								CallEvent( _DownloadStatusChanged, this );
								lastChangeBytesCount = currentSize;
							}
							ct.ThrowIfCancellationRequested();
							nLen = await responseSegmentedStream.ReadAsync( responseSegmentedBuffer, 0, responseSegmentedBuffer.Length, ct );
						}
					}
				}
			}
			catch( Exception e ) {
				// A cancellation caused by Pause reports only a status change, not a failure, also
				// when Resume came meanwhile. Cancelling without pausing is treated as a failure.
				if( ct.IsCancellationRequested && ( paused || restart ) ) {
					CallEvent( _DownloadStatusChanged, this );
					return;
				}
				_downloadException = e;
				CallEvent( _DownloadFailed, this );
				return;
			}
			finally {
				_downloadCancelation?.Dispose();
				_downloadCancelation = null;
				if( restart ) {
					restart = false;
					StartDownloading();
				}
			}
			// A size mismatch is only logged; success is still raised.
			if( TotalSize >= 0 && currentSize != TotalSize ) {
				log.Error( $"Wrong TotalSize, url: {fileURL}, current: {currentSize}, total: {TotalSize}" );
			}
			CallEvent( _DownloadSuccess, this );
		}
	}
}
