/*
 * Tests two file downloaders against local HTTP servers whose request handlers are given as
 * lambdas. DownloaderToFileAsync is checked for conditional GET with ETag and Last-Modified
 * validators, a ".part" file, and keeping the old file on 304, HTTP errors and cut-off bodies.
 * dravivioDownloaderToFile is checked for range resume, pause, resume and cancel, observed through
 * its events. Servers wait on TaskCompletionSource gates so handlers are attached before any
 * response arrives, and every wait is bounded by a ten-second timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using alroVel.Downloader;
using Xunit;

namespace alroVel.Tests
{
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty temp
        /// directory.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("alroVel-dl").FullName;

        public void Dispose()
        {
            // Recursive delete, because the tests leave finished files and possible ".part" files
            // behind.
            Directory.Delete(dir, true);
        }

        static async Task Write(HttpListenerResponse response, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            // The length is set before the first write because HttpListener sends the headers with
            // the first body bytes; this also keeps the response from being chunked.
            response.ContentLength64 = data.Length;
            await response.OutputStream.WriteAsync(data, 0, data.Length);
        }

        [Fact]
        public async Task ConditionalGetWritesViaPartFileAndKeepsFileOn304AndOnError()
        {
            // The handler reads these flags on every request, so the test switches server
            // behaviour between calls to DownloadAsync.
            bool fail = false, cut = false;
            string ifNoneMatch = null;
            var lastModified = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            using var server = new HttpTestServer(async ctx =>
            {
                // Recorded on every request, so after each call it shows which validator the
                // downloader last sent.
                ifNoneMatch = ctx.Request.Headers["If-None-Match"];
                if (fail) { ctx.Response.StatusCode = 500; return; }
                if (cut)
                {
                    // A new version whose body breaks off halfway.
                    ctx.Response.Headers["ETag"] = "\"v2\"";
                    // Announces 10 bytes but sends only 5 and then aborts, so the client sees a
                    // truncated body rather than a clean end.
                    ctx.Response.ContentLength64 = 10;
                    await ctx.Response.OutputStream.WriteAsync(Encoding.ASCII.GetBytes("hello"));
                    await ctx.Response.OutputStream.FlushAsync();
                    ctx.Response.Abort();
                    return;
                }
                ctx.Response.Headers["ETag"] = "\"v1\"";
                ctx.Response.Headers["Last-Modified"] = lastModified.ToString("R");
                // The 304 is sent only when the client echoes the exact quoted ETag, quotes
                // included.
                if (ifNoneMatch == "\"v1\"") { ctx.Response.StatusCode = 304; return; }
                await Write(ctx.Response, "hello");
            });
            string file = Path.Combine(dir, "data.bin");
            var downloader = new DownloaderToFileAsync(server.Url + "data", file);

            var result = await downloader.DownloadAsync();
            Assert.Equal(DownloaderResultStatus.Downloaded, result.Status);
            Assert.Equal("hello", File.ReadAllText(file));
            // The body is written to file + ".part" first, and the test expects no ".part" file to
            // be left once the download completes.
            Assert.False(File.Exists(file + ".part"));
            Assert.Equal("\"v1\"", downloader.ETag);
            // The file's write time is expected to equal the server's Last-Modified, here
            // 2024-03-01 12:00:00 UTC, sent in RFC 1123 format.
            Assert.Equal(lastModified, File.GetLastWriteTimeUtc(file));

            result = await downloader.DownloadAsync();
            Assert.Equal("\"v1\"", ifNoneMatch);
            Assert.Equal(DownloaderResultStatus.NotModified, result.Status);
            Assert.Equal("hello", File.ReadAllText(file));

            fail = true;
            // A leftover ".part" file is planted so the test can check that a failed request
            // removes it.
            File.WriteAllText(file + ".part", "stale");
            result = await downloader.DownloadAsync();
            Assert.True(result.IsError);
            Assert.Equal(DownloaderResultStatus.HttpError, result.Status);
            Assert.False(File.Exists(file + ".part"));
            Assert.Equal("hello", File.ReadAllText(file));

            // A body cut short keeps the file and is not taken for the new version next time.
            (fail, cut) = (false, true);
            Assert.True((await downloader.DownloadAsync()).IsError);
            Assert.Equal("hello", File.ReadAllText(file));
            cut = false;
            await downloader.DownloadAsync();
            // After the truncated v2 response, the next request is expected to carry no
            // If-None-Match at all, so neither "v1" nor the partial "v2" is reused.
            Assert.Null(ifNoneMatch);
        }

        [Fact]
        public void MissingFileClearsValidators()
        {
            var downloader = new DownloaderToFileAsync("http://127.0.0.1/x", Path.Combine(dir, "none")) { ETag = "\"a\"", LastModified = DateTimeOffset.UtcNow };
            // Only CheckFile is called, so the URL is never requested; with no file at the path,
            // the test expects both validators to be cleared.
            downloader.CheckFile();
            Assert.Null(downloader.ETag);
            Assert.Null(downloader.LastModified);
        }

        const string Content = "0123456789";

        /// <summary>
        /// Serves Content from the requested range once the gate opens.
        /// </summary>
        static HttpTestServer RangeServer(Func<Task> gate, Action<string> range = null)
        {
            return new HttpTestServer(async ctx =>
            {
                await gate();
                string header = ctx.Request.Headers["Range"];
                range?.Invoke(header);
                // For "bytes=4-" this parses 4, so the response is Content.Substring(4), "456789",
                // with status 206.
                int from = int.Parse(header.Substring("bytes=".Length).Split('-')[0]);
                ctx.Response.StatusCode = 206;
                await Write(ctx.Response, Content.Substring(from));
            });
        }

        [Fact]
        public async Task ResumesPartlyPresentFileWithRange()
        {
            string file = Path.Combine(dir, "video.mp4");
            // Four bytes are already present, so the expected Range start is 4.
            File.WriteAllText(file, "0123");
            var gate = new TaskCompletionSource();
            var success = new TaskCompletionSource();
            string range = null;
            using var server = RangeServer(() => gate.Task, r => range = r);

            // Download starts without an explicit call; the last argument is 10, the length of
            // Content, and it matches the CurrentSize expected later.
            var downloader = new dravivioDownloaderToFile(server.Url + "video", file, 10);
            downloader.DownloadSuccess += d => success.TrySetResult();
            // The gate opens only after DownloadSuccess is subscribed, so completion cannot come
            // before the handler is attached.
            gate.SetResult();

            await success.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.StartsWith("bytes=4-", range);
            // The four bytes already on disk plus the six served give all ten bytes of Content.
            Assert.Equal(Content, File.ReadAllText(file));
            Assert.Equal(10, downloader.CurrentSize);

            // A server that ignores the range sends the whole file, which replaces the part.
            File.WriteAllText(file, "0123");
            var whole = new TaskCompletionSource();
            var wholeGate = new TaskCompletionSource();
            // This server ignores Range and returns 200 with the full body, so the file is
            // expected to hold Content alone, not "0123" followed by Content.
            using var wholeServer = new HttpTestServer(async ctx => { await wholeGate.Task; await Write(ctx.Response, Content); });
            new dravivioDownloaderToFile(wholeServer.Url + "video", file, 10).DownloadSuccess += d => whole.TrySetResult();
            wholeGate.SetResult();
            await whole.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(Content, File.ReadAllText(file));
        }

        [Fact]
        public async Task PauseResumeAndCancelRaiseTheirEvents()
        {
            string file = Path.Combine(dir, "paused.mp4");
            var gate = new TaskCompletionSource();
            var statusChanged = new TaskCompletionSource();
            var success = new TaskCompletionSource();
            using var server = RangeServer(() => gate.Task);

            var downloader = new dravivioDownloaderToFile(server.Url + "video", file, 10);
            downloader.DownloadStatusChanged += d => { if (d.IsPaused) statusChanged.TrySetResult(); };
            downloader.DownloadSuccess += d => success.TrySetResult();
            // Paused while the request is still held at the gate, so the pause happens before any
            // body bytes arrive.
            downloader.Pause();
            gate.SetResult();
            await statusChanged.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.False(success.Task.IsCompleted);
            // The paused transfer raises its event just before it lets go of its slot.
            await Task.Delay(200);

            downloader.Resume();
            await success.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(Content, File.ReadAllText(file));

            var failed = new TaskCompletionSource();
            var cancelGate = new TaskCompletionSource();
            using var cancelServer = RangeServer(() => cancelGate.Task);
            var cancelled = new dravivioDownloaderToFile(cancelServer.Url + "video", Path.Combine(dir, "cancelled.mp4"), 10);
            cancelled.DownloadFailed += d => failed.TrySetResult();
            // Cancelled before the server answers; DownloadFailed is expected, with
            // DownloadException an OperationCanceledException or a subclass such as
            // TaskCanceledException.
            cancelled.CancelDownload();
            cancelGate.SetResult();
            await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.IsAssignableFrom<OperationCanceledException>(cancelled.DownloadException);

            // Resumed before the paused transfer has stopped, the download goes on once it has.
            var resumedSuccess = new TaskCompletionSource();
            var resumeGate = new TaskCompletionSource();
            using var resumeServer = RangeServer(() => resumeGate.Task);
            var resumed = new dravivioDownloaderToFile(resumeServer.Url + "video", Path.Combine(dir, "resumed.mp4"), 10);
            resumed.DownloadSuccess += d => resumedSuccess.TrySetResult();
            // Pause and Resume are called back to back while the first request is still blocked at
            // the gate.
            resumed.Pause();
            resumed.Resume();
            resumeGate.SetResult();
            await resumedSuccess.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
    }
}
