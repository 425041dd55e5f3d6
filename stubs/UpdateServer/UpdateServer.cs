// Stand-in for the maker's update web server, which cannot be reached from here. It listens on
// 127.0.0.1 and serves the files of one folder as they are, for requests in proxy form
// (GET http://host/path) and plain form (GET /path) alike: 200 with the file, 200 for the root,
// 404 for anything else. Point http_proxy at it and CMUpdater's web addresses reach it unchanged.
//
// Usage: mono UpdateServer.exe port folder
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public sealed class FileServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string root;
        private readonly Thread thread;

        public FileServer(int port, string folder)
        {
            root = Path.GetFullPath(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// The port listened on; the one chosen by the system when 0 was given.
        /// </summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try
                        {
                            Answer(client.GetStream());
                        }
                        catch (IOException)
                        {
                            // The client went away; wait for the next one.
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (InvalidOperationException)
            {
                // Stopped or disposed while waiting in AcceptTcpClient (Mono: "Not listening");
                // ObjectDisposedException is one of these too.
            }
        }

        private void Answer(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string requestLine = reader.ReadLine();
            if (requestLine == null)
                return;
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
                // Headers are not needed.
            }

            string[] parts = requestLine.Split(' ');
            string target = parts.Length > 1 ? parts[1] : "/";
            Uri absolute;
            string path = Uri.TryCreate(target, UriKind.Absolute, out absolute) && absolute.Scheme.StartsWith("http")
                ? absolute.AbsolutePath : target.Split('?')[0];
            path = Uri.UnescapeDataString(path);

            byte[] body;
            string status;
            string file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
            if (path == "/")
            {
                status = "200 OK";
                body = new byte[0];
            }
            else if (file.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file))
            {
                status = "200 OK";
                body = File.ReadAllBytes(file);
            }
            else
            {
                status = "404 Not Found";
                body = Encoding.ASCII.GetBytes("Not found");
            }
            Console.WriteLine("{0} -> {1}", requestLine, status);

            string type = file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "text/xml" : "text/plain";
            // Each connection serves one request. Through a proxy, Mono reads Proxy-Connection rather
            // than Connection to tell whether it may send another request on the same connection.
            string header = string.Format(CultureInfo.InvariantCulture,
                "HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n", status, type, body.Length);
            byte[] head = Encoding.ASCII.GetBytes(header);
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: UpdateServer port folder");
                return 2;
            }
            using (FileServer server = new FileServer(int.Parse(args[0], CultureInfo.InvariantCulture), args[1]))
            {
                Console.WriteLine("Serving {0} on 127.0.0.1:{1}", Path.GetFullPath(args[1]), server.Port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
