using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvdaRioLib.Diagnostics;

namespace EvdaRioLib.Sockets
{
    /// <summary>
    /// UDP socket for multicast groups. Each datagram received after Create is decoded as UTF-8
    /// and raised through Receive on a pool thread.
    /// </summary>
    public class MultiUdpClient
    {
        #region Constants

        private const string TAG = "MultiUdpClient";

        private const int INFO = 4;

        #endregion Constants

        #region Internal classes

        public class ReceiveEventArgs : EventArgs
        {
            private IPEndPoint m_EndPoint;

            private string m_strMsg;

            public ReceiveEventArgs(IPEndPoint endPoint, string msg)
            {
                m_EndPoint = endPoint;
                m_strMsg = msg;
            }

            public IPEndPoint EndPoint
            {
                get { return m_EndPoint; }
            }

            public string Message
            {
                get { return m_strMsg; }
            }
        }

        #endregion Internal classes

        #region Fields

        private UdpClient m_Client;

        #endregion Fields

        #region Events

        public event EventHandler<ReceiveEventArgs> Receive;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Binds to the port on any address with address reuse, so other programs on this
        /// machine can listen on the same port.
        /// </summary>
        public MultiUdpClient(int port)
        {
            m_Client = new UdpClient();
            m_Client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_Client.Client.Bind(new IPEndPoint(IPAddress.Any, port));

            ATrace.WriteLine(TAG, INFO, "INFO. $MultiUdpClient({0})", port);
        }

        #endregion Constructors

        #region Properties

        public bool MulticastLoopback
        {
            set { m_Client.MulticastLoopback = value; }
        }

        #endregion Properties

        #region Public methods

        public void JoinMulticastGroup(IPAddress addr)
        {
            m_Client.JoinMulticastGroup(addr);
        }

        public void DropMulticastGroup(IPAddress addr)
        {
            m_Client.DropMulticastGroup(addr);
        }

        /// <summary>
        /// Starts receiving.
        /// </summary>
        public void Create()
        {
            m_Client.BeginReceive(EndReceive, null);

            ATrace.WriteLine(TAG, INFO, "INFO. Create()");
        }

        public void Close()
        {
            m_Client.Close();

            ATrace.WriteLine(TAG, INFO, "INFO. Close()");
        }

        public void Send(string msg, IPEndPoint endPoint)
        {
            byte[] data = Encoding.UTF8.GetBytes(msg);
            m_Client.Send(data, data.Length, endPoint);
        }

        #endregion Public methods

        #region Private methods

        private void EndReceive(IAsyncResult ar)
        {
            IPEndPoint endPoint = null;
            byte[] data;

            try
            {
                data = m_Client.EndReceive(ar, ref endPoint);
            }
            catch (Exception e)
            {
                // Close ends the pending receive with an error; that is not traced.
                if (m_Client.Client != null)
                    ATrace.ErrorLine(TAG, e, "ERROR. EndReceive() - Failed to receive data");
                return;
            }

            // The next receive starts after the handler, so datagrams are raised in the order
            // they came.
            var handler = Receive;
            if (handler != null)
                handler(this, new ReceiveEventArgs(endPoint, Encoding.UTF8.GetString(data)));

            m_Client.BeginReceive(EndReceive, null);
        }

        #endregion Private methods
    }
}
