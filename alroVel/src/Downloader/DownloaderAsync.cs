/*
 * Performs conditional HTTP GETs through one lazily created HttpClient shared by all instances.
 * ETag and LastModified keep the validators from the last response and send them back as
 * If-None-Match and If-Modified-Since, so an unchanged resource returns NotModified without a
 * body. CreateOutStream must be set before DownloadAsync. Failures come back as error results
 * rather than exceptions.
 */
using log4net;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using alroVel.Api;

namespace alroVel.Downloader {
	public class DownloaderAsync {
		private static readonly ILog log = dravivioLogger.GetLogger( MethodBase.GetCurrentMethod() );

		/// <summary>
		/// Lazy, so the client and its user agent header are set up on first use; one shared client
		/// reuses connections across downloads.
		/// </summary>
		private static Lazy<HttpClient> httpClient = new Lazy<HttpClient>( CreateHttpClient );

		public DownloaderAsync( string requestUri ) : this( CreateUri( requestUri ) ) { }

		public DownloaderAsync( Uri requestUri ) {
			Preconditions.CheckArgumentNotNull( requestUri, "requestUri" );

			RequestUri = requestUri;
		}

		public static HttpClient HttpClient => httpClient.Value;
		public Uri RequestUri { get; }
		public string ETag { get; set; }
		public DateTimeOffset? LastModified { get; set; }
		public Func<Stream> CreateOutStream { get; set; }
		public string OutStreamName { get; set; }
		public Stream OutStream { get; private set; }

		/// <summary>
		/// Downloads server content using conditional GET with ETag and LastModifiedDate values.
		/// </summary>
		/// <returns>Returns downloader result info</returns>
		public virtual async Task<DownloaderResult> DownloadAsync() {
			Preconditions.CheckNotNull( CreateOutStream, "CreateOutStream" );
			// Cleared so that a failure logged by this call names this call's stream, not a
			// previous one.
			OutStream = null;
			try {
				HttpRequestMessage request = CreateRequest();
				// ResponseHeadersRead returns as soon as the headers arrive, so the body streams
				// into the output instead of being buffered in memory first.
				using( HttpResponseMessage response = await HttpClient.SendAsync( request, HttpCompletionOption.ResponseHeadersRead ) ) {
					// Save ETag and last modified date even if response is an error or "Not Modified" (304).
					string remoteEtag = response.Headers.ETag?.Tag;
					if( remoteEtag != null ) {
						ETag = remoteEtag;
					}
					DateTimeOffset? remoteLastModified = response.Content.Headers.LastModified;
					if( remoteLastModified != null ) {
						LastModified = remoteLastModified;
					}

					// If status code is 304 - the locally cached data is still valid.
					if( response.StatusCode == HttpStatusCode.NotModified ) {
						// Nothing is written and CreateOutStream is never called, so the caller's
						// existing copy stays as it is.
						return DownloaderResult.CreateCached();
					}

					// If something is wrong, the server will respond with an "Error Response Message."
					if( !response.IsSuccessStatusCode ) {
						log.Error( $"Cannot download: {RequestUri}, code: {(int)response.StatusCode}, reason: {response.ReasonPhrase}" );
						return DownloaderResult.CreateError( DownloaderResultStatus.HttpError, response.ReasonPhrase );
					}

					try {
						using( Stream outStream = CreateOutStream() ) {
							// Stored before copying, so a write failure can be logged with this
							// stream's name.
							OutStream = outStream;
							await response.Content.CopyToAsync( outStream );
						}
					}
					catch {
						// The new validators describe data that did not arrive whole, so the next
						// call asks unconditionally.
						ETag = null;
						LastModified = null;
						throw;
					}
				}
				return DownloaderResult.CreateDownloaded();
			}
			catch( HttpRequestException exception ) {
				if( log.IsDebugEnabled ) {
					log.Debug( $"Network disconnected for: {RequestUri} error: {exception.Message}" );
				}
				return DownloaderResult.CreateError( DownloaderResultStatus.HttpError, exception.Message );
			}
			catch( TaskCanceledException exception ) {
				if( log.IsDebugEnabled ) {
					log.Debug( $"Operation cancelled for: {RequestUri} detail: {exception.Message}" );
				}
				return DownloaderResult.CreateError( DownloaderResultStatus.HttpError, exception.Message );
			}
			catch( IOException exception ) {
				// These two exception types map to IOError and log the output stream's name; every
				// other failure maps to HttpError.
				log.Warn( $"Cannot write file: {GetOutStreamName()}", exception );
				return DownloaderResult.CreateError( DownloaderResultStatus.IOError, exception.Message );
			}
			catch( UnauthorizedAccessException exception ) {
				log.Warn( $"Cannot access file: {GetOutStreamName()}", exception );
				return DownloaderResult.CreateError( DownloaderResultStatus.IOError, exception.Message );
			}
			catch( Exception exception ) {
				log.Error( $"Unexpected error for: {RequestUri}", exception );
				return DownloaderResult.CreateError( DownloaderResultStatus.HttpError, exception.Message );
			}
		}

		protected static Uri CreateUri( string requestUri ) {
			Preconditions.CheckArgument( !string.IsNullOrEmpty( requestUri ), "requestUri" );
			return new Uri( requestUri );
		}

		private static HttpClient CreateHttpClient() {
			var httpClient = new HttpClient();
			httpClient.DefaultRequestHeaders.UserAgent.ParseAdd( dravivioUserAgentProvider.UserAgent );
			return httpClient;
		}

		/// <summary>
		/// Creates new conditional or unconditional get request for server
		/// depends on ETag or LastModifiedTimestamp existence
		/// </summary>
		/// <returns>Return new conditional http request</returns>
		private HttpRequestMessage CreateRequest() {
			HttpRequestMessage request = new HttpRequestMessage( System.Net.Http.HttpMethod.Get, RequestUri );
			HttpRequestHeaders requestHeaders = request.Headers;
			// An empty ETag adds no If-None-Match, and a null LastModified leaves
			// If-Modified-Since unset, so with neither the request is unconditional.
			if( !string.IsNullOrEmpty( ETag ) ) {
				requestHeaders.IfNoneMatch.TryParseAdd( ETag );
			}
			requestHeaders.IfModifiedSince = LastModified;
			return request;
		}

		/// <summary>
		/// Uses the explicit name first, then a file stream's path, then the stream's type name,
		/// and "-" when no stream was created.
		/// </summary>
		private string GetOutStreamName() {
			if( !string.IsNullOrEmpty( OutStreamName ) ) {
				return OutStreamName;
			}
			Stream outStream = OutStream;
			if( outStream == null ) {
				return "-";
			}
			if( outStream is FileStream fileStream ) {
				return fileStream.Name;
			}
			return outStream.GetType().ToString();
		}
	}
}
