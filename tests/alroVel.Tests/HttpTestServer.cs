/*
 * Runs an HttpListener on a free loopback port and passes each request to the given async handler
 * on its own task. After the handler finishes, whether it succeeded or threw, the response is
 * closed. Dispose closes the listener, which ends the accept loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace alroVel.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 that answers each request with the handler it is given.
    /// </summary>
    sealed class HttpTestServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public HttpTestServer(Func<HttpListenerContext, Task> handler)
        {
            // Binding to port 0 makes the OS pick an unused port, which is read back and released
            // before HttpListener claims it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once the listener is closed, and the loop returns on
                    // that.
                    try { context = await listener.GetContextAsync(); }
                    catch { return; }
                    _ = Task.Run(async () =>
                    {
                        try { await handler(context); }
                        catch { }
                        finally { try { context.Response.Close(); } catch { } }
                    });
                }
            });
        }

        public string Url { get; }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
