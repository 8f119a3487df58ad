/*
 * Loads the saved connection and path settings from GlobalData into the controls when the form
 * loads, lets the user edit them, and on OK writes every field back and calls GlobalData.SaveData.
 * The serial port list comes from a WMI query over Plug and Play devices, keeping names that
 * contain "(COM". InitSerialPort runs that query on the UI thread at load and on Refresh. When
 * Windows reports a port arriving or leaving, WndProc queues RefreshSerialPort on the thread pool,
 * and that method hands its list to UpdateSerialPort, which moves onto the UI thread before
 * touching the combo box.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;
using System.Management;
using System.Runtime.InteropServices;

using EvdaRio.Data;
using EvdaRioLib.Diagnostics;

namespace EvdaRio.Dialogs
{
    /// <summary>
    /// Edits settings in its own controls and writes them back to GlobalData only when OK is
    /// pressed, so Cancel leaves GlobalData untouched.
    /// </summary>
    public class OptionDialog : Form
    {
        /// <summary>
        /// Passed as the first argument of every ATrace line written here, so this dialog's trace
        /// lines can be told apart.
        /// </summary>
        private const string TAG = "OptionDialog";

        #region Constant Values

        /// <summary>
        /// Trace levels given to ATrace: INFO for the one line each method writes when it finishes,
        /// DEBUG for each port name added to a list.
        /// </summary>
        private const int INFO = 1;
        private const int DEBUG = 2;

        /// <summary>
        /// Win32 device-change message and the event and device-type codes carried with it.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x219;
        private const int DBT_DEVTYP_PORT = 0x03;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        #endregion

        #region Private Variables

        /// <summary>
        /// Created once and reused for every device-change event and every cross-thread update.
        /// </summary>
        private WaitCallback m_fnRefreshSerialPort;
        /// <summary>
        /// Handed to Invoke so that UpdateSerialPort can call itself again on the UI thread.
        /// </summary>
        private Action<List<string>> m_fnUpdateSerialPort;

        private bool m_isChanged;

        #endregion

        #region Init & Close

        public OptionDialog()
        {
            InitializeComponent();

            // Callback Functions 
            m_fnRefreshSerialPort = new WaitCallback(RefreshSerialPort);
            m_fnUpdateSerialPort = new Action<List<string>>(UpdateSerialPort);

            // 선언 변수 초기화
            m_isChanged = false;

            ATrace.WriteLine(TAG, INFO, "INFO. $OptionDialog()");
        }

        #endregion

        #region Form Events

        /// <summary>
        /// The port list must be filled before the saved port name is looked up in it. Assigning
        /// numPort.Value throws if the saved port lies outside 0 to 65535.
        /// </summary>
        private void OptionDialog_Load(object sender, EventArgs e)
        {
            // 장치 관리자에서 시리얼 포트 목록 탐색
            InitSerialPort();

            // 통신 메소드 설정
            switch (GlobalData.Method)
            {
                // Setting Checked raises rdMethod_CheckedChanged, which enables the matching group
                // box.
                case ConnectionMethod.SerialPort:
                    // The designer already checks rdMethodSerialPort and disables grpNetwork, so
                    // in this case no CheckedChanged is raised and the designer's Enabled states
                    // stand.
                    rdMethodSerialPort.Checked = true;
                    rdMethodNetwork.Checked = false;
                    break;
                case ConnectionMethod.Network:
                    // Unchecking the serial button raises rdMethod_CheckedChanged, which sees it
                    // unchecked and enables grpNetwork while disabling grpSerialPort.
                    rdMethodSerialPort.Checked = false;
                    rdMethodNetwork.Checked = true;
                    break;
                // Any unrecognised method falls back to serial port.
                default:
                    rdMethodSerialPort.Checked = true;
                    rdMethodNetwork.Checked = false;
                    break;
            }

            // 포트이름 설정
            if (string.IsNullOrEmpty(GlobalData.PortName))
            {
                // Also covers a list left empty because no COM device was found; -1 leaves the
                // combo box with no selection.
                cbPortName.SelectedIndex = -1;
            }
            else
            {
                // The saved value is the full device name shown in the list. If that port is not
                // present now, IndexOf returns -1 and nothing is selected.
                cbPortName.SelectedIndex = cbPortName.Items.IndexOf(GlobalData.PortName);
            }

            // IP주소
            txtAddr.Text = GlobalData.Address;
            // IP포트
            numPort.Value = GlobalData.Port;

            // 인증번호
            txtPassword.Text = GlobalData.Password;

            // 키보드에뮬레이터 data 전송
            chkKeyboard.Checked = GlobalData.IsKeyboard;

            // 자동 재접속
            chkAutoReconnect.Checked = GlobalData.IsAutoReconnect;

            // 파일 경로
            txtFileName.Text = GlobalData.Path;

            // PDA 원격 경로
            txtRemotePath.Text = GlobalData.RemotePath;

            // PDA 파일이 복사될 위치
            txtLocalPath.Text = GlobalData.LocalPath;
            
            ATrace.WriteLine(TAG, INFO, "INFO. OptionDialog_Load()");
        }

        #endregion

        #region Control Events

        /// <summary>
        /// Both radio buttons share this handler, and one switch raises it twice, once for each
        /// button. It reads only rdMethodSerialPort, so both calls reach the same result.
        /// </summary>
        private void rdMethod_CheckedChanged(object sender, EventArgs e)
        {
            if (rdMethodSerialPort.Checked)
            {
                grpSerialPort.Enabled = true;
                grpNetwork.Enabled = false;
            }
            else
            {
                grpSerialPort.Enabled = false;
                grpNetwork.Enabled = true;
            }
        }

        /// <summary>
        /// Runs the WMI query on the UI thread, so the dialog blocks until it returns.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Items.Clear in InitSerialPort drops the current selection, so after Refresh no port
            // is selected, even one that is still present.
            InitSerialPort();
            ATrace.WriteLine(TAG, INFO, "INFO. btnRefresh_Click()");
        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            // Shown modally; Address and Port are read from it only when it returns OK.
            ScanDeviceDialog _dialog = new ScanDeviceDialog();

            if (_dialog.ShowDialog() == DialogResult.OK)
            {
                txtAddr.Text = _dialog.Address;
                // NumericUpDown throws if the scanned port lies outside 0 to 65535.
                numPort.Value = _dialog.Port;
            }
            // Disposed on both results, because a form shown with ShowDialog is hidden rather than
            // disposed when it closes.
            _dialog.Dispose();

            ATrace.WriteLine(TAG, INFO, "INFO. btnScan_Click()");
        }

        private void btnLocalPath_Click(object sender, EventArgs e)
        {
            // txtLocalPath is read-only, so this browser is the only way to change it. The browser
            // opens at the folder already in the box.
            FolderBrowserDialog _dialog = new FolderBrowserDialog();

            _dialog.SelectedPath = txtLocalPath.Text;
            _dialog.Description = "PDA에서 파일이 복사될 폴더를 선택하십시오";
            _dialog.ShowNewFolderButton = true;

            if (_dialog.ShowDialog() == DialogResult.OK)
            {
                txtLocalPath.Text = _dialog.SelectedPath;
            }
        }

        private void btnSaveFile_Click(object sender, EventArgs e)
        {
            // txtFileName is read-only as well and holds the folder chosen here, not a file name.
            FolderBrowserDialog _dialog = new FolderBrowserDialog();

            _dialog.Description = "리스트 데이터가 저장될 폴더를 선택하여 주십시오.";
            // SelectedPath is preselected only when it lies under this root.
            _dialog.RootFolder = Environment.SpecialFolder.MyComputer;
            _dialog.SelectedPath = txtFileName.Text;
            _dialog.ShowNewFolderButton = true;

            if (_dialog.ShowDialog() == DialogResult.OK)
            {
                txtFileName.Text = _dialog.SelectedPath;
            }
        }
        
        /// <summary>
        /// cbPortName.Text is the full device name, or empty when nothing is selected. SaveData
        /// runs only after every field has been assigned.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // 접속 방법
            GlobalData.Method = (rdMethodSerialPort.Checked) 
                                ? ConnectionMethod.SerialPort
                                : ConnectionMethod.Network;

            // 포트 이름
            GlobalData.PortName = cbPortName.Text;

            // IP 주소
            GlobalData.Address = txtAddr.Text;

            // IP 포트
            GlobalData.Port = (int)numPort.Value;

            // 인증 번호
            GlobalData.Password = txtPassword.Text;

            // 키보드에뮬레이터 data 전송
            GlobalData.IsKeyboard = chkKeyboard.Checked;

            // 자동 재접속
            GlobalData.IsAutoReconnect = chkAutoReconnect.Checked;

            // 파일 경로
            GlobalData.Path = txtFileName.Text;

            // PDA 원격 경로
            GlobalData.RemotePath = txtRemotePath.Text;

            // PDA 파일이 복사될 위치
            GlobalData.LocalPath = txtLocalPath.Text;

            // 정보 저장
            GlobalData.SaveData();

            // Set before Close so the caller of ShowDialog receives OK.
            DialogResult = DialogResult.OK;
            Close();

            // Close on a modal dialog returns at once and only ends the modal loop after this
            // handler has finished, so this trace line still runs.
            ATrace.WriteLine(TAG, INFO, "INFO. btnOK_Click()");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The designer makes this button the form's CancelButton, so Escape also reaches this
            // handler through its Click event.
            DialogResult = DialogResult.Cancel;
            Close();

            ATrace.WriteLine(TAG, INFO, "INFO. btnCancel_Click()");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 장치 관리자에서 시리얼 포트 목록 탐색
        /// </summary>
        private void InitSerialPort()
        {
            // Fills cbPortName on the calling thread. It is called from Load and from Refresh,
            // both on the UI thread.
            ManagementObjectSearcher _Searcher = null;
            ManagementObjectCollection _Objects = null;
            string _deviceName = string.Empty;

            // ManagementObjectSearcher을 성공할 때까지 search
            while (_Objects == null)
            {
                // Only devices reporting ConfigManagerErrorCode 0 are listed. A failed query is
                // retried every 100 ms until it succeeds.
                _Searcher = new ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");

                // The loop ends only after Get returns without throwing, with no limit on the
                // number of retries.
                try
                {
                    _Objects = _Searcher.Get();
                }
                catch (Exception)
                {
                    _Objects = null;
                    _Searcher.Dispose();
                    Thread.Sleep(100);
                }
            }

            // Cleared only after the query has succeeded, so the old list stays visible while the
            // query is retried.
            cbPortName.Items.Clear();

            foreach (ManagementObject _obj in _Objects)
            {
                try
                {
                    // A device with no Name throws here and is skipped.
                    _deviceName = _obj["Name"].ToString();
                }
                catch
                {
                    continue;
                }

                // Keeps names that contain "(COM", e.g. "USB Serial Port (COM3)" is added whole
                // rather than as "COM3". Repeated names are added once.
                if (_deviceName.LastIndexOf("(COM") >= 0 &&
                    !cbPortName.Items.Contains(_deviceName))
                {
                    // Entries keep the order in which WMI returns them. DropDownList style means
                    // the user can pick only from these names.
                    cbPortName.Items.Add(_deviceName);

                    ATrace.WriteLine(TAG, DEBUG,
                        "$$$ ADD SERIAL PORT : [{0}]", _deviceName);
                }
            }
            // Both objects are disposed after the loop has copied out every name it keeps.
            _Objects.Dispose();
            _Searcher.Dispose();

            ATrace.WriteLine(TAG, INFO, "INFO. InitSerialPort()");
        }
        
        /// <summary>
        /// 시리얼 포트 업데이트(Thread)
        /// 장치 관리자에서 시리얼 포트 목록 탐색 
        /// </summary>
        /// <param name="state"></param>
        private void RefreshSerialPort(object state)
        {
            // Runs on a thread-pool thread, so it builds a plain list and touches no controls
            // until UpdateSerialPort.
            List<string> _serialPorts = new List<string>();
            // Uses the same query and "(COM" filter as InitSerialPort. If one is changed and the
            // other is not, the list after a device event will differ from the list after Load or
            // Refresh.
            ManagementObjectSearcher _Searcher = null;
            ManagementObjectCollection _Objects = null;
            string _deviceName = string.Empty;

            // ManagementObjectSearcher을 성공할 때까지 search
            while (_Objects == null)
            {
                _Searcher = new ManagementObjectSearcher(
                    @"root\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");

                try
                {
                    _Objects = _Searcher.Get();
                }
                catch (Exception)
                {
                    _Objects = null;
                    _Searcher.Dispose();
                    Thread.Sleep(100);
                }
            }

            foreach (ManagementObject _obj in _Objects)
            {
                try
                {
                    _deviceName = _obj["Name"].ToString();
                }
                catch
                {
                    continue;
                }

                // Example: "Communications Port (COM1)" passes the filter; a device named "COM1"
                // with no parenthesis does not.
                if (_deviceName.LastIndexOf("(COM") >= 0 && !_serialPorts.Contains(_deviceName))
                {
                    _serialPorts.Add(_deviceName);

                    ATrace.WriteLine(TAG, DEBUG, "$$$ ADD SERIAL PORT : {0}", _deviceName);
                }
            }
            _Objects.Dispose();
            _Searcher.Dispose();

            // Called on the worker thread; UpdateSerialPort itself moves the work onto the UI
            // thread.
            UpdateSerialPort(_serialPorts);

            ATrace.WriteLine(TAG, INFO, "INFO. RefreshSerialPort()");
        }

        /// <summary>
        /// 포트 리스트 업데이트
        /// </summary>
        /// <param name="serialPorts"></param>
        private void UpdateSerialPort(List<string> serialPorts)
        {
            // True when called from RefreshSerialPort on a thread-pool thread, false when called
            // back through Invoke.
            if (InvokeRequired)
            {
                // Invoke is synchronous: the worker waits until the UI thread has replaced the
                // list. A dialog closed meanwhile has no list to replace, and the result is
                // dropped.
                try
                {
                    // The call runs UpdateSerialPort again on the UI thread, where InvokeRequired
                    // is false, so that second call goes on to replace the items.
                    Invoke(m_fnUpdateSerialPort, serialPorts);
                }
                catch (InvalidOperationException)
                {
                }
                return;
            }

            // The port picked before stays picked while it is still in the list.
            object _selected = cbPortName.SelectedItem;
            cbPortName.Items.Clear();
            cbPortName.Items.AddRange(serialPorts.ToArray());
            // Example: "USB Serial Port (COM3)" was selected and the device was then removed. The
            // new list lacks it, so nothing is selected, cbPortName.Text becomes empty and OK
            // would save an empty PortName.
            cbPortName.SelectedItem = _selected;

            ATrace.WriteLine(TAG, INFO, "INFO. UpdateSerialPort()");
        }

        /// <summary>
        /// Windows Message 이벤트 핸들러
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Checked before base.WndProc runs, so the scan is queued before the form's own
            // handling of the message.
            if (m.Msg == WM_DEVICECHANGE)
            {
                Int32 _wParam = m.WParam.ToInt32();

                if (_wParam == DBT_DEVICEARRIVAL || _wParam == DBT_DEVICEREMOVECOMPLETE)
                {
                    // lParam points to a DEV_BROADCAST_HDR for these two events. Offset 4 skips
                    // dbch_size to read dbch_devicetype.
                    int _nDevType = Marshal.ReadInt32(m.LParam, 4);

                    // Other device types, such as volumes or device interfaces, reach this point
                    // too and are passed on without a scan.
                    if (_nDevType == DBT_DEVTYP_PORT)
                    {
                        // The WMI query runs off the UI thread. Each event queues its own scan, so
                        // the scan that finishes last sets the list.
                        ThreadPool.QueueUserWorkItem(m_fnRefreshSerialPort);

                        ATrace.WriteLine(TAG, INFO, "EVENT. WM_DEVICECHANGE");
                    }
                }
            }

            // Always passed on, so the form handles every message, including WM_DEVICECHANGE, as
            // usual.
            base.WndProc(ref m);
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// components is left null by InitializeComponent in this form, so only base.Dispose does
        /// any work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Sets the starting values that Load overwrites: serial method checked, grpNetwork
        /// disabled, default text in txtAddr and txtPassword. It also sets numPort's Maximum to
        /// 65535, with the Minimum left at its default of 0.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpMethod = new System.Windows.Forms.GroupBox();
            this.rdMethodNetwork = new System.Windows.Forms.RadioButton();
            this.rdMethodSerialPort = new System.Windows.Forms.RadioButton();
            this.grpSerialPort = new System.Windows.Forms.GroupBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.cbPortName = new System.Windows.Forms.ComboBox();
            this.lblPortName = new System.Windows.Forms.Label();
            this.grpNetwork = new System.Windows.Forms.GroupBox();
            this.chkAutoReconnect = new System.Windows.Forms.CheckBox();
            this.numPort = new System.Windows.Forms.NumericUpDown();
            this.lblPort = new System.Windows.Forms.Label();
            this.chkKeyboard = new System.Windows.Forms.CheckBox();
            this.btnScan = new System.Windows.Forms.Button();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtAddr = new System.Windows.Forms.TextBox();
            this.lblAddr = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpLog = new System.Windows.Forms.GroupBox();
            this.btnSaveFile = new System.Windows.Forms.Button();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.grpPDA = new System.Windows.Forms.GroupBox();
            this.txtLocalPath = new System.Windows.Forms.TextBox();
            this.btnLocalPath = new System.Windows.Forms.Button();
            this.lblLocalPath = new System.Windows.Forms.Label();
            this.txtRemotePath = new System.Windows.Forms.TextBox();
            this.lblRemotePath = new System.Windows.Forms.Label();
            this.grpMethod.SuspendLayout();
            this.grpSerialPort.SuspendLayout();
            this.grpNetwork.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
            this.grpLog.SuspendLayout();
            this.grpPDA.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpMethod
            // 
            this.grpMethod.Controls.Add(this.rdMethodNetwork);
            this.grpMethod.Controls.Add(this.rdMethodSerialPort);
            this.grpMethod.Location = new System.Drawing.Point(12, 12);
            this.grpMethod.Name = "grpMethod";
            this.grpMethod.Size = new System.Drawing.Size(420, 50);
            this.grpMethod.TabIndex = 0;
            this.grpMethod.TabStop = false;
            this.grpMethod.Text = "접속 방법";
            // 
            // rdMethodNetwork
            // 
            this.rdMethodNetwork.AutoSize = true;
            this.rdMethodNetwork.Location = new System.Drawing.Point(114, 20);
            this.rdMethodNetwork.Name = "rdMethodNetwork";
            this.rdMethodNetwork.Size = new System.Drawing.Size(114, 16);
            this.rdMethodNetwork.TabIndex = 1;
            this.rdMethodNetwork.Text = "무선네트워크(&N)";
            this.rdMethodNetwork.UseVisualStyleBackColor = true;
            this.rdMethodNetwork.CheckedChanged += new System.EventHandler(this.rdMethod_CheckedChanged);
            // 
            // rdMethodSerialPort
            // 
            this.rdMethodSerialPort.AutoSize = true;
            this.rdMethodSerialPort.Checked = true;
            this.rdMethodSerialPort.Location = new System.Drawing.Point(6, 20);
            this.rdMethodSerialPort.Name = "rdMethodSerialPort";
            this.rdMethodSerialPort.Size = new System.Drawing.Size(102, 16);
            this.rdMethodSerialPort.TabIndex = 0;
            this.rdMethodSerialPort.TabStop = true;
            this.rdMethodSerialPort.Text = "시리얼포트(&C)";
            this.rdMethodSerialPort.UseVisualStyleBackColor = true;
            this.rdMethodSerialPort.CheckedChanged += new System.EventHandler(this.rdMethod_CheckedChanged);
            // 
            // grpSerialPort
            // 
            this.grpSerialPort.Controls.Add(this.btnRefresh);
            this.grpSerialPort.Controls.Add(this.cbPortName);
            this.grpSerialPort.Controls.Add(this.lblPortName);
            this.grpSerialPort.Location = new System.Drawing.Point(12, 68);
            this.grpSerialPort.Name = "grpSerialPort";
            this.grpSerialPort.Size = new System.Drawing.Size(420, 54);
            this.grpSerialPort.TabIndex = 1;
            this.grpSerialPort.TabStop = false;
            this.grpSerialPort.Text = "시리얼포트 설정";
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(344, 18);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(70, 23);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.Text = "재검색(&R)";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // cbPortName
            // 
            this.cbPortName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPortName.FormattingEnabled = true;
            this.cbPortName.Location = new System.Drawing.Point(95, 20);
            this.cbPortName.Name = "cbPortName";
            this.cbPortName.Size = new System.Drawing.Size(243, 20);
            this.cbPortName.TabIndex = 1;
            // 
            // lblPortName
            // 
            this.lblPortName.AutoSize = true;
            this.lblPortName.Location = new System.Drawing.Point(6, 23);
            this.lblPortName.Name = "lblPortName";
            this.lblPortName.Size = new System.Drawing.Size(83, 12);
            this.lblPortName.TabIndex = 0;
            this.lblPortName.Text = "포트이름(&P) : ";
            // 
            // grpNetwork
            // 
            this.grpNetwork.Controls.Add(this.chkAutoReconnect);
            this.grpNetwork.Controls.Add(this.numPort);
            this.grpNetwork.Controls.Add(this.lblPort);
            this.grpNetwork.Controls.Add(this.chkKeyboard);
            this.grpNetwork.Controls.Add(this.btnScan);
            this.grpNetwork.Controls.Add(this.txtPassword);
            this.grpNetwork.Controls.Add(this.lblPassword);
            this.grpNetwork.Controls.Add(this.txtAddr);
            this.grpNetwork.Controls.Add(this.lblAddr);
            this.grpNetwork.Enabled = false;
            this.grpNetwork.Location = new System.Drawing.Point(12, 128);
            this.grpNetwork.Name = "grpNetwork";
            this.grpNetwork.Size = new System.Drawing.Size(420, 123);
            this.grpNetwork.TabIndex = 2;
            this.grpNetwork.TabStop = false;
            this.grpNetwork.Text = "무선 네트워크 설정";
            // 
            // chkAutoReconnect
            // 
            this.chkAutoReconnect.AutoSize = true;
            this.chkAutoReconnect.Location = new System.Drawing.Point(6, 98);
            this.chkAutoReconnect.Name = "chkAutoReconnect";
            this.chkAutoReconnect.Size = new System.Drawing.Size(107, 16);
            this.chkAutoReconnect.TabIndex = 8;
            this.chkAutoReconnect.Text = "자동 재접속(&N)";
            this.chkAutoReconnect.UseVisualStyleBackColor = true;
            // 
            // numPort
            // 
            this.numPort.Location = new System.Drawing.Point(256, 23);
            this.numPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numPort.Name = "numPort";
            this.numPort.Size = new System.Drawing.Size(67, 21);
            this.numPort.TabIndex = 3;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(180, 25);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(70, 12);
            this.lblPort.TabIndex = 2;
            this.lblPort.Text = "IP포트(&P) : ";
            // 
            // chkKeyboard
            // 
            this.chkKeyboard.AutoSize = true;
            this.chkKeyboard.Location = new System.Drawing.Point(6, 76);
            this.chkKeyboard.Name = "chkKeyboard";
            this.chkKeyboard.Size = new System.Drawing.Size(222, 16);
            this.chkKeyboard.TabIndex = 7;
            this.chkKeyboard.Text = "키보드 에뮬레이터로 데이터 전송(&K)";
            this.chkKeyboard.UseVisualStyleBackColor = true;
            // 
            // btnScan
            // 
            this.btnScan.Location = new System.Drawing.Point(329, 20);
            this.btnScan.Name = "btnScan";
            this.btnScan.Size = new System.Drawing.Size(85, 23);
            this.btnScan.TabIndex = 4;
            this.btnScan.Text = "장비 검색(&S)";
            this.btnScan.UseVisualStyleBackColor = true;
            this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(95, 49);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '•';
            this.txtPassword.Size = new System.Drawing.Size(79, 21);
            this.txtPassword.TabIndex = 6;
            this.txtPassword.Text = "1234";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(6, 52);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(83, 12);
            this.lblPassword.TabIndex = 5;
            this.lblPassword.Text = "인증번호(&A) : ";
            // 
            // txtAddr
            // 
            this.txtAddr.Location = new System.Drawing.Point(82, 22);
            this.txtAddr.Name = "txtAddr";
            this.txtAddr.Size = new System.Drawing.Size(92, 21);
            this.txtAddr.TabIndex = 1;
            this.txtAddr.Text = "000.000.000.000";
            // 
            // lblAddr
            // 
            this.lblAddr.AutoSize = true;
            this.lblAddr.Location = new System.Drawing.Point(6, 25);
            this.lblAddr.Name = "lblAddr";
            this.lblAddr.Size = new System.Drawing.Size(70, 12);
            this.lblAddr.TabIndex = 0;
            this.lblAddr.Text = "IP주소(&A) : ";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(144, 432);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "확인";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(225, 432);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "취소";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // grpLog
            // 
            this.grpLog.Controls.Add(this.btnSaveFile);
            this.grpLog.Controls.Add(this.txtFileName);
            this.grpLog.Location = new System.Drawing.Point(12, 372);
            this.grpLog.Name = "grpLog";
            this.grpLog.Size = new System.Drawing.Size(420, 54);
            this.grpLog.TabIndex = 4;
            this.grpLog.TabStop = false;
            this.grpLog.Text = "데이터 저장";
            // 
            // btnSaveFile
            // 
            this.btnSaveFile.Location = new System.Drawing.Point(379, 18);
            this.btnSaveFile.Name = "btnSaveFile";
            this.btnSaveFile.Size = new System.Drawing.Size(35, 23);
            this.btnSaveFile.TabIndex = 1;
            this.btnSaveFile.Text = "&...";
            this.btnSaveFile.UseVisualStyleBackColor = true;
            this.btnSaveFile.Click += new System.EventHandler(this.btnSaveFile_Click);
            // 
            // txtFileName
            // 
            this.txtFileName.BackColor = System.Drawing.SystemColors.Window;
            this.txtFileName.Location = new System.Drawing.Point(8, 20);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.ReadOnly = true;
            this.txtFileName.Size = new System.Drawing.Size(365, 21);
            this.txtFileName.TabIndex = 0;
            // 
            // grpPDA
            // 
            this.grpPDA.Controls.Add(this.lblRemotePath);
            this.grpPDA.Controls.Add(this.lblLocalPath);
            this.grpPDA.Controls.Add(this.btnLocalPath);
            this.grpPDA.Controls.Add(this.txtRemotePath);
            this.grpPDA.Controls.Add(this.txtLocalPath);
            this.grpPDA.Location = new System.Drawing.Point(12, 257);
            this.grpPDA.Name = "grpPDA";
            this.grpPDA.Size = new System.Drawing.Size(420, 109);
            this.grpPDA.TabIndex = 3;
            this.grpPDA.TabStop = false;
            this.grpPDA.Text = "PDA 설정";
            // 
            // txtLocalPath
            // 
            this.txtLocalPath.BackColor = System.Drawing.SystemColors.Window;
            this.txtLocalPath.Location = new System.Drawing.Point(8, 75);
            this.txtLocalPath.Name = "txtLocalPath";
            this.txtLocalPath.ReadOnly = true;
            this.txtLocalPath.Size = new System.Drawing.Size(365, 21);
            this.txtLocalPath.TabIndex = 3;
            // 
            // btnLocalPath
            // 
            this.btnLocalPath.Location = new System.Drawing.Point(379, 73);
            this.btnLocalPath.Name = "btnLocalPath";
            this.btnLocalPath.Size = new System.Drawing.Size(35, 23);
            this.btnLocalPath.TabIndex = 4;
            this.btnLocalPath.Text = "&...";
            this.btnLocalPath.UseVisualStyleBackColor = true;
            this.btnLocalPath.Click += new System.EventHandler(this.btnLocalPath_Click);
            // 
            // lblLocalPath
            // 
            this.lblLocalPath.AutoSize = true;
            this.lblLocalPath.Location = new System.Drawing.Point(6, 58);
            this.lblLocalPath.Name = "lblLocalPath";
            this.lblLocalPath.Size = new System.Drawing.Size(137, 12);
            this.lblLocalPath.TabIndex = 2;
            this.lblLocalPath.Text = "PDA 파일이 복사될 경로";
            // 
            // txtRemotePath
            // 
            this.txtRemotePath.BackColor = System.Drawing.SystemColors.Window;
            this.txtRemotePath.Location = new System.Drawing.Point(8, 34);
            this.txtRemotePath.Name = "txtRemotePath";
            this.txtRemotePath.ReadOnly = true;
            this.txtRemotePath.Size = new System.Drawing.Size(406, 21);
            this.txtRemotePath.TabIndex = 1;
            // 
            // lblRemotePath
            // 
            this.lblRemotePath.AutoSize = true;
            this.lblRemotePath.Location = new System.Drawing.Point(6, 17);
            this.lblRemotePath.Name = "lblRemotePath";
            this.lblRemotePath.Size = new System.Drawing.Size(113, 12);
            this.lblRemotePath.TabIndex = 0;
            this.lblRemotePath.Text = "PDA 파일 대상 경로";
            // 
            // OptionDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(444, 467);
            this.Controls.Add(this.grpPDA);
            this.Controls.Add(this.grpLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.grpNetwork);
            this.Controls.Add(this.grpSerialPort);
            this.Controls.Add(this.grpMethod);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "설정";
            this.Load += new System.EventHandler(this.OptionDialog_Load);
            this.grpMethod.ResumeLayout(false);
            this.grpMethod.PerformLayout();
            this.grpSerialPort.ResumeLayout(false);
            this.grpSerialPort.PerformLayout();
            this.grpNetwork.ResumeLayout(false);
            this.grpNetwork.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
            this.grpLog.ResumeLayout(false);
            this.grpLog.PerformLayout();
            this.grpPDA.ResumeLayout(false);
            this.grpPDA.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Control fields assigned in InitializeComponent and read by the Load, OK and port-list
        /// methods.
        /// </summary>
        private System.Windows.Forms.GroupBox grpMethod;
        private System.Windows.Forms.RadioButton rdMethodNetwork;
        private System.Windows.Forms.RadioButton rdMethodSerialPort;
        private System.Windows.Forms.GroupBox grpSerialPort;
        /// <summary>
        /// Holds plain strings: full device names such as "USB Serial Port (COM3)".
        /// </summary>
        private System.Windows.Forms.ComboBox cbPortName;
        private System.Windows.Forms.Label lblPortName;
        private System.Windows.Forms.GroupBox grpNetwork;
        private System.Windows.Forms.Button btnScan;
        private System.Windows.Forms.TextBox txtAddr;
        private System.Windows.Forms.Label lblAddr;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.CheckBox chkKeyboard;
        /// <summary>
        /// Limited to 0 through 65535, so the (int) cast in btnOK_Click always fits.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numPort;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.GroupBox grpLog;
        private System.Windows.Forms.Button btnSaveFile;
        /// <summary>
        /// Shown and saved as GlobalData.Path. It holds a folder chosen in btnSaveFile_Click.
        /// </summary>
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.CheckBox chkAutoReconnect;
        private System.Windows.Forms.GroupBox grpPDA;
        private System.Windows.Forms.Button btnLocalPath;
        private System.Windows.Forms.TextBox txtLocalPath;
        private System.Windows.Forms.Label lblLocalPath;
        private System.Windows.Forms.Label lblRemotePath;
        private System.Windows.Forms.TextBox txtRemotePath;
        #endregion

        #endregion
    }
}
