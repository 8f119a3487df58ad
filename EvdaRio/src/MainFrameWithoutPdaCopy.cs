/*
 * Runs a tray-only agent that connects a scanning device (DeviceManager) to a local AgentService
 * opened on SERVICE_PORT, and keeps the connection state in step with the tray icon and menu.
 * Service and device events may arrive off the UI thread, so each handler re-enters itself on the
 * UI thread through Invoke with a delegate stored in a field. Every data chunk from the device is
 * written to m_List. It is also either sent as keystrokes (network method with keyboard output) or
 * added to m_Buffer until the service drains it with ReadData. Service_Connect blocks its thread
 * on m_Wait until Device_ConnectStateChanged or a failed Connect signals the outcome. In serial
 * mode, port-removal broadcasts start a thread-pool check that disconnects when the configured
 * port has vanished.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using System.Management;
using System.Threading;

using EvdaRio.Properties;

using EvdaRio.Dialogs;
using EvdaRio.Data;

using EvdaRioLib;
using EvdaRioLib.Arguments;
using EvdaRioLib.Util;
using EvdaRioLib.Diagnostics;


namespace EvdaRio {
    public partial class MainFrame : Form {

        #region -- FIELD --------------------------------------------------

        /// <summary>
        /// Tag and level arguments passed with every ATrace message from this form; LoadConfig
        /// falls back to ATrace.Level 3 when nothing can be read.
        /// </summary>
        private const string TAG = "MainFrame";
        private const int INFO = 1;
        private const int DEBUG = 2;

        /// <summary>
        /// Per-user registry location for the two form settings: the log view flag, stored as 1 or
        /// 0, and the trace level, stored as an integer; connection settings live in GlobalData
        /// instead.
        /// </summary>
        private const string APP_REG_PATH = @"Software\DRADERIO\ScanPro Agent";
        private const string KEY_SHOW_LOG_VIEW = "Show Log View";
        private const string KEY_LOG_LEVEL = "Log Level";

        /// <summary>
        /// Passed to AgentService.Create in MainFrame_Load.
        /// </summary>
        private const int SERVICE_PORT = 52325;

        /// <summary>
        /// Standard Win32 values: the device-change message, the port device type found in the
        /// broadcast header, and the arrival and remove-complete event codes (0x8000 and 0x8004).
        /// </summary>
        private const int WM_DEVICECHANGE = 0x00000219;
        private const int DBT_DEVTYP_PORT = 3;
        private const int DBT_DEVICEARRIVAL = 32768;
        private const int DBT_DEVICEREMOVECOMPLETE = 32772;

        private AgentService m_Service;
        private DeviceManager m_Device;

        /// <summary>
        /// Each handler is kept in a field so the same instance serves both for subscribing and for
        /// re-posting the call to the UI thread through Invoke.
        /// </summary>
        private EventHandler<ConnectStateChangedEventArgs> m_fnConnectStateChanged;
        private EventHandler m_fnDataReceived;
        private EventHandler<CheckStateEventArgs> m_fnCheckState;
        private EventHandler<CheckStateEventArgs> m_fnConnect;
        private EventHandler<CheckStateEventArgs> m_fnDisconnect;
        private EventHandler<ReadDataEventArgs> m_fnReadData;
        private EventHandler<ResultEventArgs> m_fnStartList;
        private EventHandler<ResultEventArgs> m_fnStopList;
        private EventHandler<ResultEventArgs> m_fnDeleteList;

        private LogView m_LogView;
        private bool m_showLogView;

        /// <summary>
        /// Created unsignaled; Service_Connect resets it before a connect attempt, and it is set on
        /// every Connected or Disconnected change and on each early exit of Connect.
        /// </summary>
        private ManualResetEvent m_Wait;
        /// <summary>
        /// Device data waiting for Service_ReadData; guarded by a lock on itself because
        /// Device_DataReceived may append from a device thread while the UI thread drains it.
        /// </summary>
        private StringBuilder m_Buffer;
        /// <summary>
        /// Friendly names of working PnP devices that contain "(COM", rebuilt by FillPortName; it
        /// is also the lock object that serializes CheckPortName runs.
        /// </summary>
        private List<string> m_lstPortNames;
        private WaitCallback m_fnCheckPortName;

        private InvokeHandler m_fnDoConnect;
        /// <summary>
        /// Let CheckPortName, which runs on a pool thread, call Disconnect on the UI thread;
        /// m_fnSendKeyMessage does the same for SendKeyMessage.
        /// </summary>
        private InvokeHandler m_fnDoDisconnect;
        private Action<string> m_fnSendKeyMessage;

        /// <summary>
        /// Receives every chunk read from the device; its Path follows GlobalData.Path, and the
        /// service starts, stops and deletes it.
        /// </summary>
        private ListManager m_List;

        #endregion


        #region **FUNCTION** MainFrame() ---------------------------------

        /// <summary>
        /// Builds and wires all parts but neither connects the device nor opens the service; the
        /// service opens in MainFrame_Load.
        /// </summary>
        public MainFrame()
        {
            InitializeComponent();

            // Keeps the form hidden, minimized and off the taskbar, so the tray icon and its menu
            // are the only interface.
            this.m_showLogView = false;
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
            this.Visible = false;
            this.notifyIcon.Visible = true;
            
            this.m_fnConnectStateChanged = new EventHandler<ConnectStateChangedEventArgs>(Device_ConnectStateChanged);
            this.m_fnDataReceived = new EventHandler(Device_DataReceived);

            this.m_fnCheckState = new EventHandler<CheckStateEventArgs>(Service_CheckState);
            this.m_fnConnect = new EventHandler<CheckStateEventArgs>(Service_Connect);
            this.m_fnDisconnect = new EventHandler<CheckStateEventArgs>(Service_Disconnect);
            this.m_fnReadData = new EventHandler<ReadDataEventArgs>(Service_ReadData);
            this.m_fnStartList = new EventHandler<ResultEventArgs>(Service_StartList);
            this.m_fnStopList = new EventHandler<ResultEventArgs>(Service_StopList);
            this.m_fnDeleteList = new EventHandler<ResultEventArgs>(Service_DeleteList);

            // Service handlers are attached here, before Create runs in MainFrame_Load, so the
            // first request already finds them.
            this.m_Service = new AgentService();
            this.m_Service.CheckState += this.m_fnCheckState;
            this.m_Service.Connect += this.m_fnConnect;
            this.m_Service.Disconnect += this.m_fnDisconnect;
            this.m_Service.ReadData += this.m_fnReadData;
            this.m_Service.StartList += this.m_fnStartList;
            this.m_Service.StopList += this.m_fnStopList;
            this.m_Service.DeleteList += this.m_fnDeleteList;

            this.m_Device = new DeviceManager();
            this.m_Device.ConnectStateChanged += this.m_fnConnectStateChanged;
            this.m_Device.DataReceived += this.m_fnDataReceived;

            this.m_LogView = new LogView();
            this.m_LogView.FormClosing += new FormClosingEventHandler(this.LogView_FormClosing);

            // Starts as disconnected; only Device_ConnectStateChanged switches it to the connected
            // icon.
            this.notifyIcon.Icon = Resources.TrayIcon_Disconnected;

            this.m_Wait = new ManualResetEvent(false);
            this.m_Buffer = new StringBuilder();
            this.m_lstPortNames = new List<string>();
            this.m_fnCheckPortName = new WaitCallback(this.CheckPortName);
            this.m_fnDoConnect = new InvokeHandler(this.Connect);
            this.m_fnDoDisconnect = new InvokeHandler(this.Disconnect);
            this.m_fnSendKeyMessage = new Action<string>(this.SendKeyMessage);

            this.m_List = new ListManager();

            ATrace.WriteLine(TAG, INFO, "INFO. $MainFrame()");
        }

        #endregion


        #region **EVENTHANDLER** void MainFrame_Load(object,EventArgs) ---

        /// <summary>
        /// LoadConfig must run first: it sets m_showLogView, the trace level and GlobalData before
        /// the log view is shown and before the service can ask for a connect.
        /// </summary>
        private void MainFrame_Load(object sender, EventArgs e)
        {
            this.Hide();

            this.LoadConfig();

            this.mnuShowLog.Checked = this.m_showLogView;
            if (this.m_showLogView)
            {
                this.m_LogView.Show();
            }
            else
            {
                this.m_LogView.Hide();
            }


            // On failure the form stays in the tray and manual connecting still works, but no
            // service request will arrive.
            if( !this.m_Service.Create( SERVICE_PORT ) )
            {
                ATrace.ErrorLine(TAG, "ERROR. MainFrame_Load() - Failed to create agent service");
                MessageBox.Show("ScanPro Agent Service를 시작하는데 실패하였습니다.", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            ATrace.WriteLine(TAG, INFO, "INFO. MainFrame_Load()");
        }

        #endregion

        #region **EVENTHANDLER** void MainFrame_FormClosing(object,FormClosingEventArgs) -----

        /// <summary>
        /// Closes the device before destroying the service, then disposes the list, and saves
        /// settings last so the log view flag and trace level stored are those at exit.
        /// </summary>
        private void MainFrame_FormClosing(object sender, FormClosingEventArgs e) {
            
            m_Device.Close();
            m_Service.Destroy();

            this.m_List.Dispose();

            this.SaveConfig();

            ATrace.WriteLine(TAG, INFO, "INFO. MainFrame_FormClosing()");
        }

        /// <summary>
        /// Cancelling the close keeps the single LogView instance alive so the menu can show it
        /// again; the flag and menu check are cleared to match.
        /// </summary>
        private void LogView_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.m_showLogView = false;
            this.mnuShowLog.Checked = this.m_showLogView;
            this.m_LogView.Hide();

            e.Cancel = true;
        }

        #endregion

        #region **EVENTHANDLER** void notifyIcon_DoubleClick(object,EventArgs)

        /// <summary>
        /// Toggles the connection exactly as the Connect menu item does.
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            if (this.m_Device.State == ConnectState.Connected)
            {
                this.Disconnect();
            }
            else
            {
                this.Connect();
            }

            ATrace.WriteLine(TAG, INFO, "INFO. notifyIcon_DoubleClick()");
        }

        #endregion

        #region **EVENTHANDLER** void mnuConnect_Click(object,EventArgs) -----

        private void mnuConnect_Click(object sender, EventArgs e)
        {
            if (this.m_Device.State == ConnectState.Connected)
            {
                this.Disconnect();
            }
            else
            {
                this.Connect();
            }

            ATrace.WriteLine(TAG, INFO, "INFO. mnuConnect_Click()");
        }

        #endregion

        #region **EVENTHANDLER** void mnuOption_Click(object,EventArgs) -----

        private void mnuOption_Click(object sender, EventArgs e)
        {
            // After OK only the list path is refreshed here; the connection settings are read from
            // GlobalData at the next Connect, and this item is disabled while connected.
            OptionDialog dialog = new OptionDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.m_List.Path = GlobalData.Path;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. mnuOption_Click()");
        }

        #endregion

        #region **EVENTHANDLER** void mnuShowLog_Click(object,EventArgs) ----

        private void mnuShowLog_Click(object sender, EventArgs e)
        {
            if (this.m_showLogView)
            {
                this.m_showLogView = false;
                this.mnuShowLog.Checked = this.m_showLogView;
                this.m_LogView.Hide();
            }
            else
            {
                this.m_showLogView = true;
                this.mnuShowLog.Checked = this.m_showLogView;
                this.m_LogView.Show();
            }

            ATrace.WriteLine(TAG, INFO, "INFO. mnuShowLog_Click()");
        }

        #endregion

        #region **EVENTHANDLER** void mnuAbout_Click(object,EventArgs) -----

        private void mnuAbout_Click(object sender, EventArgs e)
        {
            AboutDialog dialog = new AboutDialog();
            dialog.ShowDialog();

            ATrace.WriteLine(TAG, INFO, "INFO. mnuAbout_Click()");
        }

        #endregion

        #region **EVENTHANDLER** void mnuExit_Click(object,EventArgs) ------

        /// <summary>
        /// Close raises MainFrame_FormClosing, which does all cleanup; answering No leaves the
        /// agent running.
        /// </summary>
        private void mnuExit_Click(object sender, EventArgs e) {
            if (MessageBox.Show("ScanPro Agent를 종료하시겠습니까?", "ScanPro Agent 종료", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) {
                return;
            }

            this.Close();

            ATrace.WriteLine(TAG, INFO, "INFO. mnuExit_Click()");
        }

        #endregion


        #region **EVENTHANDLER** void Device_ConnectStateChanged(object, ConnectStateChangedEventArgs)

        /// <summary>
        /// Invoke is synchronous, so the device thread waits until the UI has been updated and
        /// m_Wait set; any state other than the two handled changes nothing.
        /// </summary>
        private void Device_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e) {
            if (this.InvokeRequired){
                this.Invoke( this.m_fnConnectStateChanged, sender, e );
                return;
            }

            switch (e.State)
            {
                case ConnectState.Connected:
                    mnuConnect.Text = "연결종료(&D)";
                    mnuConnect.Enabled = true;
                    // Settings stay locked while a connection is up and are re-enabled only on
                    // Disconnected.
                    mnuOption.Enabled = false;
                    notifyIcon.Icon = Resources.TrayIcon_Connected;

                    m_Wait.Set();
                    break;
                
                case ConnectState.Disconnected:
                    mnuConnect.Text = "연결(&C)";
                    mnuConnect.Enabled = mnuOption.Enabled = true;
                    notifyIcon.Icon = Resources.TrayIcon_Disconnected;

                    m_Wait.Set();
                    break;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Device_ConnectStateChanged({0})", e.ToString());
        }

        #endregion

        #region **EVENTHANDLER** void Device_DataReceived(object, EventArgs)

        /// <summary>
        /// Runs on whatever thread the device raises it on; the read happens here so the data is
        /// taken before any marshalling.
        /// </summary>
        private void Device_DataReceived(object sender, EventArgs e)
        {
            string strData = this.m_Device.Read();

            this.m_List.Write(strData);

            // With the network method and keyboard output, data goes to the focused window as
            // keystrokes and never reaches the buffer; otherwise chunks pile up, e.g. "AB" then
            // "CD" are returned together as "ABCD" by the next ReadData.
            if (GlobalData.Method == ConnectionMethod.Network && GlobalData.IsKeyboard)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(this.m_fnSendKeyMessage, strData);
                }
                else
                {
                    this.SendKeyMessage(strData);
                }
            }
            else
            {
                lock (this.m_Buffer)
                {
                    this.m_Buffer.Append(strData);
                }
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Device_DataReceived([{0}])", StringUtil.GetDebug(strData));
        }

        /// <summary>
        /// Wrapper so keystroke sending fits Action&lt;string&gt; and can be passed to Invoke with
        /// the data.
        /// </summary>
        private void SendKeyMessage(string data)
        {
            SysUtil.SendKeyMessage(data);
        }

        #endregion


        #region **EVENTHANDLER** void Service_CheckState(object, CheckStateEventArgs)

        /// <summary>
        /// Fills e on the UI thread; because Invoke waits, the service sees e.State set when the
        /// call returns.
        /// </summary>
        private void Service_CheckState(object sender, CheckStateEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fnCheckState, sender, e);
                return;
            }

            e.State = this.m_Device.State;

            ATrace.WriteLine(TAG, INFO, "INFO. Service_CheckState()");
        }

        #endregion

        #region **EVENTHANDLER** void Service_Connect(object, CheckStateEventArgs)

        private void Service_Connect(object sender, CheckStateEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fnConnect, sender, e);

                // Blocks the service thread until Device_ConnectStateChanged sets m_Wait on
                // Connected or Disconnected, or Connect() sets it when the attempt is cancelled or
                // fails at once, so the caller gets the outcome of the attempt rather than the
                // state before it.
                this.m_Wait.WaitOne();

                e.State = this.m_Device.State;

                return;
            }

            // The reset runs on the UI thread just before Connect, so any later Set from a state
            // change or a failure is the one the service thread waits for; when the device is not
            // Disconnected nothing is reset and the wait returns as soon as m_Wait is already set.
            if (this.m_Device.State == ConnectState.Disconnected)
            {
                this.m_Wait.Reset();
                this.Connect();
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Service_Connect()");
        }

        #endregion

        #region **EVENTHANDLER** void Service_Disconnect(object, CheckStateEventArgs)

        /// <summary>
        /// Unlike Connect, no wait is needed: Disconnect closes the device and updates the UI
        /// synchronously, and e.State is written only when a disconnect actually ran.
        /// </summary>
        private void Service_Disconnect(object sender, CheckStateEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fnDisconnect, sender, e);

                return;
            }

            if (this.m_Device.State != ConnectState.Disconnected)
            {
                this.Disconnect();
                e.State = this.m_Device.State;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Service_Disconnect()");
        }

        #endregion

        #region **EVENTHANDLER** void Service_ReadData(object, ReadDataEventArgs)

        /// <summary>
        /// Copying and clearing under one lock makes each chunk go to exactly one read, e.g. buffer
        /// "123" gives e.Data "123" and the next read gets an empty string; while not connected
        /// e.Data is left as is and the buffer is kept.
        /// </summary>
        private void Service_ReadData(object sender, ReadDataEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fnReadData, sender, e);
                return;
            }

            if (this.m_Device.State == ConnectState.Connected)
            {
                lock (this.m_Buffer)
                {
                    e.Data = this.m_Buffer.ToString();
                    this.m_Buffer.Remove(0, this.m_Buffer.Length);
                }
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Service_ReadData()");
        }

        #endregion

        #region **EVENTHANDLER** void Service_StartList(object, ResultEventArgs)

        /// <summary>
        /// Result is false when the device is not connected or the list cannot start, true only
        /// when both checks pass.
        /// </summary>
        private void Service_StartList(object sender, ResultEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fnStartList, sender, e);
                return;
            }

            if (this.m_Device.State != ConnectState.Connected)
            {
                e.Result = false;

                ATrace.ErrorLine(TAG, "ERROR. Service_StartList() - Failed to not connected");
                return;
            }

            if (!this.m_List.Start())
            {
                e.Result = false;

                ATrace.ErrorLine(TAG, "ERROR. Service_StartList() - Failed to start list");
                return;
            }

            e.Result = true;

            ATrace.WriteLine(TAG, INFO, "INFO. Service_StartList()");
        }

        #endregion

        #region **EVENTHANDLER** void Service_StopList(object, ResultEventArgs)

        /// <summary>
        /// Stopping requires only a connection; the list's own outcome is not checked.
        /// </summary>
        private void Service_StopList(object sender, ResultEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fnStopList, sender, e);
                return;
            }

            if (this.m_Device.State != ConnectState.Connected)
            {
                e.Result = false;

                ATrace.ErrorLine(TAG, "ERROR. Service_StopList() - Failed to not connected");
                return;
            }

            this.m_List.Stop();

            e.Result = true;

            ATrace.WriteLine(TAG, INFO, "INFO. Service_StopList()");
        }

        #endregion

        #region **EVENTHANDLER** void Service_DeleteList(object, ResultEventArgs)

        /// <summary>
        /// Same connection rule as StopList; Delete's outcome is not reported.
        /// </summary>
        private void Service_DeleteList(object sender, ResultEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_fnDeleteList, sender, e);
                return;
            }

            if (this.m_Device.State != ConnectState.Connected)
            {
                e.Result = false;

                ATrace.ErrorLine(TAG, "ERROR. Service_DeleteList() - Failed to not connected");
                return;
            }

            this.m_List.Delete();

            e.Result = true;

            ATrace.WriteLine(TAG, INFO, "INFO. Service_DeleteList()");
        }
        #endregion


        #region **INTERFACE** void Connect()

        /// <summary>
        /// Menus stay disabled while the attempt runs and, after a successful call, until
        /// Device_ConnectStateChanged reports the result, which also sets m_Wait.
        /// </summary>
        private void Connect()
        {
            this.mnuConnect.Enabled = this.mnuOption.Enabled = false;

            // The settings dialog opens only when the chosen method lacks its target, e.g.
            // SerialPort with an empty PortName or Network with an empty Address.
            if (
                (GlobalData.Method == ConnectionMethod.SerialPort && string.IsNullOrEmpty(GlobalData.PortName)) ||
                (GlobalData.Method == ConnectionMethod.Network && string.IsNullOrEmpty(GlobalData.Address))
                )
            {
                OptionDialog dialog = new OptionDialog();
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    this.mnuConnect.Enabled = this.mnuOption.Enabled = true;
                    // No state change follows a cancel, so the waiting host call is released here.
                    this.m_Wait.Set();

                    ATrace.WriteLine(TAG, INFO, "INFO. mnuConnect_Click() - Canceled connect");
                    return;
                }
            }

            // GlobalData.Method is read again here, so a method chosen in the dialog just shown
            // takes effect.
            switch (GlobalData.Method)
            {
                case ConnectionMethod.SerialPort:
                    // The port object comes from the saved settings through GlobalData; a false
                    // return re-enables the menus and releases any waiting service call.
                    if ( !this.m_Device.ConnectSerial( GlobalData.GetSerialPort()) )
                    {
                        ATrace.ErrorLine(TAG, "ERROR. mnuConnect_Click() - Failed to connect serial port [{0}]", GlobalData.PortName);
                        this.mnuConnect.Enabled = this.mnuOption.Enabled = true;
                        this.m_Wait.Set();
                        return;
                    }
                    break;
                
                case ConnectionMethod.Network:
                    // The auto-reconnect setting is handed to the device along with address, port
                    // and password.
                    if (!this.m_Device.ConnectNetwork( GlobalData.Address, GlobalData.Port, GlobalData.Password, GlobalData.IsAutoReconnect ))
                    {
                        ATrace.ErrorLine(TAG, "ERROR. mnuConnect_Click() - Failed to connect nework [{0}:{1}]", GlobalData.Address, GlobalData.Port);
                        this.mnuConnect.Enabled = this.mnuOption.Enabled = true;
                        this.m_Wait.Set();
                        return;
                    }
                    break;
            
                default:
                    ATrace.ErrorLine(TAG, "ERROR. mnuConnect_Click() - Failed to invalid connection method [{0}]", GlobalData.Method);
                    this.m_Wait.Set();
                    break;
            }
        }

        #endregion

        #region **INTERFACE** void Disconnect()

        /// <summary>
        /// Sets menu text and icon itself instead of waiting for Device_ConnectStateChanged, so the
        /// UI shows the disconnected state as soon as Close returns; m_Wait is not touched here.
        /// </summary>
        private void Disconnect()
        {
            this.mnuConnect.Enabled = this.mnuOption.Enabled = false;

            this.m_Device.Close();
            this.mnuConnect.Text = "연결(&C)";
            this.mnuConnect.Enabled = this.mnuOption.Enabled = true;
            this.notifyIcon.Icon = Resources.TrayIcon_Disconnected;
        }
        #endregion


        #region **INTERFACE** void LoadConfig()

        /// <summary>
        /// A missing key leaves key null and a non-integer value makes the cast throw; both land in
        /// the catch, which falls back to hidden log view and level 3. A stored 1 gives true, 0
        /// gives false.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(APP_REG_PATH))
                {
                    this.m_showLogView = ((int)key.GetValue(KEY_SHOW_LOG_VIEW, 0) > 0);                    
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. Show Log View : {0}", this.m_showLogView);

                    ATrace.Level = (int)key.GetValue(KEY_LOG_LEVEL, 3);                    
                    ATrace.WriteLine(TAG, DEBUG, "LOAD. Log Level : {0}", ATrace.Level);

                    key.Close();
                }
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. LoadConfig() - Failed to load configuration");
                this.m_showLogView = false;

                ATrace.Level = 3;
            }

            // Connection settings and the list path load even when the registry read failed.
            GlobalData.LoadData();
            this.m_List.Path = GlobalData.Path;

            ATrace.WriteLine(TAG, INFO, "INFO. LoadConfig()");
        }


        #endregion

        #region **INTERFACE** void SaveConfig()

        /// <summary>
        /// CreateSubKey opens the key or creates it, so the first save also creates the path.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(APP_REG_PATH))
                {
                    key.SetValue(KEY_SHOW_LOG_VIEW, ((this.m_showLogView) ? (1) : (0)));                    
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. Show Log View : {0}", this.m_showLogView);

                    key.SetValue(KEY_LOG_LEVEL, ATrace.Level);                    
                    ATrace.WriteLine(TAG, DEBUG, "SAVE. Log Level : {0}", ATrace.Level);

                    key.Close();
                }
            }
            catch (Exception ex)
            {
                ATrace.ErrorLine(TAG, ex, "ERROR. SaveConfig() - Failed to save configuration");
            }

            // GlobalData is saved even if the registry write failed.
            GlobalData.SaveData();

            ATrace.WriteLine(TAG, INFO, "INFO. SaveConfig()");
        }
        #endregion

        #region **INTERFACE** void FillPortName()

        /// <summary>
        /// Queries WMI for PnP devices with ConfigManagerErrorCode 0, retrying every 100 ms with a
        /// new searcher until a query succeeds.
        /// </summary>
        private void FillPortName()
        {
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection moCollection = null;

            String name = string.Empty;

            while (moCollection == null)
            {
                searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
                try
                {
                    moCollection = searcher.Get();
                }
                catch (Exception)
                {
                    moCollection = null;
                    searcher.Dispose();
                    Thread.Sleep(100);
                }
            }            

            this.m_lstPortNames.Clear();
            foreach (ManagementObject mo in moCollection)
            {
                try
                {
                    // An entry whose Name is missing makes ToString throw and is skipped.
                    name = mo["Name"].ToString();
                }
                catch (Exception)
                {
                    continue;
                }

                // Keeps names such as "USB Serial Port (COM3)" once each; since matching is on the
                // full name, GlobalData.PortName must equal such a full name to count as present.
                if (name.LastIndexOf("(COM") >= 0 && !this.m_lstPortNames.Contains(name))
                {
                    this.m_lstPortNames.Add(name);

                    ATrace.WriteLine(TAG, DEBUG, "$$$ ADD PORT NAME : {0}", name);

                }
            }
            moCollection.Dispose();
            searcher.Dispose();

            ATrace.WriteLine(TAG, INFO, "INFO. FillPortName()");
        }
        #endregion

        #region **INTERFACE** void CheckPortName(object)

        /// <summary>
        /// Runs on a thread-pool thread queued by WndProc.
        /// </summary>
        private void CheckPortName(object state)
        {
            // Two removals close together queue two checks; they take turns on the port list.
            lock (this.m_lstPortNames)
            {
                this.FillPortName();

                // A configured port missing from the list triggers Disconnect on the UI thread,
                // whatever the current connection state.
                if (!this.m_lstPortNames.Contains(GlobalData.PortName))
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(this.m_fnDoDisconnect);
                    }
                    else
                    {
                        this.Disconnect();
                    }
                }
            }

            ATrace.WriteLine(TAG, INFO, "INFO. CheckPortName()");
        }
        #endregion


        #region **METHOD** void WndProc(ref Message) ---------------------

        /// <summary>
        /// Only the serial method reacts; LParam points to a DEV_BROADCAST_HDR whose second 32-bit
        /// field, at offset 4, is the device type.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (GlobalData.Method == ConnectionMethod.SerialPort && m.Msg == WM_DEVICECHANGE)
            {
                int wparam = m.WParam.ToInt32();
                int lparam;

                if (wparam == DBT_DEVICEARRIVAL)
                {
                    lparam = Marshal.ReadInt32(m.LParam, 4);
                    if (lparam == DBT_DEVTYP_PORT)
                    {
                        ATrace.WriteLine(TAG, INFO, "EVENT. WM_DEVICECHANGE [DBT_DEVICEARRIVAL]");
                    }
                }
                else if (wparam == DBT_DEVICEREMOVECOMPLETE)
                {
                    lparam = Marshal.ReadInt32(m.LParam, 4);
                    if (lparam == DBT_DEVTYP_PORT)
                    {
                        // The WMI query and its retries run on a pool thread, keeping them off the
                        // message loop; arrivals are only logged.
                        ThreadPool.QueueUserWorkItem(this.m_fnCheckPortName);
                        ATrace.WriteLine(TAG, INFO, "EVENT. WM_DEVICECHANGE [DBT_DEVICEREMOVECOMPLETE]");
                    }
                }
            }

            // Every message, device changes included, still gets default handling.
            base.WndProc(ref m);
        }

        #endregion

        #region **MEMBER** void Dispose(boolean) -------------------------

        /// <summary>
        /// Disposes the designer container, which owns the tray icon and popup menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Parameterless delegate type used to pass Connect and Disconnect to Invoke.
        /// </summary>
        public delegate void InvokeHandler();
    }
}
