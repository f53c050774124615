// Stand-in for the update servers that the updater names by host (its version, client-check, svnbin and
// download servers). Point the updater's HTTP proxy at it: whatever the host, GET for path P answers the
// file www + P, or www + P + "_" + query when the request has a query; 404 when there is none.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            Start(port);
            Console.WriteLine("UpdateServer: http://*:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int _port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://*:{0}/", _port));
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(HttpListener _listener)
        {
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www");
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                Uri url = context.Request.Url;
                string path = root + Uri.UnescapeDataString(url.AbsolutePath);
                if (url.Query.Length > 1)
                {
                    path += "_" + url.Query.Substring(1);
                }

                using (HttpListenerResponse response = context.Response)
                {
                    if (File.Exists(path))
                    {
                        byte[] data = File.ReadAllBytes(path);
                        response.ContentLength64 = data.Length;
                        response.OutputStream.Write(data, 0, data.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                }
            }
        }
    }
}
