/*
 * Drives a device over a serial port with text commands that begin with "~", one command per call,
 * each answered by a single line. Connect opens the port and must succeed before the other calls,
 * because every command writes to and reads from the shared m_Port. Each setter or getter sends
 * one command and reads one reply line. It checks that the reply starts with the echoed command
 * prefix and then parses the rest, returning false instead of throwing on any failure. Wi-Fi
 * passwords are replaced by a fixed mask in every log line.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Text.RegularExpressions;

using EvdaRioLib.Diagnostics;

namespace AT388ConfigUtil
{
    class AT388Lib
    {
        const string TAG = "AT388Lib";
        /// <summary>
        /// Trace levels passed to ATrace.WriteLine: INFO for results and IODUMP for raw sent and
        /// received lines.
        /// </summary>
        const int INFO = 3;
        const int IODUMP = 4;
        const int HEXDUMP = 5;

        const int BAUDRATE = 115200;
        /// <summary>
        /// GetReceive waits until at least this many bytes are buffered before reading a line.
        /// </summary>
        const int MIN_RECV_BYTES = 9;
        /// <summary>
        /// Milliseconds; used both as the port ReadTimeout and as the polling limit in GetReceive.
        /// </summary>
        const int MAX_TIMEOUT = 1000;

        /// <summary>
        /// Fallback values that GetIPInfo substitutes when the device reports a field that is not a
        /// dotted IPv4 address.
        /// </summary>
        const string DEFAULT_IP = "0.0.0.0";
        const string DEFAULT_SUBNET = "255.255.255.0";
        const string DEFAULT_GATEWAY = "192.168.0.1";

        /// <summary>
        /// Fixed-length mask, so logs do not reveal the real password length.
        /// </summary>
        const string MASKED_SECRET = "********";

        SerialPort m_Port;
        int m_nTimeout;
        public AT388Lib()
        {
            m_Port = null;
            m_nTimeout = MAX_TIMEOUT;
        }

        public bool Connect(string portName)
        {
            try
            {
                m_Port = new SerialPort();
                m_Port.PortName = portName;
                m_Port.BaudRate = BAUDRATE;
                // Any failure in creating or opening the port is caught below, and m_Port is reset
                // to null.
                m_Port.Open();
                m_Port.NewLine = "\r\n";
                m_Port.ReadTimeout = m_nTimeout;
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. Connect([{0}]) - Failed to connect serial port", portName);
                m_Port = null;
                return false;
            }

            // Asks the device for its version; the reply is only logged, and an empty reply after
            // a timeout does not make Connect fail.
            m_Port.WriteLine("~rv");
            string val = GetReceive();
            ATrace.WriteLine(TAG, INFO,
                "@@@ DEBUG. Version : [{0}]", val);

            ATrace.WriteLine(TAG, INFO,
                "INFO. Connect([{0}])", portName);
            return true;
        }

        public void Close()
        {
            // Close can be called repeatedly; after the first call m_Port is null and later calls
            // return at once.
            if (m_Port == null)
                return;
            try
            {
                m_Port.Close();
            }
            catch (Exception) { }
            m_Port = null;
            ATrace.WriteLine(TAG, INFO,
                "INFO. Close()");
        }

        static string MaskSecret(string secret)
        {
            // Null or empty secrets are returned unchanged, so logs can still show that no
            // password was given.
            return string.IsNullOrEmpty(secret) ? secret : MASKED_SECRET;
        }

        public bool SetWifiInfo(string ssid, string password)
        {
            string maskedPassword = MaskSecret(password);
            try
            {
                string xmit = string.Format("~dapinfo {0},{1}\r\n", ssid,
                    string.IsNullOrEmpty(password) ? "\" \"" : password
                    );
                // Same command as xmit but with the masked password, used only for logging.
                string xmitLog = string.Format("~dapinfo {0},{1}\r\n", ssid,
                    string.IsNullOrEmpty(password) ? "\" \"" : maskedPassword
                    );
                string recv = string.Empty;

                m_Port.WriteLine(xmit);
                ATrace.WriteLine(TAG, IODUMP,
                    "SEND. {0}", xmitLog);

                recv = m_Port.ReadLine();
                ATrace.WriteLine(TAG, IODUMP,
                    "RECV. {0}", recv);

                // Seven characters is the minimum for the "~Da" prefix plus a four-digit hex code.
                if (recv.Length < 7)
                {
                    ATrace.ErrorLine(TAG, @"ERROR. SetWifiInfo([{0}], [{1}]) - Failed to invalid response length", ssid, maskedPassword);
                    return false;
                }
                if (!recv.StartsWith("~Da"))
                {
                    ATrace.ErrorLine(TAG, @"ERROR. SetWifiInfo([{0}], [{1}]) - Failed to invalid response", ssid, maskedPassword);
                    return false;
                }

                // The text after the three-character prefix is read as hex, so "~Da0000" gives 0
                // (success) and "~Da0012" gives 18, which is logged as 0012. Non-hex text throws a
                // FormatException, and the catch turns it into false.
                int errcode = int.Parse(recv.Substring(3), System.Globalization.NumberStyles.HexNumber);
                if (errcode != 0)
                {
                    ATrace.ErrorLine(TAG, @"ERROR. SetWifiInfo([{0}], [{1}]) - Failed to invalid response code [{2:X04}]",
                        ssid, maskedPassword, errcode);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Also catches a null m_Port when Connect was not called or failed, and any
                // ReadLine timeout.
                ATrace.ErrorLine(TAG, ex, "ERROR. SetWifiInfo([{0}], [{1}]) - Failed to set wifi info", ssid, maskedPassword);
                return false;
            }

            ATrace.WriteLine(TAG, INFO,
                "INFO. SetWifiInfo([{0}], [{1}])", ssid, maskedPassword);
            return true;
        }

        public bool SetIPInfo(string addr, string mask, string gateway)
        {
            try
            {
                string xmit = string.Format("~dipset {0},{1},{2}", addr, mask, gateway);
                string recv = string.Empty;

                m_Port.WriteLine(xmit);
                ATrace.WriteLine(TAG, IODUMP,
                    "SEND. {0}", xmit);

                recv = m_Port.ReadLine();
                ATrace.WriteLine(TAG, IODUMP,
                    "RECV. {0}", recv);

                if (recv.Length < 7)
                {
                    ATrace.ErrorLine(TAG, @"ERROR. SetIPInfo([{0}], [{1}], [{2}]) - Failed to invalid response length", addr, mask, gateway);
                    return false;
                }
                if (!recv.StartsWith("~Di"))
                {
                    ATrace.ErrorLine(TAG, @"ERROR. SetIPInfo([{0}], [{1}], [{2}]) - Failed to invalid response", addr, mask, gateway);
                    return false;
                }

                // Parsed the same way as in SetWifiInfo; any nonzero hex code means the device
                // rejected the settings.
                int errcode = int.Parse(recv.Substring(3), System.Globalization.NumberStyles.HexNumber);
                if (errcode != 0)
                {
                    ATrace.ErrorLine(TAG, @"ERROR. SetIPInfo([{0}], [{1}], [{2}]) - Failed to invalid response code [{3:X04}]",
                        addr, mask, gateway, errcode);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. SetIPInfo([{0}], [{1}], [{2}]) - Failed to set IP info", addr, mask, gateway);
                return false;
            }

            ATrace.WriteLine(TAG, INFO,
                "INFO. SetIPInfo([{0}], [{1}], [{2}])", addr, mask, gateway);
            return true;
        }
        
        //  주의!!: ref, out 매개변수를 너무 많이 사용한 설계임. 프로그램 로직이 너무 복잡해졌으므로 주의해야할 것!!
        public bool GetIPInfo(ref string addr, ref string mask, ref string gateway)
        {
            try
            {
                string xmit = "~dipget";
                string recv = string.Empty;

                m_Port.WriteLine(xmit);
                ATrace.WriteLine(TAG, IODUMP, "SEND. {0}", xmit);

                recv = m_Port.ReadLine();
                ATrace.WriteLine(TAG, IODUMP, "RECV. {0}", recv);

                if (recv.Length < 7)
                {
                    ATrace.ErrorLine(TAG, @"ERROR. GetIPInfo() - Failed to invalid response length");
                    return false;
                }
                // The whole seven-character command name is echoed here, unlike the
                // three-character prefixes of the setters.
                if (!recv.StartsWith("~Dipget"))
                {
                    ATrace.ErrorLine(TAG, @"ERROR. GetIPInfo() - Failed to invalid response");
                    return false;
                }
                if (recv.Length < 8)
                {
                    ATrace.ErrorLine(TAG, @"ERROR. GetIPInfo() - Failed to invalid response data length");
                    return false;
                }
                String data = recv.Substring(8);
                String[] ip_info = data.Split(',');
                // Each octet allows 0–99 written with one or two digits, or 100–255 written with
                // three, so "05" matches but "256" or "1.2.3" does not.
                Regex regex = new Regex(@"^(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\." +
                          @"(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\." +
                          @"(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\." +
                          @"(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])$");
                // Don't include IP/mask/gateways that wihout IP address class format.
                if (ip_info.Length >= 1) addr = regex.IsMatch(ip_info[0]) ? ip_info[0] : DEFAULT_IP;
                // Fields that the reply omits leave the caller's ref values unchanged; only fields
                // that are present but malformed get the defaults.
                if (ip_info.Length >= 2) mask = regex.IsMatch(ip_info[1]) ? ip_info[1] : DEFAULT_SUBNET;
                if (ip_info.Length >= 3) gateway = regex.IsMatch(ip_info[2]) ? ip_info[2] : DEFAULT_GATEWAY;
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. GetIPInfo() - Failed to get IP info");
                return false;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. GetIPInfo() - [[{0}], [{1}], [{2}]]", addr, mask, gateway);
            return true;
        }

        string GetReceive()
        {
            // Environment.TickCount differences stay correct across the int wrap, because the
            // subtraction wraps the same way.
            int tick = Environment.TickCount;
            int ticksDiff = 0;
            while (m_Port.BytesToRead < MIN_RECV_BYTES)
            {
                ticksDiff = (Environment.TickCount - tick);
                // On timeout an empty string is returned instead of throwing, which Connect only
                // logs.
                if (ticksDiff > m_nTimeout)
                {
                    ATrace.ErrorLine(TAG, @"ERROR. GetReceive() - Failed to timeout");
                    return "";
                }
                // Polls every 100 ms, so the actual wait can exceed m_nTimeout by up to one sleep.
                Thread.Sleep(100);
            }

            // ReadLine can still block up to ReadTimeout if the buffered bytes contain no "\r\n"
            // yet.
            String recv = m_Port.ReadLine();
            ATrace.WriteLine(TAG, INFO, "INFO. GetReceive() - [{0}]", recv);
            return recv;
        }
    }
}
