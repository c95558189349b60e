/*
 * Starts the Python store stub on first use of Catalog or Telemetry, on a port picked at that
 * moment, and routes HTTP through it by setting both the http_proxy variable and
 * WebRequest.DefaultWebProxy. Tests add apps by writing folders into the catalog and read uploaded
 * telemetry from the telemetry folder. The assembly attribute turns off parallel test runs, so
 * these process-wide settings and the environment variables set by other tests are never changed
 * by two tests at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs stubs/StoreServer once for the test run, with a catalog folder the tests fill, and points the HTTP proxy at it.
    /// </summary>
    public static class StoreServer
    {
        /// <summary>
        /// Lazy runs Start once and caches the root folder it returns; Port is assigned inside
        /// Start.
        /// </summary>
        private static readonly Lazy<string> Started = new Lazy<string>(Start);

        public static string Catalog { get { return Path.Combine(Started.Value, "catalog"); } }

        public static string Telemetry { get { return Path.Combine(Started.Value, "telemetry"); } }

        public static int Port { get; private set; }

        public static void UseProxy(int port)
        {
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system pick an unused port. The listener is stopped at
            // once so the number can be handed to the server or, in the failed-upload test, used
            // as a proxy with nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void AddApp(string guid, string name, string version, string os, byte[] package)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Catalog, guid)).FullName;
            // For name "Maps" the text holds name=Maps and display=Maps display, followed by
            // version and os lines; the package sits alongside it as package.xap.
            File.WriteAllText(Path.Combine(folder, "app.txt"), string.Format("name={0}\ndisplay={0} display\nversion={1}\nos={2}\n", name, version, os));
            File.WriteAllBytes(Path.Combine(folder, "package.xap"), package);
        }

        private static string Start()
        {
            var root = Path.Combine(Path.GetTempPath(), "wpassist-server-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(root, "catalog"));
            Port = FreePort();
            // The script is found four folders above the test output directory.
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/StoreServer/store_server.py");
            var server = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --catalog \"{2}/catalog\" --telemetry \"{2}/telemetry\"", script, Port, root)) { UseShellExecute = false });
            // Kills the server when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Kill();
            // Polls up to 100 times, 100 ms apart (about 10 seconds), until a TCP connect
            // succeeds; after the last try the loop ends anyway and the proxy is set regardless.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            UseProxy(Port);
            return root;
        }
    }
}
