/*
 * Discovers devices over multicast. Create starts a parse thread, then opens a MultiUdpClient
 * joined to the group, and Client_Receive queues every received datagram under a lock. The parse
 * thread drains that queue, so parsing and ScanDevice events run on it rather than on the
 * receiving side. Start runs a timer that sends an M-SEARCH request at once and then every second
 * until Stop. Both HTTP/1.1 replies and NOTIFY announcements are parsed into the same fields, and
 * ScanDevice is raised only when all eight flag bits are collected. Close stops the timer, ends
 * the parse thread and leaves the group.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using EvdaRioLib.Diagnostics;
using EvdaRioLib.Sockets;

namespace EvdaRioLib
{
    public class ScanManager
    {
        #region Constants

        private const string TAG = "ScanManager";

        private const int INFO = 3;

        /// <summary>
        /// The multicast group, used both for joining in Create and as the destination of each
        /// M-SEARCH.
        /// </summary>
        private const string SSDP_ADDR = "233.192.120.50";

        private const int SSDP_PORT = 3400;

        /// <summary>
        /// Milliseconds between M-SEARCH sends.
        /// </summary>
        private const int SCAN_INTERVAL = 1000;

        private const string MSG_NOTIFY = "NOTIFY";

        private const string MSG_RESPONSE = "HTTP/1.1";

        private const string NAME_HOST = "HOST";

        private const string NAME_CACHE_CONTROL = "CACHE-CONTROL";

        private const string NAME_LOCATION = "LOCATION";

        private const string NAME_NT = "NT";

        private const string NAME_NTS = "NTS";

        private const string NAME_EXT = "EXT";

        private const string NAME_USN = "USN";

        private const string NAME_DATE = "DATE";

        private const string NAME_SERVER = "SERVER";

        private const string NAME_ST = "ST";

        /// <summary>
        /// Each bit marks one field found while parsing a message; ScanDevice needs the full
        /// SSDP_FLAG mask.
        /// </summary>
        private const int SSDP_FLAG_NAME = 0x01;

        private const int SSDP_FLAG_ADDRESS = 0x02;

        private const int SSDP_FLAG_PORT = 0x04;

        private const int SSDP_FLAG_TYPE = 0x08;

        private const int SSDP_FLAG_MAC = 0x10;

        private const int SSDP_FLAG_SESSION = 0x20;

        /// <summary>
        /// NT and ST share bit 0x40, and NTS and SERVER share 0x80. The response parser sets these
        /// bits from the SERVER and ST lines; the notify parser sets them through SSDP_FLAG_SERVER
        /// and SSDP_FLAG_ST from the NTS and NT lines.
        /// </summary>
        private const int SSDP_FLAG_NT = 0x40;

        private const int SSDP_FLAG_NTS = 0x80;

        private const int SSDP_FLAG_ST = 0x40;

        private const int SSDP_FLAG_SERVER = 0x80;

        /// <summary>
        /// All eight bits from 0x01 to 0x80; any missing field keeps a message from raising
        /// ScanDevice.
        /// </summary>
        private const int SSDP_FLAG = 0xFF;

        #endregion Constants

        #region Internal classes

        /// <summary>
        /// One queued datagram; the parse thread reads only its Message.
        /// </summary>
        private class RecvDataItem
        {
            #region Fields

            private IPEndPoint m_EndPoint;

            private string m_strMsg;

            #endregion Fields

            #region Constructors

            public RecvDataItem()
            {
                m_EndPoint = null;
                m_strMsg = string.Empty;
            }

            public RecvDataItem(IPEndPoint endPoint, string msg)
            {
                m_EndPoint = endPoint;
                m_strMsg = msg;
            }

            public RecvDataItem(MultiUdpClient.ReceiveEventArgs e)
            {
                m_EndPoint = e.EndPoint;
                m_strMsg = e.Message;
            }

            #endregion Constructors

            #region Properties

            public IPEndPoint EndPoint
            {
                get { return m_EndPoint; }
                set { m_EndPoint = value; }
            }

            public string Message
            {
                get { return m_strMsg; }
                set { m_strMsg = value; }
            }

            #endregion Properties
        }

        #endregion // Internal classes
        
        #region Fields

        private MultiUdpClient m_Client;

        /// <summary>
        /// Shared between Client_Receive and the parse thread; every Enqueue and Dequeue holds a
        /// lock on the queue itself.
        /// </summary>
        private Queue<RecvDataItem> m_queRecvData;

        /// <summary>
        /// Non-null only between Start and Stop, which is what IsDiscover reports.
        /// </summary>
        private System.Threading.Timer m_timerAction;

        private Thread m_ParseThread;

        /// <summary>
        /// Set true by Create before the parse thread starts. Close clears it to end the polling
        /// loop.
        /// </summary>
        private bool m_isAliveParse;

        #endregion Fields

        #region Public classes

        /// <summary>
        /// Values from the EXT line (name, address, port) and the USN line (MAC and session) of one
        /// qualifying message.
        /// </summary>
        public class ScanDeviceEventArgs : EventArgs
        {
            #region Fields

            private string m_strName;

            private string m_strAddr;

            private int m_nPort;

            private string m_strMac;

            private string m_strSession;

            #endregion Fields

            #region Constructors

            public ScanDeviceEventArgs(string name, string addr, int port, string mac, string session)
            {
                m_strName = name;
                m_strAddr = addr;
                m_nPort = port;
                m_strMac = mac;
                m_strSession = session;
            }

            #endregion Constructors

            #region Public properties

            public string Name
            {
                get { return m_strName; }
            }

            public string Address
            {
                get { return m_strAddr; }
            }

            public int Port
            {
                get { return m_nPort; }
            }

            public string Mac
            {
                get { return m_strMac; }
            }

            public string Session
            {
                get { return m_strSession; }
            }

            #endregion Public properties
        }

        #endregion Public classes

        #region Public events

        public event EventHandler<ScanDeviceEventArgs> ScanDevice;

        #endregion Public events
        
        #region Constructors

        public ScanManager()
        {
            m_Client = null;
            m_queRecvData = new Queue<RecvDataItem>();

            m_ParseThread = null;
            m_isAliveParse = false;

            m_timerAction = null;

            ATrace.WriteLine(TAG, INFO, "INFO. $ScanManager()");
        }

        #endregion Constructors

        #region Properties

        public bool IsDiscover
        {
            get { return m_timerAction != null; }
        }

        #endregion Properties
        
        #region Public methods

        /// <summary>
        /// The parse thread is started before the client, so a consumer exists when the first
        /// datagram is queued. Start must come after Create, because the timer callback sends
        /// through m_Client. Always returns true.
        /// </summary>
        public bool Create()
        {
            m_isAliveParse = true;
            m_ParseThread = new Thread(ParseThreadCallback);
            m_ParseThread.Start();

            m_Client = new MultiUdpClient(SSDP_PORT);
            m_Client.Receive += Client_Receive;
            m_Client.JoinMulticastGroup(IPAddress.Parse(SSDP_ADDR));
            m_Client.MulticastLoopback = false;
            m_Client.Create();

            ATrace.WriteLine(TAG, INFO, "INFO. Create()");
            return true;
        }

        /// <summary>
        /// Order matters. The timer is stopped first so that no more sends reach m_Client. The
        /// parse thread is ended next, after it parses whatever was already queued. Last, the
        /// client leaves the group and is closed.
        /// </summary>
        public void Close()
        {
            Stop();

            if (m_ParseThread != null)
            {
                // The flag is cleared only for a live thread, and Join waits for the drain loop to
                // finish.
                if (m_ParseThread.IsAlive)
                {
                    m_isAliveParse = false;
                    m_ParseThread.Join();
                }

                m_ParseThread = null;
            }

            if (m_Client != null)
            {
                m_Client.DropMulticastGroup(IPAddress.Parse(SSDP_ADDR));
                m_Client.Close();
                m_Client = null;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Close()");
        }

        public void Start()
        {
            // A due time of 0 sends the first request immediately, then one every SCAN_INTERVAL
            // milliseconds.
            m_timerAction = new System.Threading.Timer(ActionTimerCallback, null, 0, SCAN_INTERVAL);

            ATrace.WriteLine(TAG, INFO, "INFO. Start()");
        }

        public void Stop()
        {
            if (m_timerAction == null)
                return;

            // Dispose with a wait handle signals once every running callback has finished. After
            // WaitOne, no send is still in progress when Close goes on to close the client.
            var reset = new ManualResetEvent(false);
            m_timerAction.Dispose(reset);

            reset.WaitOne();
            reset.Close();
            m_timerAction = null;

            ATrace.WriteLine(TAG, INFO, "INFO. Stop()");
        }

        #endregion Public methods

        #region Private methods

        private void Client_Receive(object sender, MultiUdpClient.ReceiveEventArgs e)
        {
            // Only the enqueue happens here; parsing is left to the parse thread.
            lock (m_queRecvData)
            {
                m_queRecvData.Enqueue(new RecvDataItem(e));
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Client_Receive()");
        }

        private void ParseThreadCallback()
        {
            RecvDataItem item = null;

            ATrace.WriteLine(TAG, INFO, "+++ INFO. ParseThreadCallback()");
            // Sleeps 100 ms while the queue is empty. Items are dequeued one at a time and parsed
            // outside the lock, so receiving is not held up while a message is parsed.
            while (m_isAliveParse)
            {
                if (m_queRecvData.Count > 0)
                {
                    lock (m_queRecvData)
                    {
                        item = m_queRecvData.Dequeue();
                    }

                    ParseSSDP(item.Message);
                }
                else
                {
                    Thread.Sleep(100);
                }
            }

            // Items still queued after the flag is cleared are parsed too, so Close returns only
            // after every message queued so far has been handled.
            while (m_queRecvData.Count > 0)
            {
                lock (m_queRecvData)
                {
                    item = m_queRecvData.Dequeue();
                }

                ParseSSDP(item.Message);
            }

            ATrace.WriteLine(TAG, INFO, "--- INFO. ParseThreadCallback()");
        }

        private void ActionTimerCallback(object state)
        {
            // Rebuilt on every tick; HOST names the same group and port the request is sent to.
            var msg = string.Format("M-SEARCH *HTTP/1.1\r\nHOST:{0}:{1}\r\nMAN:ssdp:discover\r\nMX:30\r\nST:com.draderio.device.reader\r\n", SSDP_ADDR, SSDP_PORT);
            m_Client.Send(msg, new IPEndPoint(IPAddress.Parse(SSDP_ADDR), SSDP_PORT));

            ATrace.WriteLine(TAG, INFO, "INFO. ActionTimerCallback()");
        }

        #endregion Private methods

        #region Recv method

        private void ParseSSDP(string msg)
        {
            string[] lines = null;

            try
            {
                // A null message throws here and is dropped after logging.
                lines = Regex.Split(msg, "\r\n");
            }
            catch (Exception e)
            {
                ATrace.ErrorLine(TAG, e, "ERROR. ParseSSDP() - Failed to invalid reponse");
                return;
            }

            // A status or request line plus at least one header line is required.
            if (lines.Length < 2)
            {
                ATrace.ErrorLine(TAG, "ERROR. ParseSSDP() - Failed to invalid response line count");
                return;
            }

            // For "HTTP/1.1 200 OK", GetValue with a space yields "200 OK". The next space, at
            // index 3, splits off code 200 and result "OK". A missing second space, a non-numeric
            // code or any code other than 200 drops the message.
            if (lines[0].StartsWith(MSG_RESPONSE))
            {
                int nCode = 0;
                int nNextIndex = -1;

                string strResult = string.Empty;
                string strMsg = GetValue(lines[0], " ");

                try
                {
                    if ((nNextIndex = strMsg.IndexOf(" ")) < 0)
                    {
                        ATrace.ErrorLine(TAG, "ERROR. ParseSSDP() - Failed to invalid SSDP response");
                        return;
                    }

                    nCode = int.Parse(strMsg.Substring(0, nNextIndex));
                    strResult = strMsg.Substring(nNextIndex + 1);

                    if (nCode != 200)
                    {
                        ATrace.ErrorLine(TAG, "ERROR. ParseSSDP() - Failed to invalid SSDP response [{0}, {1}]", nCode, strResult);
                        return;
                    }
                }
                catch (Exception e)
                {
                    ATrace.ErrorLine(TAG, e, "ERROR. ParseSSDP() - Failed to parse SSDP response");
                    return;
                }

                ParseSSDPResponse(lines);
            }
            else if (lines[0].StartsWith(MSG_NOTIFY))
            {
                // The text after the first space must equal "*HTTP/1.1" exactly, as in "NOTIFY
                // *HTTP/1.1".
                var strResult = GetValue(lines[0], " ");
                if (strResult != "*HTTP/1.1")
                {
                    ATrace.ErrorLine(TAG, "ERROR. ParseSSDP() - Failed to invalid notify version");
                    return;
                }

                ParseSSDPNotify(lines);
            }

            // Messages that are neither a response nor a NOTIFY also reach this line; apart from
            // this trace, they are ignored.
            ATrace.WriteLine(TAG, INFO, "INFO. ParseSSDP()");
        }

        /// <summary>
        /// Scans every header after the status line. A header that throws while being parsed is
        /// skipped by the empty catch, and a field seen later overwrites an earlier one.
        /// </summary>
        private void ParseSSDPResponse(string[] lines)
        {
            int nFlags = 0;

            string strTemp = string.Empty;

            string strName = string.Empty;
            string strAddress = string.Empty;
            int nPort = 0;

            string strMac = string.Empty;
            string strSession = string.Empty;

            for (int i = 1; i < lines.Length; i++)
            {
                try
                {
                    if (lines[i].StartsWith(NAME_SERVER))
                    {
                        // The SERVER value must match this exact string to set its bit. GetValue
                        // splits at the first colon, so "SERVER: x" compares "x".
                        if ((strTemp = GetValue(lines[i], ":")) == "AT388/1.0.0.1 UPnp/1.0 Test Device/2.0")
                        {
                            nFlags |= SSDP_FLAG_SERVER;
                        }
                    }
                    else if (lines[i].StartsWith(NAME_ST))
                    {
                        if ((strTemp = GetValue(lines[i], ":")) == "com.draderio.device.reader")
                        {
                            nFlags |= SSDP_FLAG_ST;
                        }
                    }
                    else if (lines[i].StartsWith(NAME_EXT))
                    {
                        // For "EXT: abc/host:8080", the value "abc/host:8080" gives name "abc",
                        // then address "host" and port 8080. A value with no slash sets none of
                        // the three. A non-numeric port throws after name and address were already
                        // flagged.
                        int nIndex = -1;
                        strTemp = GetValue(lines[i], ":");

                        if ((nIndex = strTemp.IndexOf("/")) >= 0)
                        {
                            strName = strTemp.Substring(0, nIndex);
                            nFlags |= SSDP_FLAG_NAME;

                            strTemp = strTemp.Substring(nIndex + 1);
                            if ((nIndex = strTemp.IndexOf(":")) >= 0)
                            {
                                strAddress = strTemp.Substring(0, nIndex);
                                nFlags |= SSDP_FLAG_ADDRESS;

                                nPort = int.Parse(strTemp.Substring(nIndex + 1));
                                nFlags |= SSDP_FLAG_PORT;
                            }
                        }
                    }
                    else if (lines[i].StartsWith(NAME_USN))
                    {
                        // For "USN: deviceType:x::urn:aa/bb", the value splits on "::" into two
                        // tokens; any other token count skips the line. The deviceType token sets
                        // only the type bit, and "urn:aa/bb" gives MAC "aa" and session "bb".
                        strTemp = GetValue(lines[i], ":");

                        var tokens = Regex.Split(strTemp, "::");
                        if (tokens.Length != 2)
                            continue;

                        foreach (var token in tokens)
                        {
                            if (token.StartsWith("deviceType"))
                            {
                                strTemp = GetValue(token, ":").Replace("\"", "");
                                nFlags |= SSDP_FLAG_TYPE;
                            }
                            else if (token.StartsWith("urn"))
                            {
                                strTemp = GetValue(token, ":");

                                int nIndex = -1;
                                if ((nIndex = strTemp.IndexOf("/")) >= 0)
                                {
                                    strMac = strTemp.Substring(0, nIndex);
                                    nFlags |= SSDP_FLAG_MAC;

                                    strSession = strTemp.Substring(nIndex + 1);
                                    nFlags |= SSDP_FLAG_SESSION;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Raised synchronously on the parse thread, once per qualifying message; repeated
            // replies from one device raise it again each time.
            if ((nFlags & SSDP_FLAG) == SSDP_FLAG)
            {
                if (ScanDevice != null)
                {
                    ScanDevice(this, new ScanDeviceEventArgs(strName, strAddress, nPort, strMac, strSession));
                }
            }

            ATrace.WriteLine(TAG, INFO, "INFO. ParseSSDPResponse({0})", lines.Length);
        }

        /// <summary>
        /// Uses the same field extraction as ParseSSDPResponse. Here NTS must read ssdp:alive and
        /// NT must name the reader type, supplying the two bits that SERVER and ST supply in a
        /// response.
        /// </summary>
        private void ParseSSDPNotify(string[] lines)
        {
            int nFlags = 0;

            string strTemp = string.Empty;

            string strName = string.Empty;
            string strAddress = string.Empty;
            int nPort = 0;

            string strMac = string.Empty;
            string strSession = string.Empty;

            for (int i = 1; i < lines.Length; i++)
            {
                try
                {
                    // NTS is tested before NT, because every NTS line also starts with NT and
                    // would otherwise be taken as NT.
                    if (lines[i].StartsWith(NAME_NTS))
                    {
                        if ((strTemp = GetValue(lines[i], ":")) == "ssdp:alive")
                        {
                            nFlags |= SSDP_FLAG_SERVER;
                        }
                    }
                    else if (lines[i].StartsWith(NAME_NT))
                    {
                        if ((strTemp = GetValue(lines[i], ":")) == "upnp:com.draderio.device.reader")
                        {
                            nFlags |= SSDP_FLAG_ST;
                        }
                    }
                    else if (lines[i].StartsWith(NAME_EXT))
                    {
                        int nIndex = -1;
                        strTemp = GetValue(lines[i], ":");

                        if ((nIndex = strTemp.IndexOf("/")) >= 0)
                        {
                            strName = strTemp.Substring(0, nIndex);
                            nFlags |= SSDP_FLAG_NAME;

                            strTemp = strTemp.Substring(nIndex + 1);
                            if ((nIndex = strTemp.IndexOf(":")) >= 0)
                            {
                                strAddress = strTemp.Substring(0, nIndex);
                                nFlags |= SSDP_FLAG_ADDRESS;

                                nPort = int.Parse(strTemp.Substring(nIndex + 1));
                                nFlags |= SSDP_FLAG_PORT;
                            }
                        }
                    }
                    else if (lines[i].StartsWith(NAME_USN))
                    {
                        strTemp = GetValue(lines[i], ":");

                        var tokens = Regex.Split(strTemp, "::");
                        if (tokens.Length != 2)
                            continue;

                        foreach (var token in tokens)
                        {
                            if (token.StartsWith("deviceType"))
                            {
                                strTemp = GetValue(token, ":").Replace("\"", "");
                                nFlags |= SSDP_FLAG_TYPE;
                            }
                            else if (token.StartsWith("urn"))
                            {
                                strTemp = GetValue(token, ":");

                                int nIndex = -1;
                                if ((nIndex = strTemp.IndexOf("/")) >= 0)
                                {
                                    strMac = strTemp.Substring(0, nIndex);
                                    nFlags |= SSDP_FLAG_MAC;

                                    strSession = strTemp.Substring(nIndex + 1);
                                    nFlags |= SSDP_FLAG_SESSION;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            if ((nFlags & SSDP_FLAG) == SSDP_FLAG)
            {
                if (ScanDevice != null)
                {
                    ScanDevice(this, new ScanDeviceEventArgs(strName, strAddress, nPort, strMac, strSession));
                }
            }

            ATrace.WriteLine(TAG, INFO, "INFO. ParseSSDPNotify({0})", lines.Length);
        }
        
        /// <summary>
        /// Returns the trimmed text after the first occurrence of token, or an empty string when
        /// token is absent. For example, "ST: abc " with ":" gives "abc".
        /// </summary>
        private string GetValue(string msg, string token)
        {
            string strResult = string.Empty;
            int nIndex = msg.IndexOf(token);

            if (nIndex < 0)
            {
                ATrace.ErrorLine(TAG, "ERROR. GetValue([{0}], [{1}]) - Failed to not found token", msg, token);
                return "";
            }

            strResult = msg.Substring(nIndex + token.Length).Trim();
            ATrace.WriteLine(TAG, INFO, "INFO. GetValue([{0}], [{1}]) - [{2}]", msg, token, strResult);

            return strResult;
        }

        #endregion // Recv method
    }
}
