/*
 * Drives a TCP link to a device in three stages: an asynchronous connect, a text login that
 * returns a six-byte session ID, then length-prefixed binary frames in both directions. Connect
 * starts the attempt, and EndConnect sets socket options and runs SendReqAuth and then
 * RecvResAuth, which starts RecvThreadProc and raises Connected. The receive thread rebuilds
 * frames and hands each non-empty body to PushReadData, while a timer calls KeepAliveProc to send
 * empty frames and count the ones left unanswered. Failure paths lead into Close(error), which
 * releases the stream, client and thread and then either raises Disconnected or, for a link that
 * had logged in with reconnect on, schedules another Connect.
 */
namespace EvdaRioLib.Interface.Device {
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
	using System.Net;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.Threading;

	using EvdaRioLib;
	using EvdaRioLib.Util;
	using EvdaRioLib.Diagnostics;
	using EvdaRioLib.Arguments;

    internal class NetworkDevice : Device
    {
		private const string TAG = "NetworkDevice";

		/// <summary>
		/// Trace levels passed to ATrace.WriteLine for general events, text payloads and hex dumps
		/// of frames.
		/// </summary>
		private const int		INFO					= 3;
		private const int		IODUMP					= 4;
		private const int		HEXDUMP					= 5;

		/// <summary>
		/// Appears in the login request line, and the first line of the login reply must start with
		/// it.
		/// </summary>
		private const string	MSG_RESPONSE			= "HTTP/1.1";
		private const string	NAME_SESSION		    = "SESSION:";

		/// <summary>
		/// A frame header is six session bytes followed by a two-byte body length, so a 5-byte body
		/// travels in a 13-byte frame.
		/// </summary>
		private const int		MAX_SESSION				= 6;	// count
		private const int		MAX_LENGTH				= 2;	// bytes
		private const int		MAX_HEADER				= 8;	// bytes (6 + 2)

		/// <summary>
		/// The keep-alive timer fires every 200 ms but acts only once 1000 ms have passed since its
		/// last heartbeat. It closes the link after more than RES_TIMEOUT heartbeats go unanswered.
		/// </summary>
		private const int		CHECK_KEEPALIVE_TIME	= 200;	// mseconds
		private const int		RECHECK_TIME			= 1000;	// mseconds
		private const int		RES_TIMEOUT				= 3;	// count
		private const int		RECONNECT_TRY_INTERVAL_TIME = 1000;	// mseconds

		/// <summary>
		/// Also used as the stream read timeout and as the fixed listening window for the login
		/// reply.
		/// </summary>
		private const int		RECV_TIMEOUT			= 3000;	// mseconds
		private const int		SEND_BUFFER				= 4096;	// bytes
		private const int		RECV_BUFFER				= 4096;	// bytes

        private TcpClient       m_Client;
		private NetworkStream	m_Stream;
		private string			m_strAddr;
		private int				m_nPort;
		private string			m_strPassword;
		/// <summary>
		/// Session ID taken from the login reply. It is null until login succeeds, and it prefixes
		/// outgoing frames and marks where frames start in received data.
		/// </summary>
		private byte[]			m_Session;
		private Thread          m_RecvThread;
		private Timer           m_timerKeepAlive;
		/// <summary>
		/// Tick of the last heartbeat sent; KeepAliveProc waits RECHECK_TIME from it before sending
		/// again.
		/// </summary>
		private int				m_nLastTick;
		/// <summary>
		/// Heartbeats sent since a complete frame last arrived; reset by the receive loop and by
		/// Close.
		/// </summary>
		private int				m_nRetryCount;
		/// <summary>
		/// Fixed at construction, this flag is the only thing that lets Close(error) schedule a
		/// reconnect.
		/// </summary>
		private bool			m_isReconnect;
		/// <summary>
		/// True only after a full login. It stays true through reconnect attempts after a dropped
		/// link, so each failed attempt schedules the next one and GetSession reuses the old
		/// session.
		/// </summary>
		private bool			m_isConnected;
		/// <summary>
		/// One-shot timer that calls Reconnect; it is non-null while a reconnect is pending.
		/// </summary>
		private Timer			m_ReconnectTimer;

        //===========================================================
        // 생성자 함수
        //===========================================================

        public NetworkDevice(bool reconnect)
        {
            m_Client		= null;
            m_Stream		= null;
            m_strAddr		= string.Empty;
            m_nPort			= 0;
            m_strPassword	= string.Empty;
            m_Session		= null;
            m_RecvThread	= null;
            m_timerKeepAlive= null;
            m_nLastTick		= 0;
            m_nRetryCount	= 0;
	
			m_isReconnect	= reconnect;
			m_isConnected	= false;
			m_ReconnectTimer= null;
        }

        //===========================================================
        // 유형별 인터페이스 함수
        //===========================================================

		public bool Connect(string addr, int port, string password) 
        {
            // Returns true as soon as the attempt has started, not when it succeeds; the outcome
            // arrives later in EndConnect on another thread. Address, port and password are kept
            // so that Reconnect can repeat the call.
            try
            {
                m_strAddr       = addr;
                m_nPort         = port;
                m_strPassword   = password;

                m_Client		= new TcpClient();
                m_Client.BeginConnect(addr, port, new AsyncCallback(EndConnect), null);
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. Connect([{0}], {1}, [{2}]) - Failed to connect device",
                    addr, port, "****");
                return false;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Connect([{0}], {1}, [{2}])",
                addr, port, "****");
			return true;
        }

        public override void Close()
		{
			// Cleared before Close so an explicit close never schedules a reconnect, and one that a
			// dropped link has already scheduled is cancelled.
			m_isConnected = false;
			Timer reconnectTimer = Interlocked.Exchange(ref m_ReconnectTimer, null);
			if( reconnectTimer != null )
				reconnectTimer.Dispose();
			// An empty error makes Close(error) raise a plain Disconnected and schedule nothing.
			Close(string.Empty);
        }

        /// <summary>
        /// Shared teardown used by every failure path. The error text selects the outcome: empty
        /// means a requested close, and non-empty means the link failed.
        /// </summary>
        private void Close(string error)
        {
			m_nRetryCount = 0;

			// When nothing is left to release, it returns without raising any event, so a second
			// Close stays quiet.
			if( m_Client == null && m_Stream == null && m_RecvThread == null )
				return;

			// The user's Close and the receive thread's Close(error) can run at once: each field is
			// taken once, so only one of them closes it and neither finds it gone halfway.
			NetworkStream stream = Interlocked.Exchange(ref m_Stream, null);
			if( stream != null )
			{
				stream.Close();
			}

            TcpClient client = Interlocked.Exchange(ref m_Client, null);
            if (client != null)
            {
                client.Close();
            }

            Thread recvThread = Interlocked.Exchange(ref m_RecvThread, null);
            if (recvThread != null)
            {
                // The receive thread itself calls Close on errors, and a thread joining itself
                // would never return, so that case is skipped. Other callers wait here for the
                // thread to finish.
                if (recvThread.IsAlive && recvThread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
                {
                    recvThread.Join();
                }
            }

			if( string.IsNullOrEmpty(error) )
			{
				m_isConnected = false;
				OnConnectStateChanged( ConnectState.Disconnected );
			}
			else
			{
				// A reconnect happens only for a link that had logged in; a failure during the
				// first login reports Disconnected with the error instead. Each failed reconnect
				// comes back here and arms the timer again, so attempts repeat every second until
				// Close() clears m_isConnected.
				if( m_isReconnect && m_isConnected )
				{
					// Reconnect
					if( m_ReconnectTimer == null )
					{
						// Fires once, 1000 ms later, and no Disconnected event is raised while the
						// reconnect is pending.
						m_ReconnectTimer = new Timer(new TimerCallback(ReconnectTimerCallback), 
							null, RECONNECT_TRY_INTERVAL_TIME, Timeout.Infinite);
					}
				}
				else
				{
					m_isConnected = false;
					OnConnectStateChanged( ConnectState.Disconnected, error );
				}
			}

			ATrace.WriteLine(TAG, INFO, "INFO. Close([{0}])", error);
		}

		private void ReconnectTimerCallback(object state)
		{
			// The timer is dropped before reconnecting so that a failure inside the new attempt
			// can arm a fresh one.
			if( m_ReconnectTimer != null )
			{
				m_ReconnectTimer.Dispose();
				m_ReconnectTimer = null;
			}

			Reconnect();

			ATrace.WriteLine(TAG, INFO, "INFO. ReconnectTimerCallback()");
		}

		private void Reconnect()
        {
			// A false result covers only failures in starting the attempt; connect and login
			// errors show up later through EndConnect.
			if( !this.Connect(m_strAddr, m_nPort, m_strPassword) )
			{
				ATrace.WriteLine(TAG, INFO, "ERROR. Reconnect() - Failed to reconnect device");
				return;
			}

			ATrace.WriteLine(TAG, INFO, "INFO. Reconnect()");
		}

        public override void Write(string data)
        {
			byte[] buf		= null;
			byte[] body		= null;
			byte[] length	= null;
			int datalen		= 0;
			
			// Before login there is no session to frame the data with, so the write is dropped
			// with only a trace.
			if( m_Session == null )
            {
				ATrace.ErrorLine(TAG, "ERROR. Write([{0}]) - Failed to invalid session ID", StringUtil.GetDebug(data));
				return;
			}

            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    // An empty string yields a header-only frame, which KeepAliveProc sends as a
                    // heartbeat.
                    datalen = 0;
                }
                else
                {
                    body = Encoding.UTF8.GetBytes(data);
                    datalen = body.Length;
                }

                // BitConverter writes the length in the machine's byte order. Example: "AB" gives
                // a 10-byte frame made of six session bytes, then 02 00 on a little-endian
                // machine, then 41 42.
                length = BitConverter.GetBytes((UInt16)datalen);

                buf = new byte[datalen + MAX_HEADER];
                Array.Copy(m_Session, buf, m_Session.Length);
                Array.Copy(length, 0, buf, MAX_SESSION, length.Length);
                if (datalen > 0)
                {
                    Array.Copy(body, 0, buf, MAX_HEADER, datalen);
                }

                m_Stream.Write(buf, 0, buf.Length);

                ATrace.WriteLine(TAG, HEXDUMP,
                    "SEND. [{0:D4}] [{1}]",
                    buf.Length, StringUtil.GetDump(buf));
                if (!string.IsNullOrEmpty(data))
                {
                    ATrace.WriteLine(TAG, IODUMP,
                        "SEND. [{0}]",
                        StringUtil.GetDebug(data));
                }
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. Write([{0}]) - Faield to send data",
                    StringUtil.GetDebug(data));

                // A send failure counts as a dropped link, so with reconnect on it can schedule a
                // new connection.
                Close(ex.Message);
			}
		}

		private void EndConnect(IAsyncResult ar) 
        {
            // Runs on a callback thread once the connect attempt completes. The steps go in order:
            // finish the connect, set socket options, open the stream, then log in; any failure
            // closes the link with its reason and stops.
            try
            {
                m_Client.EndConnect(ar);
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. EndConnect() - Failed to connect device");
				Close("Failed to connect device");
				return;
			}

            try
            {
				// Turns on socket-level keep-alive probes and switches off Nagle delay, so small
				// frames and heartbeats go out at once.
				m_Client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
				m_Client.ReceiveTimeout		= RECV_TIMEOUT;
				m_Client.ReceiveBufferSize	= RECV_BUFFER;
				m_Client.SendBufferSize		= SEND_BUFFER;
				m_Client.Client.NoDelay		= true;
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. EndConnect() - Failed to set socket option");
				Close(ex.Message);
				return;
			}

			try
			{
				m_Stream			= m_Client.GetStream();
				// A read that gets nothing for 3000 ms throws, and the receive thread turns that
				// into a close.
				m_Stream.ReadTimeout= RECV_TIMEOUT;

				// Both helpers close the link themselves on failure, so a trace is all that is
				// needed here.
				if( !SendReqAuth() )
				{
					ATrace.ErrorLine(TAG, "ERROR. EndConnect() - Failed to send request auth");
					return;
				}

				if( !RecvResAuth() )
				{
					ATrace.ErrorLine(TAG, "ERROR. EndConnect() - Failed to receive response auth");
					return;
				}
			}
			catch( Exception ex )
			{
				// A Close during the login takes the client and stream away under it.
				ATrace.ErrorLine(TAG, ex, "ERROR. EndConnect() - Failed to log in");
				Close(ex.Message);
				return;
			}

			// Set only after the receive thread is running and Connected has been raised; from
			// this point a dropped link may reconnect.
			m_isConnected = true;

			ATrace.WriteLine(TAG, INFO, "INFO. EndConnect()");
        }

		private bool SendReqAuth()
		{
            // The MAC address that NetUtil.GetMacAddress finds for the socket's local IP, with
            // colons removed, is sent after the session.
            string localMac = NetUtil.GetMacAddress(((IPEndPoint)m_Client.Client.LocalEndPoint).Address.ToString()).Replace(":", "");
            string session  = GetSession();
			// Example request: "LOGIN
			// *HTTP/1.1\r\nSESSION:0A1B2C3D4E5F/<mac>\r\nPASSWORD:<password>\r\n". The trace below
			// repeats it with the password masked.
			string req      = string.Format("LOGIN *{0}\r\n{1}{2}\r\nPASSWORD:{3}\r\n", MSG_RESPONSE, NAME_SESSION, session + "/" + localMac, m_strPassword);

			if( !m_Stream.CanWrite )
			{
				ATrace.ErrorLine(TAG, "ERROR. SendReqAuth() - Failed to can not send request auth");
				Close("Failed to can not send request auth");
				return false;
			}

			byte[] data = System.Text.Encoding.UTF8.GetBytes(req);
			try
			{
				m_Stream.Write(data, 0, data.Length);
			}
			catch( Exception ex )
			{
				ATrace.ErrorLine(TAG, "ERROR. SendReqAuth() - Failed to send request auth");
				Close(ex.Message);
				return false;
			}

			ATrace.WriteLine(TAG, IODUMP, "INFO. SendReqAuth()\r\n{0}",
				string.Format("LOGIN *{0}\r\n{1}{2}\r\nPASSWORD:****\r\n", MSG_RESPONSE, NAME_SESSION, session + "/" + localMac));

			return true;
		}

		private bool RecvResAuth()
		{
			string	res			= string.Empty;
            StringBuilder buf   = new StringBuilder();
			int		timeout		= 0;

			// Cleared so that Write sends nothing until the new session has been parsed.
			m_Session = null;

			if( !m_Stream.CanRead )
			{
				ATrace.ErrorLine(TAG, "ERROR. RecvResAuth() - Failed to can not read response auth");
				Close("Failed to can not read response auth");
				return false;
			}

			try
			{
				// The loop leaves only at the RECV_TIMEOUT mark and gathers everything that
				// arrives within 3000 ms. A login therefore always waits the full window, and it
				// fails only if nothing came.
				timeout = Environment.TickCount;
                while (true)
                {
                    if (Environment.TickCount - timeout >= RECV_TIMEOUT)
                    {
                        if (buf.Length > 0)
                        {
                            break;
                        }

                        ATrace.ErrorLine(TAG, "ERROR. RecvResAuth() - Failed to receive timeout");
                        Close("Failed to receive timeout");
                        return false;
                    }

                    if (m_Stream.DataAvailable)
                    {
                        // Reads exactly as many bytes as the socket reports buffered and appends
                        // each chunk as UTF-8 text.
                        int bufsize = m_Client.Available;
                        byte[] recvbuf = new byte[bufsize];
                        int recvsize = m_Stream.Read(recvbuf, 0, recvbuf.Length);
                        if (recvsize <= 0)
                        {
                            ATrace.ErrorLine(TAG, "ERROR. RecvResAuth() - Failed to not reponse auth");
                            Close("Failed to not reponse auth");
                            return false;
                        }

                        buf.Append(Encoding.UTF8.GetString(recvbuf, 0, recvsize));
                    }
                }
            }
			catch( Exception ex )
			{
				if( m_Client.Client.Connected )
				{
					ATrace.ErrorLine(TAG, ex, "ERROR. RecvResAuth() - Failed to disconnect session");
				}
				else
				{
					ATrace.WriteLine(TAG, INFO, "INFO. RecvResAuth() - Disconnected");
				}

				Close(ex.Message);
				return false;
            }

            if (buf.Length <= 0)
            {
				ATrace.ErrorLine(TAG, "ERROR. RecvResAuth() - Failed to response empty");
				Close("Failed to response empty");
				return false;
			}

            res = buf.ToString();
            string[] tok;
			tok = Regex.Split(res, "\r\n");
			if( tok.Length <= 0 )
			{
				ATrace.ErrorLine(TAG, "ERROR. RecvResAuth() - Failed to invalid response auth");
				Close("Failed to invalid response auth");
				return false;
			}

			if( !tok[0].StartsWith( MSG_RESPONSE ) )
			{
				ATrace.ErrorLine(TAG, "ERROR. RecvResAuth() - Failed to invalid response auth format");
				Close("Failed to invalid response auth format");
				return false;
			}

			int code		= 0;
			int index		= -1;
			string msg		= string.Empty;
			// Example: "HTTP/1.1 200 OK" gives value "200 OK", a space at index 3, code 200 and
			// message "OK". A status line with no text after the code has no second space and
			// fails.
			string value	= GetValue(tok[0], " ");

			try
			{
				if( (index = value.IndexOf(" ")) < 0 )
				{
					ATrace.ErrorLine(TAG, "ERROR. RecvResAuth() - Fialed to not found response code to auth");
					Close("Fialed to not found response code to auth");
					return false;
				}

				code = int.Parse( value.Substring(0, index) );
				msg  = value.Substring(index + 1);

				// OK answer
				if( code != 200 )
				{
					ATrace.ErrorLine(TAG, "ERROR. RecvResAuth() - Failed to invalid response auth [{0}, {1}]", code, msg);
					// Any code other than 200 closes the link with the server's message as the
					// error text.
					Close(msg);
					return false;
				}
			}
			catch( Exception ex )
			{
				ATrace.ErrorLine(TAG, ex, "ERROR. RecvResAuth() - Failed to parse response auth");
				Close("Failed to parse response auth");
				return false;
			}	

			string session = string.Empty;
			// The header lines after the status line are searched for the first one starting with
			// SESSION:, and its trimmed value is the hex session.
			for(int i = 1; i < tok.Length; ++i)
			{
				if( tok[i].StartsWith(NAME_SESSION) )
				{
					session = GetValue(tok[i], ":");
					break;
				}
			}

			if( session == string.Empty )
			{
				ATrace.ErrorLine(TAG, "ERROR. RecvResAuth() - Failed to invalid response auth info [{0}, {1}]", code, msg);
				Close("Failed to not found session");
				return false;
			}

			try
			{
				// Any exception from HexUtil.ToArray is reported as a session that was not found.
				m_Session = HexUtil.ToArray(session);
			}
			catch(Exception ex)
			{
				ATrace.ErrorLine(TAG, ex, "ERROR. RecvResAuth() - Failed to invalid response auth session [{0}, {1}]", code, msg);
				Close("Failed to not found session");
				return false;
			}

			// Start receive thread
			m_RecvThread = new Thread(new ThreadStart(this.RecvThreadProc));
			// The receive thread starts only now, after m_Session is set, because frames are found
			// by the session bytes.
			m_RecvThread.Start();

			// Event notification
			OnConnectStateChanged( ConnectState.Connected );

			ATrace.WriteLine(TAG, IODUMP, "INFO. RecvResAuth()\r\n{0}", res);

			return true;
		}

		private string GetSession()
		{
			string s				= string.Empty;
            StringBuilder buf       = new StringBuilder();

			// for reconnect
			if(m_isConnected && m_Session != null && m_Session.Length == MAX_SESSION)
			{
				foreach( byte b in m_Session )
					buf.AppendFormat("{0:X02}", b);
			}
			else
			{
				byte[] rnd = new byte[MAX_SESSION];
				using( RandomNumberGenerator rng = RandomNumberGenerator.Create() )
					rng.GetBytes(rnd);
				foreach( byte b in rnd )
					buf.AppendFormat("{0:X02}", b);
			}

			s = buf.ToString();
			
			ATrace.WriteLine(TAG, IODUMP, "INFO. GetSession() - [{0}]", s);

			return s;
		}

		private string GetValue(string msg, string token)
		{
			string v = string.Empty;

			// Returns the trimmed text after the first occurrence of token, or an empty string
			// when token is absent. Example: "SESSION: 0A1B" with ":" gives "0A1B".
			int index = msg.IndexOf(token);
			if( index < 0 )
			{
				ATrace.ErrorLine(TAG, "ERROR. GetValue([{0}], [{1}]) - Failed to not found token", msg, token);
				return string.Empty;
			}

			v = msg.Substring(index + token.Length).Trim();

			ATrace.WriteLine(TAG, IODUMP, "INFO. GetValue([{0}], [{1}]) - [{2}]", msg, token, v);
			
			return v;
		}

		private void RecvThreadProc()
		{
			string res			= string.Empty;
			// remain is the position of the next unparsed byte, recv_sub_size is the total number
			// of bytes in buf after the latest read, and recv_stx is where the current frame's
			// session was found.
			int remain			= 0;
			ushort length		= 0;
			int recv_sub_size	= 0;
			int recv_stx		= -1;

			byte[] buf		= new byte[RECV_BUFFER];
			int recv_space	= 0;
			int recv_size	= 0;
			int recv_offset	= 0;

			ATrace.WriteLine(TAG, INFO, "+++ INFO. RecvThreadProc()");
			
			// init keepalive timer
			m_timerKeepAlive	= new Timer(new TimerCallback(KeepAliveProc), 
				null, CHECK_KEEPALIVE_TIME, CHECK_KEEPALIVE_TIME);

            try
            {
                while (true)
                {
                    if (!m_Stream.CanRead)
                    {
                        ATrace.WriteLine(TAG, HEXDUMP, "@@@@ DEBUG. Not can read data");
                        Thread.Sleep(10);
                        continue;
                    }

                    // A partial frame already sits at the front of the buffer.
                    recv_space = buf.Length - recv_offset;
                    // Appends after any partial frame kept from the previous pass. A result of
                    // zero means the peer closed the link, and a read timeout throws into the
                    // catch below.
                    recv_size = m_Stream.Read(buf, recv_offset, recv_space);

                    if (recv_size <= 0)
                    {
                        ATrace.ErrorLine(TAG, "ERROR. RecvThreadProc() - Received bytes [{0}]", recv_size);

                        Close("Disconnect connection");
                        break;
                    }

                    ATrace.WriteLine(TAG, HEXDUMP,
                        "RECV. [{0:D4}] [{1}]",
                        recv_size, StringUtil.GetDump(buf, recv_offset, recv_size));

                    recv_offset += recv_size;
                    remain = 0;
                    recv_sub_size = recv_offset;

                    // Example: 21 bytes holding an 8-byte heartbeat, then a 13-byte frame with a
                    // 5-byte body. The first pass leaves remain 8 and recv_offset 13. In the
                    // second, stx is 8 and length 5, 13 is not more than 13, the body at 16..20 is
                    // delivered, remain becomes 21 and recv_offset 0.
                    while (recv_offset >= MAX_HEADER)
                    {
                        // find stx
                        if ((recv_stx = HexUtil.Find(buf, remain, m_Session)) < 0)
                        {
                            ATrace.WriteLine(TAG, HEXDUMP,
                                "@@@@ DEBUG. Not found session id [{0}, [{1}]]",
                                remain, StringUtil.GetDump(m_Session));

                            break;
                        }

                        // The length follows the session and is read in the machine's byte order,
                        // as on the send side.
                        length = BitConverter.ToUInt16(buf, recv_stx + m_Session.Length);
                        // The frame is not yet complete, so its bytes are kept and the next read
                        // continues it. With only 20 of the 21 bytes above, the second frame stops
                        // here and 12 bytes move to the front.
                        if (length + MAX_HEADER > recv_offset)
                        {
                            // A frame longer than the buffer makes it grow, so the next read has
                            // room for the rest.
                            if (recv_stx + length + MAX_HEADER > buf.Length)
                            {
                                Array.Resize(ref buf, recv_stx + length + MAX_HEADER);
                            }
                            ATrace.WriteLine(TAG, HEXDUMP,
                                "@@@@ DEBUG. Invalid packet length [{0}, {1}]",
                                length, recv_offset);
                            break;
                        }

                        // Any complete frame, heartbeat or data, counts as an answer and resets
                        // the keep-alive count.
                        m_nRetryCount = 0;
                        // heartbeat
                        if (length <= 0)
                        {
                            // Skips the 8-byte header, and nothing is delivered for an empty
                            // frame.
                            remain = recv_stx + MAX_HEADER;
                            recv_offset = recv_sub_size - remain;

                            ATrace.WriteLine(TAG, HEXDUMP,
                                "@@@@ DEBUG. RECV0. [{0}, {1}, {2}, {3}, {4}]",
                                recv_offset, recv_sub_size, remain, recv_stx, MAX_HEADER);
                            continue;
                        }

                        // ok, body
                        res = Encoding.UTF8.GetString(
                            HexUtil.ReplaceAll(buf, (recv_stx + MAX_HEADER), length, CONTROLCHARS, 0x20),
                            (recv_stx + MAX_HEADER), length);

                        remain = recv_stx + MAX_HEADER + length;
                        recv_offset = recv_sub_size - remain;

                        ATrace.WriteLine(TAG, HEXDUMP,
                            "@@@@ DEBUG. RECV1. [{0}, {1}, {2}, {3}, {4}, {5}]",
                            recv_offset, recv_sub_size, remain, recv_stx, MAX_HEADER, length);

                        ATrace.WriteLine(TAG, IODUMP, "RECV. [{0}]", StringUtil.GetDebug(res));

                        // Each non-empty body is passed on as one string, in order of arrival.
                        PushReadData(res);

                        ATrace.WriteLine(TAG, HEXDUMP, "@@@@ DEBUG. PushReadData");
                    }

                    // keep unprocessed bytes at the front of the buffer
                    if (remain > 0 && recv_offset > 0)
                    {
                        Array.Copy(buf, remain, buf, 0, recv_offset);
                    }
                }
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. RecvThradProc() - Failed to receive data");
                if (m_Client != null && m_Client.Client.Connected)
                {
                    ATrace.ErrorLine(TAG, ex, "ERROR. RecvThreadProc() - Failed to receive data");
                }

                // A Close from this thread skips the join and may then schedule a reconnect.
                Close(ex.Message);
            }

			// destroy keepalive timer
			if( m_timerKeepAlive != null )
			{
				// The keep-alive timer lives only as long as this thread, so heartbeats stop when
				// the receive loop ends.
				ManualResetEvent evt = new ManualResetEvent(false);
		        m_timerKeepAlive.Dispose(evt);
		        m_timerKeepAlive = null;
		        evt.Close();
			}

			ATrace.WriteLine(TAG, INFO, "--- INFO. RecvThreadProc()");
		}

		private void KeepAliveProc(Object obj)
		{
			// Runs every 200 ms on a timer thread but acts at most once per 1000 ms. With no frame
			// arriving, heartbeats raise the count to 4, and the next check finds 4 over
			// RES_TIMEOUT and closes the link, about four seconds after the first unanswered
			// heartbeat.
			int elapsed = Environment.TickCount - m_nLastTick;
			if( elapsed < RECHECK_TIME )
			{
				return;
			}

			if( m_nRetryCount > RES_TIMEOUT )
			{
				ATrace.WriteLine(TAG, IODUMP, "INFO. KeepAliveProc() - Retry Over Count");
				Close("Timeout retry connect");
				return;
			}

			// send empty packet
			Write(string.Empty);
			++m_nRetryCount;
			m_nLastTick = Environment.TickCount;
		}
	}
}
