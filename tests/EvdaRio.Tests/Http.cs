/*
 * Small HTTP helpers for tests against loopback services: finding a free port, and fetching a
 * path's status code and body.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace EvdaRio.Tests
{
    internal static class Http
    {
        /// <summary>
        /// Binds port 0 so the system picks a free port, reads the port number, and releases it for
        /// the caller to bind.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// GET on 127.0.0.1: the status code and the body.
        /// </summary>
        public static Tuple<int, string> Get(int port, string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://127.0.0.1:{0}{1}", port, path));
            request.Timeout = 60000;
            // No proxy, so the request goes straight to 127.0.0.1.
            request.Proxy = null;
            // The connection closes after each request instead of being kept for reuse.
            request.KeepAlive = false;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return Tuple.Create((int)response.StatusCode, reader.ReadToEnd());
            }
            catch (WebException e) when (e.Response != null)
            {
                return Tuple.Create((int)((HttpWebResponse)e.Response).StatusCode, string.Empty);
            }
        }

        public static string Body(int port, string path)
        {
            return Get(port, path).Item2;
        }
    }
}
