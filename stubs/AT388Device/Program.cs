// AT388Device: a stand-in for the AT388 reader hardware, so that EvdaRio and AT388ConfigUtil can
// run on a machine without one. It speaks the device side of what the project code speaks:
//  - TCP login and frames on 127.0.0.1:<port> (EvdaRioLib NetworkDevice); lines typed on stdin
//    are sent to the client as data frames, heartbeats are answered;
//  - device search answers on 233.192.120.50:3400 (EvdaRioLib ScanManager). Run it only in a
//    network namespace that has just `lo` with a multicast route, so that traffic stays local;
//  - with --serial PATH, the AT388Lib commands ~rv, ~dipget, ~dipset and ~dapinfo on the device
//    end of a socat pty pair, read and written as a plain file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace AT388Device {
    internal static class Program {
        private const string Usage =
            "usage: mono AT388Device.exe [--port 3000] [--password 1234] [--name AT388-TEST] " +
            "[--mac 0011223344AA] [--serial PATH] [--ip 192.168.0.100] [--mask 255.255.255.0] " +
            "[--gateway 192.168.0.1]";

        private const string SsdpAddr = "233.192.120.50";
        private const int SsdpPort = 3400;
        private const string SearchTarget = "com.draderio.device.reader";
        private const string ServerName = "AT388/1.0.0.1 UPnp/1.0 Test Device/2.0";
        private const string Version = "AT388 1.0.0.1";
        private const int LoginTimeout = 10000;   // ms allowed for the whole login request
        private const int SilenceTimeout = 30000; // ms without a frame before a client is dropped

        // Settings from the command line, and the device's stored values.
        private static int s_port = 3000;
        private static string s_password = "1234", s_name = "AT388-TEST", s_mac = "0011223344AA";
        private static string s_serialPath;
        private static string s_ip = "192.168.0.100", s_mask = "255.255.255.0", s_gateway = "192.168.0.1";
        private static string s_ssid = string.Empty, s_wifiPassword = string.Empty;
        private static string s_searchSession; // advertised in search answers, chosen at start

        // The logged-in client, shared by the TCP thread and the stdin loop under s_lock.
        private static readonly object s_lock = new object();
        private static NetworkStream s_client;
        private static byte[] s_session;
        private static bool s_clientFraming; // true once the client has sent its first frame

        private static int Main(string[] args) {
            string error = ParseArgs(args);
            if (error != null) {
                if (error.Length > 0) Console.Error.WriteLine("error: " + error);
                (error.Length > 0 ? Console.Error : Console.Out).WriteLine(Usage);
                return error.Length > 0 ? 2 : 0;
            }

            byte[] rnd = new byte[6];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(rnd);
            s_searchSession = ToHex(rnd, 6);

            var listener = new TcpListener(IPAddress.Loopback, s_port);
            try { listener.Start(); }
            catch (SocketException ex) { Console.Error.WriteLine("error: cannot listen on port {0}: {1}", s_port, ex.Message); return 1; }
            Log("AT388 stand-in '{0}' (MAC {1}) listening on 127.0.0.1:{2}", s_name, s_mac, s_port);

            StartThread(() => TcpLoop(listener));
            StartThread(SearchLoop);
            if (s_serialPath != null) StartThread(SerialLoop);

            string line;
            while ((line = Console.ReadLine()) != null) {
                Log("{0}", SendFrame(line) ?? "sent data frame [" + line + "]");
            }
            Log("stdin closed; still serving (stop with Ctrl+C)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        // Returns null when the arguments are good, "" for --help, else what is wrong.
        private static string ParseArgs(string[] args) {
            for (int i = 0; i < args.Length; i++) {
                string key = args[i];
                if (key == "--help" || key == "-h") return string.Empty;
                if (i + 1 >= args.Length) return "missing value for " + key;
                string value = args[++i];
                switch (key) {
                    case "--port":
                        if (!int.TryParse(value, out s_port) || s_port < 1 || s_port > 65535) return "bad port " + value;
                        break;
                    case "--password": s_password = value; break;
                    case "--name":
                        if (value.Length == 0 || value.IndexOfAny(new[] { '/', '\r', '\n' }) >= 0)
                            return "the name must be non-empty, without '/' or line breaks";
                        s_name = value;
                        break;
                    case "--mac":
                        if (!IsHex(value, 12)) return "the MAC must be 12 hex digits, e.g. 0011223344AA";
                        s_mac = value.ToUpperInvariant();
                        break;
                    case "--serial": s_serialPath = value; break;
                    case "--ip": if (!IsIPv4(value)) return "bad IP " + value; s_ip = value; break;
                    case "--mask": if (!IsIPv4(value)) return "bad mask " + value; s_mask = value; break;
                    case "--gateway": if (!IsIPv4(value)) return "bad gateway " + value; s_gateway = value; break;
                    default: return "unknown option " + key;
                }
            }
            return null;
        }

        // ------------------------------------------------------------------ TCP (NetworkDevice)
        private static void TcpLoop(TcpListener listener) {
            while (true) {
                TcpClient tcp = listener.AcceptTcpClient();
                Log("client connected from {0}", tcp.Client.RemoteEndPoint);
                try { Serve(tcp); }
                catch (Exception ex) { Log("client error: {0}", ex.Message); }
                finally {
                    lock (s_lock) { s_client = null; s_session = null; s_clientFraming = false; }
                    tcp.Close();
                    Log("client gone");
                }
            }
        }

        private static void Serve(TcpClient tcp) {
            NetworkStream stream = tcp.GetStream();
            stream.ReadTimeout = LoginTimeout;

            // "LOGIN *HTTP/1.1", "SESSION:<12 hex>/<mac>", "PASSWORD:<pw>"; reading stops at PASSWORD.
            string first = null, session = null, password = null;
            while (password == null) {
                string line = ReadLine(stream);
                if (line == null) { Log("client closed during login"); return; }
                if (first == null) {
                    first = line;
                } else if (line.StartsWith("SESSION:")) {
                    string v = line.Substring(8).Trim();
                    int slash = v.IndexOf('/');
                    session = slash >= 0 ? v.Substring(0, slash) : v;
                } else if (line.StartsWith("PASSWORD:")) {
                    password = line.Substring(9);
                }
            }

            if (!first.StartsWith("LOGIN") || session == null || !IsHex(session, 12)) {
                Log("login refused: malformed request (first line [{0}], session [{1}])", first, session);
                Reply(tcp, "HTTP/1.1 400 Bad Request\r\n");
                tcp.Client.Shutdown(SocketShutdown.Send);
                return;
            }
            if (password != s_password) {
                Log("login refused: wrong password");
                Reply(tcp, "HTTP/1.1 401 Unauthorized\r\n");
                tcp.Client.Shutdown(SocketShutdown.Send);
                return;
            }

            // NetworkDevice collects the answer for 3 s before parsing it, so the link stays open.
            byte[] sessionBytes = FromHex(session);
            lock (s_lock) {
                Reply(tcp, "HTTP/1.1 200 OK\r\nSESSION:" + session + "\r\n");
                s_client = stream; s_session = sessionBytes; s_clientFraming = false;
            }
            Log("login ok, session {0}", session);

            stream.ReadTimeout = SilenceTimeout;
            byte[] header = new byte[8];
            while (true) {
                if (!ReadExact(stream, header, 8)) return;
                for (int i = 0; i < 6; i++) {
                    if (header[i] == sessionBytes[i]) continue;
                    Log("frame with a wrong session {0}; dropping the client", ToHex(header, 6));
                    return;
                }
                int length = header[6] | (header[7] << 8);
                byte[] body = new byte[length];
                if (!ReadExact(stream, body, length)) return;

                bool firstFrame;
                lock (s_lock) { firstFrame = !s_clientFraming; s_clientFraming = true; }
                if (firstFrame) Log("client exchanges frames now; typed lines are sent to it");

                if (length == 0) SendFrame(string.Empty); // a heartbeat is answered with a heartbeat
                else Log("received data frame [{0}]", Encoding.UTF8.GetString(body));
            }
        }

        // Sends one frame to the logged-in client; returns null when sent, else why it was not.
        private static string SendFrame(string text) {
            lock (s_lock) {
                if (s_client == null) return "no client logged in; line dropped";
                // Before the client's first frame its login read is still collecting the answer
                // text, and a data frame sent then would be swallowed by it.
                if (text.Length > 0 && !s_clientFraming)
                    return "the client has not started its frames yet (about 3 s after login); line dropped";
                byte[] body = Encoding.UTF8.GetBytes(text);
                if (body.Length > ushort.MaxValue) return "line too long; dropped";
                byte[] frame = new byte[8 + body.Length];
                Array.Copy(s_session, frame, 6);
                frame[6] = (byte)(body.Length & 0xFF);
                frame[7] = (byte)(body.Length >> 8);
                Array.Copy(body, 0, frame, 8, body.Length);
                try { s_client.Write(frame, 0, frame.Length); }
                catch (Exception ex) { return "send failed: " + ex.Message; }
                return null;
            }
        }

        private static void Reply(TcpClient tcp, string text) {
            byte[] data = Encoding.UTF8.GetBytes(text);
            tcp.GetStream().Write(data, 0, data.Length);
        }

        // Reads one line ending in LF (CR before it is dropped); null at the end of the stream.
        private static string ReadLine(Stream stream) {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n') {
                if (b < 0) return null;
                if (bytes.Count > 4096) throw new IOException("login line too long");
                bytes.Add((byte)b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        private static bool ReadExact(Stream stream, byte[] buf, int count) {
            for (int got = 0, n; got < count; got += n) {
                if ((n = stream.Read(buf, got, count - got)) <= 0) return false;
            }
            return true;
        }

        // ------------------------------------------------------------------ device search (ScanManager)
        private static void SearchLoop() {
            IPAddress group = IPAddress.Parse(SsdpAddr);
            var udp = new UdpClient();
            try {
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, SsdpPort));
                udp.JoinMulticastGroup(group);
                udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
            } catch (SocketException ex) {
                Log("WARNING: device search off, cannot join {0}:{1}: {2}", SsdpAddr, SsdpPort, ex.Message);
                udp.Close();
                return;
            }
            Log("answering device search on {0}:{1} (session {2})", SsdpAddr, SsdpPort, s_searchSession);

            var groupEndPoint = new IPEndPoint(group, SsdpPort);
            while (true) {
                IPEndPoint from = null;
                byte[] data;
                try { data = udp.Receive(ref from); }
                catch (SocketException ex) { Log("device search stopped: {0}", ex.Message); return; }

                string[] lines = Encoding.UTF8.GetString(data).Split(new[] { "\r\n" }, StringSplitOptions.None);
                if (!lines[0].StartsWith("M-SEARCH")) continue; // also skips our own answers
                string st = null;
                foreach (string line in lines) {
                    if (line.StartsWith("ST:", StringComparison.OrdinalIgnoreCase)) st = line.Substring(3).Trim();
                }
                if (st != SearchTarget) continue;

                // Sent to the group, not to the sender: the searcher shares port 3400 on this
                // machine, so a unicast answer could be delivered to our own socket instead.
                string answer = "HTTP/1.1 200 OK\r\n" +
                    "SERVER: " + ServerName + "\r\n" +
                    "ST: " + SearchTarget + "\r\n" +
                    "EXT: " + s_name + "/127.0.0.1:" + s_port + "\r\n" +
                    "USN: deviceType:\"reader\"::urn:" + s_mac + "/" + s_searchSession + "\r\n";
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                try { udp.Send(bytes, bytes.Length, groupEndPoint); Log("answered device search from {0}", from); }
                catch (SocketException ex) { Log("device search answer failed: {0}", ex.Message); }
            }
        }

        // ------------------------------------------------------------------ serial (AT388Lib)
        private static void SerialLoop() {
            FileStream input, output;
            try {
                input = new FileStream(s_serialPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                output = new FileStream(s_serialPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            } catch (Exception ex) {
                Log("WARNING: serial off, cannot open {0}: {1}", s_serialPath, ex.Message);
                return;
            }
            Log("serial on {0}", s_serialPath);

            var line = new List<byte>();
            byte[] buf = new byte[256];
            try {
                int n;
                while ((n = input.Read(buf, 0, buf.Length)) > 0) {
                    for (int i = 0; i < n; i++) {
                        if (buf[i] != '\n') { line.Add(buf[i]); continue; }
                        string command = Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                        line.Clear();
                        string reply = command.Length == 0 ? null : HandleSerial(command);
                        if (reply == null) continue; // empty lines and unknown commands get no answer
                        byte[] data = Encoding.UTF8.GetBytes(reply + "\r\n");
                        output.Write(data, 0, data.Length);
                        output.Flush();
                    }
                }
            } catch (IOException ex) {
                Log("serial error: {0}", ex.Message);
            }
            Log("serial {0} closed", s_serialPath);
        }

        // Answers one serial command, or returns null for no answer.
        private static string HandleSerial(string command) {
            int space = command.IndexOf(' ');
            string name = space < 0 ? command : command.Substring(0, space);
            string arg = space < 0 ? string.Empty : command.Substring(space + 1).Trim();

            switch (name) {
                case "~rv":
                    Log("serial: version query");
                    return "~RV " + Version;

                case "~dipget":
                    Log("serial: IP read ({0}, {1}, {2})", s_ip, s_mask, s_gateway);
                    return "~Dipget " + s_ip + "," + s_mask + "," + s_gateway;

                case "~dipset": {
                    // Error codes: 0001 not three fields, 0002 a field that is not an IPv4 address.
                    string[] parts = arg.Split(',');
                    string code = parts.Length != 3 ? "0001" : null;
                    for (int i = 0; code == null && i < parts.Length; i++) {
                        parts[i] = parts[i].Trim();
                        if (!IsIPv4(parts[i])) code = "0002";
                    }
                    if (code != null) { Log("serial: IP set refused [{0}]", arg); return "~Di" + code; }
                    s_ip = parts[0]; s_mask = parts[1]; s_gateway = parts[2];
                    Log("serial: IP set to {0}, mask {1}, gateway {2}", s_ip, s_mask, s_gateway);
                    return "~Di0000";
                }

                case "~dapinfo": {
                    int comma = arg.IndexOf(',');
                    if (comma <= 0) { Log("serial: Wi-Fi set refused (not SSID,password)"); return "~Da0001"; }
                    s_ssid = arg.Substring(0, comma);
                    string pw = arg.Substring(comma + 1);
                    s_wifiPassword = pw == "\" \"" ? string.Empty : pw; // AT388Lib sends "" as " "
                    Log("serial: Wi-Fi set to SSID [{0}], password [{1}]", s_ssid,
                        s_wifiPassword.Length == 0 ? "(none)" : "********");
                    return "~Da0000";
                }

                default:
                    Log("serial: unknown command [{0}] ignored", command);
                    return null;
            }
        }

        // ------------------------------------------------------------------ helpers
        private static void StartThread(ThreadStart body) {
            new Thread(body) { IsBackground = true }.Start();
        }

        private static void Log(string format, params object[] args) {
            lock (Console.Out) {
                Console.Out.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + string.Format(format, args));
                Console.Out.Flush();
            }
        }

        private static bool IsHex(string s, int length) {
            if (s.Length != length) return false;
            foreach (char c in s) {
                if (!Uri.IsHexDigit(c)) return false;
            }
            return true;
        }

        private static bool IsIPv4(string s) {
            IPAddress a;
            return s.Split('.').Length == 4 && IPAddress.TryParse(s, out a) && a.AddressFamily == AddressFamily.InterNetwork;
        }

        private static string ToHex(byte[] data, int count) {
            return BitConverter.ToString(data, 0, count).Replace("-", "");
        }

        private static byte[] FromHex(string hex) {
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++) result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return result;
        }
    }
}
