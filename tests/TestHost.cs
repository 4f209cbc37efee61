/*
 * Shared test setup: a Host with both plug-ins whose data goes to a new temporary folder, and a
 * loopback HTTP server that answers fixed texts by path. Tests in the assembly run one at a time,
 * since Load sets a process-wide environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Start;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class TestHost
    {
        /// <summary>
        /// The start's host with both plug-ins loaded, their data in a new folder.
        /// </summary>
        public static Host Load()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Set before the Host is created, so the whole load sees the new folder; the GUID
            // gives each call its own.
            Environment.SetEnvironmentVariable("PLUGIN_DATA_FOLDER", folder);
            var host = new Host();
            host.LoadPlugins(TextWriter.Null);
            return host;
        }
    }

    /// <summary>
    /// Serves the given paths' texts on loopback; any other path answers 404.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer(Dictionary<string, string> files)
        {
            // Port 0 lets the system pick a free port, which is read back and released so
            // HttpListener can bind it.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port + "/";
            socket.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    var context = _listener.GetContext();
                    string text;
                    // Matching uses the path without the query, so keys start with a slash; an
                    // unknown path leaves text null, sent as an empty 404 body.
                    context.Response.StatusCode = files.TryGetValue(context.Request.Url.AbsolutePath, out text) ? 200 : 404;
                    var bytes = Encoding.UTF8.GetBytes(text ?? "");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
