/*
 * Runs a loopback TCP listener on the thread that calls Listen and handles one connection at a
 * time. The request line's path picks an IHostService call, and its result goes back as a UTF-8
 * plain-text body before the connection closes. Stop may be called from another thread. It clears
 * m_isAlive and stops the listener, which makes the blocked AcceptTcpClient throw and ends the
 * loop without an error trace. Because both methods lock on this, a Stop that comes before Listen
 * keeps the listener from ever starting.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvdaRioLib.Diagnostics;
using EvdaRioLib.Interface.Host;

namespace EvdaRioLib
{
    /// <summary>
    /// Serves host programs over HTTP/1.1 on 127.0.0.1, one request at a time. A GET path names
    /// the IHostService call, e.g. "GET /CheckState" answers "Connected"; any other path gets 404.
    /// </summary>
    internal class HostManager
    {
        #region Constants

        private const string TAG = "HostManager";

        /// <summary>
        /// Trace level for the listener's start and stop and for each request summary.
        /// </summary>
        private const int INFO = 3;

        /// <summary>
        /// Trace level for the raw request line.
        /// </summary>
        private const int IODUMP = 4;

        /// <summary>
        /// Applied as ReceiveTimeout, so a client that stops sending can hold the single loop for
        /// at most this long per read.
        /// </summary>
        private const int RECV_TIMEOUT = 3000;  // mseconds

        #endregion Constants

        #region Fields

        private IHostService m_Service;

        private int m_nPort;

        private TcpListener m_Listener;

        /// <summary>
        /// Cleared by Stop, also when Stop comes before Listen has started.
        /// </summary>
        private bool m_isAlive;

        #endregion Fields

        #region Constructors

        public HostManager(IHostService service, int port)
        {
            m_Service = service;
            m_nPort = port;
            m_Listener = null;
            // Starts true so that Listen proceeds; only Stop clears it.
            m_isAlive = true;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Blocks until Stop. A port that can't be listened on is traced and Listen returns.
        /// </summary>
        public void Listen()
        {
            try
            {
                lock (this)
                {
                    // Stop has already run, so no listener is created.
                    if (!m_isAlive)
                        return;

                    m_Listener = new TcpListener(IPAddress.Loopback, m_nPort);
                    m_Listener.Start();
                }
            }
            catch (Exception e)
            {
                // Reached when the listener cannot start, for example when the port is already in
                // use.
                ATrace.ErrorLine(TAG, e, "ERROR. Listen({0}) - Failed to listen", m_nPort);
                return;
            }

            ATrace.WriteLine(TAG, INFO, "+++ INFO. Listen({0})", m_nPort);

            while (m_isAlive)
            {
                try
                {
                    // The client is disposed after each response, which matches the Connection:
                    // close header.
                    using (TcpClient client = m_Listener.AcceptTcpClient())
                    {
                        Process(client);
                    }
                }
                catch (Exception e)
                {
                    // An exception after Stop comes from the interrupted accept and is not traced.
                    if (m_isAlive)
                        ATrace.ErrorLine(TAG, e, "ERROR. Listen({0}) - Failed to process request", m_nPort);
                }
            }

            ATrace.WriteLine(TAG, INFO, "--- INFO. Listen({0})", m_nPort);
        }

        public void Stop()
        {
            lock (this)
            {
                m_isAlive = false;

                if (m_Listener != null)
                    m_Listener.Stop();
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Stop()");
        }

        #endregion Public methods

        #region Private methods

        private void Process(TcpClient client)
        {
            client.ReceiveTimeout = RECV_TIMEOUT;

            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);

            // Request line, e.g. "GET /ReadData HTTP/1.1"; the headers up to the empty line are
            // read and not used.
            string request = reader.ReadLine();
            string line;
            // Reads until the blank line that ends the headers, or until end of stream, where
            // ReadLine returns null.
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
            }

            ATrace.WriteLine(TAG, IODUMP, "RECV. [{0}]", request);

            // A null request line becomes an empty path and so a 404. For example, "GET
            // /ReadData?x=1 HTTP/1.1" gives tok[1] "/ReadData?x=1" and path "/ReadData".
            string[] tok = (request ?? string.Empty).Split(' ');
            string path = (tok.Length > 1) ? tok[1].Split('?')[0] : string.Empty;
            string body = Call(path);

            // Any null from Call gives a 404 with an empty body and Content-Length 0, including a
            // null ReadData result.
            string status = (body == null) ? "404 Not Found" : "200 OK";
            byte[] data = Encoding.UTF8.GetBytes(body ?? string.Empty);
            // Content-Length counts UTF-8 bytes, not characters; for example, a body of "한" is 3
            // bytes.
            string header = string.Format("HTTP/1.1 {0}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                status, data.Length);

            byte[] head = Encoding.ASCII.GetBytes(header);
            stream.Write(head, 0, head.Length);
            stream.Write(data, 0, data.Length);

            ATrace.WriteLine(TAG, INFO, "INFO. Process([{0}]) - [{1}]", path, status);
        }

        /// <summary>
        /// The result of the call the path names, or null for an unknown path.
        /// </summary>
        private string Call(string path)
        {
            switch (path)
            {
                case "/CheckState":
                    // These calls send their result's ToString text; the list calls below go
                    // through ToText instead.
                    return m_Service.CheckState().ToString();
                case "/Connect":
                    return m_Service.Connect().ToString();
                case "/Disconnect":
                    return m_Service.Disconnect().ToString();
                case "/ReadData":
                    return m_Service.ReadData();
                case "/StartList":
                    return ToText(m_Service.StartList());
                case "/StopList":
                    return ToText(m_Service.StopList());
                case "/DeleteList":
                    return ToText(m_Service.DeleteList());
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives lowercase "true" or "false", unlike bool.ToString, which gives "True" or "False".
        /// </summary>
        private static string ToText(bool result)
        {
            return result ? "true" : "false";
        }

        #endregion Private methods
    }
}
