// The download server's stand-in (not the product's server): a static file server on 127.0.0.1
// that serves one folder and nothing else. The tests compile it in and start it on a free port;
// by hand: mcs -out:DownloadServer.exe stubs/DownloadServer.cs && mono DownloadServer.exe <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace InsMan.Stubs
{
    public class DownloadServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        private readonly string rootDir;

        /// <summary>
        /// The base URL to put into Config.ServerUrl.
        /// </summary>
        public string Url { get; }

        public DownloadServer(string rootDir, int port = 0)
        {
            this.rootDir = Path.GetFullPath(rootDir);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = string.Format("http://127.0.0.1:{0}/", port);
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var path = Path.GetFullPath(Path.Combine(rootDir, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                using (var response = context.Response)
                {
                    if (!path.StartsWith(rootDir + Path.DirectorySeparatorChar) || !File.Exists(path))
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    var bytes = File.ReadAllBytes(path);
                    response.ContentLength64 = bytes.Length;
                    await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            using (var server = new DownloadServer(args[0], int.Parse(args[1])))
            {
                Console.WriteLine("Serving {0} at {1}; press Enter to stop.", args[0], server.Url);
                Console.ReadLine();
            }
        }
    }
}
