/*
 * Holds the agent's connection and path settings in static fields and moves them to and from one
 * registry key under HKEY_CURRENT_USER. LoadData reads each value and uses a default for each
 * value that is absent. If anything in that read throws, it falls back to a full set of defaults.
 * SaveData writes every field back the same way. The properties only get and set the in-memory
 * fields, so changes reach the registry only when SaveData is called, and the fields stay null,
 * zero or false until LoadData runs.
 */
using System;
using System.IO;
using Microsoft.Win32;

using EvdaRioLib.Diagnostics;

namespace EvdaRio.Data
{
    /// <summary>
    /// The numeric values are what SaveData writes and LoadData casts back, so renumbering them
    /// changes how existing saved settings are read.
    /// </summary>
    public enum ConnectionMethod { SerialPort = 0, Network = 1 };

    public static class GlobalData
    {
        private const string TAG   = "GlobalData";
        private const int    INFO  = 1;
        private const int    DEBUG = 2;
        
        /// <summary>
        /// LoadData opens this key read-only, and SaveData creates it when it does not exist.
        /// </summary>
        private const string APP_REG_PATH      = @"Software\DRADERIO\ScanPro Agent\Connection";    // HKEY_CURRENT_USER\@
        /// <summary>
        /// These strings are the exact registry value names; changing one leaves values saved under
        /// the old name unread, so LoadData falls back to that value's default.
        /// </summary>
        private const string KEY_METHOD        = "Connection Mathod";
        private const string KEY_SERIAL_PORT   = "Port Name";
        private const string KEY_IP_ADDRESS    = "IP Address";
        private const string KEY_IP_PORT       = "IP Port";
        private const string KEY_PASSWORD      = "Password";

        private const string KEY_USE_KEYBOARD  = "Use Keyboard";
        private const string KEY_AUTO_RECONNECT= "Auto Reconnect";
        private const string KEY_LIST_PATH     = "List Path";

        private const string KEY_LOCAL_PATH    = "Local Path";
        private const string KEY_REMOTE_PATH   = "Remote Path";
        /// <summary>
        /// Used both as GetValue fallbacks and in LoadData's catch block.
        /// </summary>
        private const int    DEFAULT_IP_PORT   = 3000;
        private const string DEFAULT_PASSWORD  = "1234";
        private const string DEFAULT_LIST_PATH = "Data";
        private const string DEFAULT_LOCAL_PATH  = @"C:\RFID";
        private const string DEFAULT_REMOTE_PATH = @"\Program Files\Reader Client";
        
        /// <summary>
        /// Backing store shared by the properties, LoadData and SaveData; there is no locking
        /// around it.
        /// </summary>
        private static ConnectionMethod m_Method;
        private static string m_strPortName;
        private static string m_strAddr;
        private static int    m_nPort;
        private static string m_strPassword;
        private static bool   m_isKeyWedge;
        private static bool   m_isAutoReconnect;
        private static string m_strPath;

        private static string m_strLocalPath;
        private static string m_strRemotePath;
        
        public static ConnectionMethod Method
        {
            get { return m_Method; }
            set { m_Method = value; }
        }

        public static string PortName
        {
            get { return m_strPortName; }
            set { m_strPortName = value; }
        }

        public static string Address
        {
            get { return m_strAddr; }
            set { m_strAddr = value; }
        }

        public static int Port
        {
            get { return m_nPort; }
            set { m_nPort = value; }
        }

        public static string Password
        {
            get { return m_strPassword; }
            set { m_strPassword = value; }
        }

        public static bool IsKeyboard
        {
            get { return m_isKeyWedge; }
            set { m_isKeyWedge = value; }
        }

        public static bool IsAutoReconnect
        {
            get { return m_isAutoReconnect; }
            set { m_isAutoReconnect = value; }
        }

        /// <summary>
        /// A relative list path is resolved against the process's current directory on every read:
        /// with the default "Data" and a current directory of C:\App the getter returns
        /// C:\App\Data, and the result moves if the current directory changes. The setter stores
        /// the text as given, so SaveData writes the relative form.
        /// </summary>
        public static string Path
        {
            get
            {
                if (System.IO.Path.IsPathRooted(m_strPath) == true)
                    return m_strPath;

                return System.IO.Path.GetFullPath(m_strPath);
            }
            set { m_strPath = value; }
        }

        public static string LocalPath
        {
            get { return m_strLocalPath; }
            set { m_strLocalPath = value; }
        }

        public static string RemotePath
        {
            get { return m_strRemotePath; }
            set { m_strRemotePath = value; }
        }
        
        /// <summary>
        /// Pulls the COM port name out of a display string. For "USB Serial Port (COM3)" the last
        /// "(COM" starts the substring "(COM3)", and removing both parentheses gives "COM3". A name
        /// without "(COM" is logged and gives an empty string. PortName must be non-null when this
        /// is called.
        /// </summary>
        public static string GetSerialPort()
        {
            int nIndex = m_strPortName.LastIndexOf("(COM");

            if (nIndex < 0)
            {
                ATrace.ErrorLine(TAG, "ERROR. GetSerialPort() - Failed to invalid serial port name");
                return String.Empty;
            }
            string strPort = m_strPortName.Substring(nIndex);
            strPort = strPort.Replace(@"(", String.Empty).Replace(@")", String.Empty);

            ATrace.WriteLine(TAG, INFO, "INFO. GetSerialPort() - [{0}]", strPort);
            return strPort;
        }

        public static void LoadData()
        {
            try
            {
                // OpenSubKey returns null when the key is absent, so the first GetValue throws and
                // the catch block supplies defaults; this is what happens before SaveData has ever
                // run for this user.
                using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(APP_REG_PATH))
                {
                    // The integer casts expect DWORD values, as SaveData writes them; a value of
                    // another registry type makes the cast throw and sends control to the catch
                    // block.
                    m_Method = (ConnectionMethod)oKey.GetValue(KEY_METHOD, 0);
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. Connection Method : {0}", m_Method);

                    m_strPortName = (string)oKey.GetValue(KEY_SERIAL_PORT, String.Empty);
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. Serial Port : [{0}]", m_strPortName);
                    m_strAddr = (string)oKey.GetValue(KEY_IP_ADDRESS, String.Empty);
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. IP Address : [{0}]", m_strAddr);
                    m_nPort = (int)oKey.GetValue(KEY_IP_PORT, DEFAULT_IP_PORT);
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. IP Port : {0}", m_nPort);
                    m_strPassword = (string)oKey.GetValue(KEY_PASSWORD, DEFAULT_PASSWORD);
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. Password : [{0}]", "****");

                    // Flags are stored as 1 or 0; any positive number reads as true, and an absent
                    // value reads as false.
                    m_isKeyWedge = ((int)oKey.GetValue(KEY_USE_KEYBOARD, 0) > 0);
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. Use Keyboard : {0}", m_isKeyWedge);
                    m_isAutoReconnect = ((int)oKey.GetValue(KEY_AUTO_RECONNECT, 0) > 0) ;
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. Auto Reconnect : {0}", m_isAutoReconnect);
                    m_strPath = (string)oKey.GetValue(KEY_LIST_PATH, DEFAULT_LIST_PATH);
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. List Path : [{0}]", m_strPath);

                    m_strLocalPath = (string)oKey.GetValue(KEY_LOCAL_PATH, DEFAULT_LOCAL_PATH);
                    ATrace.WriteLine(TAG, DEBUG, "LOAD, Local Path : [{0}]", m_strLocalPath);
                    m_strRemotePath = (string)oKey.GetValue(KEY_REMOTE_PATH, DEFAULT_REMOTE_PATH);
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. Remote Path : [{0}]", m_strRemotePath);

                    oKey.Close();
                }
            }
            catch (Exception ex)
            {
                // Default Setting
                ATrace.ErrorLine(TAG, ex, "ERROR. LoadData() - Failed to load global data");

                // A failure anywhere in the try block, even after some values were read, replaces
                // every field, so values already read are discarded too. Auto reconnect defaults
                // to true here, while an absent value inside an existing key reads as false above.
                m_Method = ConnectionMethod.SerialPort;
                m_strPortName = String.Empty;
                m_strAddr = String.Empty;
                m_nPort = DEFAULT_IP_PORT;
                m_strPassword = DEFAULT_PASSWORD;
                
                m_isKeyWedge = false;
                m_isAutoReconnect = true;
                m_strPath = DEFAULT_LIST_PATH;

                m_strLocalPath = DEFAULT_LOCAL_PATH;
                m_strRemotePath = DEFAULT_REMOTE_PATH;

                // Returning here skips the INFO trace, which is logged only after a complete load.
                return;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. LoadData()");
        }

        public static void SaveData()
        {
            try
            {
                // CreateSubKey opens the key for writing and creates it when missing.
                using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(APP_REG_PATH))
                {
                    // Written as an int so that LoadData's cast back to ConnectionMethod gets the
                    // same number.
                    oKey.SetValue(KEY_METHOD, (int)m_Method);
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. Connection Method : {0}", m_Method);

                    // RegistryKey.SetValue throws on a null value, so a null string field stops
                    // the save there, and values written before that point stay in the registry.
                    oKey.SetValue(KEY_SERIAL_PORT, m_strPortName);
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. Serial Port : [{0}]", m_strPortName);
                    oKey.SetValue(KEY_IP_ADDRESS, m_strAddr);
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. IP Address : [{0}]", m_strAddr);
                    oKey.SetValue(KEY_IP_PORT, m_nPort);
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. IP Port : {0}", m_nPort);
                    oKey.SetValue(KEY_PASSWORD, m_strPassword);
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. Password : [{0}]", "****");
                    
                    // Booleans are written as 1 or 0 to match the greater-than-zero test in
                    // LoadData.
                    oKey.SetValue(KEY_USE_KEYBOARD, ((m_isKeyWedge == true) ? 1 : 0));
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. Use Keyboard : {0}", m_isKeyWedge);
                    oKey.SetValue(KEY_AUTO_RECONNECT, ((m_isAutoReconnect == true) ? 1 : 0));
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. Auto Reconnect : {0}", m_isAutoReconnect);
                    oKey.SetValue(KEY_LIST_PATH, m_strPath);
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. List Path : [{0}]", m_strPath);

                    oKey.SetValue(KEY_LOCAL_PATH, m_strLocalPath);
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. Local Path : [{0}]", m_strLocalPath);
                    oKey.SetValue(KEY_REMOTE_PATH, m_strRemotePath);
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. Remote Path : [{0}]", m_strRemotePath);
                    
                    oKey.Close();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so callers get no signal that the save
                // failed.
                ATrace.ErrorLine(TAG, ex, "ERROR. SaveData() - Failed to save global data");
                return;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. SaveData()");
        }
    }
}
