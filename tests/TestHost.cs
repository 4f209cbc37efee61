using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Plugins.Timelines;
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
            Environment.SetEnvironmentVariable("PLUGIN_DATA_FOLDER", folder);
            var host = new Host();
            host.LoadPlugins(TextWriter.Null);
            return host;
        }

        /// <summary>
        /// Runs the day-view loader registered for the timelines' type on all of them at once, and
        /// answers each report it makes: the timeline, its result and its exception.
        /// </summary>
        public static List<Tuple<Timeline, DayViewLoadResult, Exception>> LoadEach(Host host, Timeline[] timelines, DateTime from, DateTime to)
        {
            var reports = new List<Tuple<Timeline, DayViewLoadResult, Exception>>();
            var done = new CountdownEvent(timelines.Length);
            host.SourceTypes.DayViewLoaders[timelines[0].TypeName].BeginLoad(timelines.ToDictionary(t => t, t => (object)null), from, to, (results, e) =>
            {
                lock (reports)
                    reports.AddRange(results.Select(r => Tuple.Create(r.Key, r.Value, e)));
                done.Signal();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            return reports;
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
