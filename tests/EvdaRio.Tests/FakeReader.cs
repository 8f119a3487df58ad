using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvdaRioLib.Util;

namespace EvdaRio.Tests
{
    /// <summary>
    /// The reader's side of NetworkDevice's protocol on 127.0.0.1, for one client at a time: the
    /// login, then frames of six session bytes, a little-endian length and a UTF-8 body. Heartbeats
    /// are answered so the link stays up.
    /// </summary>
    internal sealed class FakeReader : IDisposable
    {
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string m_strAnswer;
        private readonly SemaphoreSlim m_Logins = new SemaphoreSlim(0);
        private volatile bool m_isStopped;
        private TcpClient m_Client;
        private NetworkStream m_Stream;
        private byte[] m_Session;

        /// <param name="answer">status line sent after the login, e.g. "HTTP/1.1 200 OK"; null
        /// sends none</param>
        public FakeReader(string answer = "HTTP/1.1 200 OK")
        {
            m_strAnswer = answer;
            m_Listener.Start();
            Task.Run(() => Serve());
        }

        public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

        public string Password { get; private set; }

        /// <summary>
        /// While set, each new client is hung up on before its login.
        /// </summary>
        public bool IsRefusing { get; set; }

        /// <summary>
        /// Waits, up to the given time, for one more login request.
        /// </summary>
        public bool WaitLogin(TimeSpan timeout)
        {
            return m_Logins.Wait(timeout);
        }

        /// <summary>
        /// Drops the link, as a reader that goes away does, and waits for the next client.
        /// </summary>
        public void Drop()
        {
            m_Client.Close();
        }

        public void Send(string text)
        {
            byte[] frame = Frame(text);
            lock (m_Listener)
                m_Stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Sends one data frame in two writes, split inside its body.
        /// </summary>
        public void SendSplit(string text)
        {
            byte[] frame = Frame(text);
            int half = frame.Length - 2;

            lock (m_Listener)
            {
                m_Stream.Write(frame, 0, half);
                Thread.Sleep(300);
                m_Stream.Write(frame, half, frame.Length - half);
            }
        }

        public void Dispose()
        {
            m_isStopped = true;
            m_Listener.Stop();
            if (m_Client != null)
                m_Client.Close();
        }

        private byte[] Frame(string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            byte[] frame = new byte[8 + body.Length];

            Array.Copy(m_Session, frame, 6);
            Array.Copy(BitConverter.GetBytes((ushort)body.Length), 0, frame, 6, 2);
            Array.Copy(body, 0, frame, 8, body.Length);
            return frame;
        }

        private void Serve()
        {
            while (!m_isStopped)
                Accept();
        }

        private void Accept()
        {
            try
            {
                var client = m_Listener.AcceptTcpClient();
                if (IsRefusing)
                {
                    client.Close();
                    return;
                }
                m_Client = client;
                m_Stream = m_Client.GetStream();

                var reader = new StreamReader(m_Stream, Encoding.UTF8);
                string line, session = null;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("SESSION:"))
                        session = line.Substring(8).Split('/')[0];
                    if (line.StartsWith("PASSWORD:"))
                    {
                        Password = line.Substring(9);
                        break;
                    }
                }

                m_Logins.Release();
                if (m_strAnswer == null)
                    return;

                byte[] answer = Encoding.UTF8.GetBytes(m_strAnswer + "\r\nSESSION:" + session + "\r\n");
                m_Session = HexUtil.ToArray(session);
                m_Stream.Write(answer, 0, answer.Length);

                // Every frame from the device is a heartbeat: answer each with one.
                byte[] header = new byte[8];
                while (m_Stream.Read(header, 0, header.Length) == header.Length)
                    lock (m_Listener)
                        m_Stream.Write(header, 0, header.Length);
            }
            catch (Exception)
            {
            }
        }
    }
}
