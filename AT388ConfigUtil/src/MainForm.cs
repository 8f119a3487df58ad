/*
 * Connects to an AT388 device over a serial port through AT388Lib, then reads and writes its IP
 * settings and writes its Wi-Fi settings. The m_Lib field is the one piece of shared state:
 * btnConnect_Click creates it, Disconnect closes it and sets it to null, and UpdateControls
 * enables either the port box or the setting buttons depending on whether it is null. The setting
 * handlers call m_Lib without a null check, so they depend on UpdateControls keeping their buttons
 * disabled while disconnected. Each action ends in a message box, and closing the form
 * disconnects.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

using EvdaRioLib.Diagnostics;

namespace AT388ConfigUtil
{
    /// <summary>
    /// AT388 설정 윈도우: 시리얼 포트로 장치에 연결하여 IP 및 Wi-Fi 설정을 읽고 쓴다.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Tag that every trace line written by this form starts with.
        /// </summary>
        private const string TAG = "MainForm";

        #region Constant Values

        /// <summary>
        /// Level passed to each ATrace.WriteLine call in this form.
        /// </summary>
        private const int INFO = 2;

        /// <summary>
        /// Used both as the window title, set in InitializeComponent, and as the caption of every
        /// result message box.
        /// </summary>
        private const string CAPTION = "AT388 설정";

        #endregion

        #region Private Variables

        /// <summary>
        /// Non-null only while connected; the setting buttons follow it in UpdateControls.
        /// </summary>
        private AT388Lib m_Lib;

        #endregion

        #region Init & Close

        public MainForm()
        {
            InitializeComponent();

            // The form starts disconnected, so the UpdateControls call in MainForm_Load disables
            // the setting buttons.
            m_Lib = null;

            ATrace.WriteLine(TAG, INFO, "INFO. $MainForm()");
        }

        #endregion

        #region Form Events

        private void MainForm_Load(object sender, EventArgs e)
        {
            // 시리얼 포트 목록; the box stays editable for a port that is not listed.
            cbPort.Items.AddRange(SerialPort.GetPortNames());
            // A port is preselected only if at least one exists; with none, the box stays empty
            // for a typed name.
            if (cbPort.Items.Count > 0)
            {
                cbPort.SelectedIndex = 0;
            }
            // Runs before any connection, so only the port box and the connect button are usable
            // at first.
            UpdateControls();

            ATrace.WriteLine(TAG, INFO, "INFO. MainForm_Load()");
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Does nothing when no connection is open, because Disconnect checks m_Lib for null.
            Disconnect();

            ATrace.WriteLine(TAG, INFO, "INFO. MainForm_FormClosing()");
        }

        #endregion

        #region Control Events

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // The button toggles: while connected, a click disconnects and returns without trying
            // to connect again.
            if (m_Lib != null)
            {
                Disconnect();
                UpdateControls();
                return;
            }

            bool result = false;
            // m_Lib is assigned before Connect so that a failed attempt can still be closed by
            // Disconnect below.
            m_Lib = new AT388Lib();
            Cursor = Cursors.WaitCursor;
            try
            {
                result = m_Lib.Connect(cbPort.Text);
            }
            catch (Exception ex)
            {
                // Connect throws when the version query cannot be written after the port opened.
                ATrace.ErrorLine(TAG, ex, "ERROR. btnConnect_Click([{0}]) - Failed to query version", cbPort.Text);
            }
            // Restored after the try/catch, so the cursor resets whether Connect returned or
            // threw.
            Cursor = Cursors.Default;

            // result is false both on a false return and after an exception; Disconnect then
            // closes the half-opened library and nulls m_Lib, so UpdateControls shows the
            // disconnected state.
            if (!result)
            {
                Disconnect();
            }
            UpdateControls();
            ATrace.WriteLine(TAG, INFO, "INFO. btnConnect_Click([{0}]) - {1}", cbPort.Text, result);

            if (result)
                ShowResult(true, string.Format("{0} 포트에 연결되었습니다.", cbPort.Text));
            else
                ShowResult(false, string.Format("{0} 포트에 연결하지 못했습니다.", cbPort.Text));
        }

        /// <summary>
        /// The current box texts are passed in as ref values, and the boxes change only when
        /// GetIPInfo returns true, so a failed read leaves the user's text as it was.
        /// </summary>
        private void btnIPRead_Click(object sender, EventArgs e)
        {
            string addr = txtAddr.Text;
            string mask = txtMask.Text;
            string gateway = txtGateway.Text;

            if (m_Lib.GetIPInfo(ref addr, ref mask, ref gateway))
            {
                txtAddr.Text = addr;
                txtMask.Text = mask;
                txtGateway.Text = gateway;
                ShowResult(true, "IP 설정을 읽었습니다.");
            }
            else
            {
                ShowResult(false, "IP 설정을 읽지 못했습니다.");
            }
        }

        private void btnIPWrite_Click(object sender, EventArgs e)
        {
            // IP values are trimmed before sending; the SSID and password below are sent as typed,
            // spaces included.
            if (m_Lib.SetIPInfo(txtAddr.Text.Trim(), txtMask.Text.Trim(), txtGateway.Text.Trim()))
                ShowResult(true, "IP 설정을 저장했습니다.");
            else
                ShowResult(false, "IP 설정을 저장하지 못했습니다.");
        }

        private void btnWifiWrite_Click(object sender, EventArgs e)
        {
            if (m_Lib.SetWifiInfo(txtSsid.Text, txtPassword.Text))
                ShowResult(true, "Wi-Fi 설정을 저장했습니다.");
            else
                ShowResult(false, "Wi-Fi 설정을 저장하지 못했습니다.");
        }

        #endregion

        #region Private Methods

        private void Disconnect()
        {
            // A second call while disconnected does nothing, because m_Lib is already null.
            if (m_Lib != null)
            {
                m_Lib.Close();
                m_Lib = null;
            }
        }

        private void UpdateControls()
        {
            bool connected = (m_Lib != null);

            // The port cannot be changed while connected; the button label switches between the
            // disconnect (&D) and connect (&C) texts.
            cbPort.Enabled = !connected;
            btnConnect.Text = connected ? "연결종료(&D)" : "연결(&C)";
            btnIPRead.Enabled = btnIPWrite.Enabled = btnWifiWrite.Enabled = connected;
        }

        private void ShowResult(bool success, string msg)
        {
            // A success gets the information icon, and a failure gets the error icon.
            MessageBox.Show(msg, CAPTION, MessageBoxButtons.OK,
                success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        #endregion

        #region Override Methods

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

        private void InitializeComponent()
        {
            this.lblPort = new System.Windows.Forms.Label();
            this.cbPort = new System.Windows.Forms.ComboBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.grpIP = new System.Windows.Forms.GroupBox();
            this.lblAddr = new System.Windows.Forms.Label();
            this.txtAddr = new System.Windows.Forms.TextBox();
            this.lblMask = new System.Windows.Forms.Label();
            this.txtMask = new System.Windows.Forms.TextBox();
            this.lblGateway = new System.Windows.Forms.Label();
            this.txtGateway = new System.Windows.Forms.TextBox();
            this.btnIPRead = new System.Windows.Forms.Button();
            this.btnIPWrite = new System.Windows.Forms.Button();
            this.grpWifi = new System.Windows.Forms.GroupBox();
            this.lblSsid = new System.Windows.Forms.Label();
            this.txtSsid = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnWifiWrite = new System.Windows.Forms.Button();
            this.grpIP.SuspendLayout();
            this.grpWifi.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(12, 16);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(41, 12);
            this.lblPort.TabIndex = 0;
            this.lblPort.Text = "포트(&P)";
            // 
            // cbPort
            // 
            this.cbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.cbPort.Location = new System.Drawing.Point(112, 12);
            this.cbPort.Name = "cbPort";
            this.cbPort.Size = new System.Drawing.Size(119, 20);
            this.cbPort.TabIndex = 1;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(237, 10);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(75, 23);
            this.btnConnect.TabIndex = 2;
            this.btnConnect.Text = "연결(&C)";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // grpIP
            // 
            this.grpIP.Controls.Add(this.lblAddr);
            this.grpIP.Controls.Add(this.txtAddr);
            this.grpIP.Controls.Add(this.lblMask);
            this.grpIP.Controls.Add(this.txtMask);
            this.grpIP.Controls.Add(this.lblGateway);
            this.grpIP.Controls.Add(this.txtGateway);
            this.grpIP.Controls.Add(this.btnIPRead);
            this.grpIP.Controls.Add(this.btnIPWrite);
            this.grpIP.Location = new System.Drawing.Point(12, 44);
            this.grpIP.Name = "grpIP";
            this.grpIP.Size = new System.Drawing.Size(300, 134);
            this.grpIP.TabIndex = 3;
            this.grpIP.TabStop = false;
            this.grpIP.Text = "IP 설정";
            // 
            // lblAddr
            // 
            this.lblAddr.AutoSize = true;
            this.lblAddr.Location = new System.Drawing.Point(10, 24);
            this.lblAddr.Name = "lblAddr";
            this.lblAddr.Size = new System.Drawing.Size(45, 12);
            this.lblAddr.TabIndex = 0;
            this.lblAddr.Text = "IP 주소";
            // 
            // txtAddr
            // 
            this.txtAddr.Location = new System.Drawing.Point(100, 21);
            this.txtAddr.Name = "txtAddr";
            this.txtAddr.Size = new System.Drawing.Size(190, 21);
            this.txtAddr.TabIndex = 1;
            // 
            // lblMask
            // 
            this.lblMask.AutoSize = true;
            this.lblMask.Location = new System.Drawing.Point(10, 51);
            this.lblMask.Name = "lblMask";
            this.lblMask.Size = new System.Drawing.Size(81, 12);
            this.lblMask.TabIndex = 2;
            this.lblMask.Text = "서브넷 마스크";
            // 
            // txtMask
            // 
            this.txtMask.Location = new System.Drawing.Point(100, 48);
            this.txtMask.Name = "txtMask";
            this.txtMask.Size = new System.Drawing.Size(190, 21);
            this.txtMask.TabIndex = 3;
            // 
            // lblGateway
            // 
            this.lblGateway.AutoSize = true;
            this.lblGateway.Location = new System.Drawing.Point(10, 78);
            this.lblGateway.Name = "lblGateway";
            this.lblGateway.Size = new System.Drawing.Size(69, 12);
            this.lblGateway.TabIndex = 4;
            this.lblGateway.Text = "게이트웨이";
            // 
            // txtGateway
            // 
            this.txtGateway.Location = new System.Drawing.Point(100, 75);
            this.txtGateway.Name = "txtGateway";
            this.txtGateway.Size = new System.Drawing.Size(190, 21);
            this.txtGateway.TabIndex = 5;
            // 
            // btnIPRead
            // 
            this.btnIPRead.Location = new System.Drawing.Point(134, 103);
            this.btnIPRead.Name = "btnIPRead";
            this.btnIPRead.Size = new System.Drawing.Size(75, 23);
            this.btnIPRead.TabIndex = 6;
            this.btnIPRead.Text = "읽기(&R)";
            this.btnIPRead.UseVisualStyleBackColor = true;
            this.btnIPRead.Click += new System.EventHandler(this.btnIPRead_Click);
            // 
            // btnIPWrite
            // 
            this.btnIPWrite.Location = new System.Drawing.Point(215, 103);
            this.btnIPWrite.Name = "btnIPWrite";
            this.btnIPWrite.Size = new System.Drawing.Size(75, 23);
            this.btnIPWrite.TabIndex = 7;
            this.btnIPWrite.Text = "쓰기(&W)";
            this.btnIPWrite.UseVisualStyleBackColor = true;
            this.btnIPWrite.Click += new System.EventHandler(this.btnIPWrite_Click);
            // 
            // grpWifi
            // 
            this.grpWifi.Controls.Add(this.lblSsid);
            this.grpWifi.Controls.Add(this.txtSsid);
            this.grpWifi.Controls.Add(this.lblPassword);
            this.grpWifi.Controls.Add(this.txtPassword);
            this.grpWifi.Controls.Add(this.btnWifiWrite);
            this.grpWifi.Location = new System.Drawing.Point(12, 186);
            this.grpWifi.Name = "grpWifi";
            this.grpWifi.Size = new System.Drawing.Size(300, 107);
            this.grpWifi.TabIndex = 4;
            this.grpWifi.TabStop = false;
            this.grpWifi.Text = "Wi-Fi 설정";
            // 
            // lblSsid
            // 
            this.lblSsid.AutoSize = true;
            this.lblSsid.Location = new System.Drawing.Point(10, 24);
            this.lblSsid.Name = "lblSsid";
            this.lblSsid.Size = new System.Drawing.Size(33, 12);
            this.lblSsid.TabIndex = 0;
            this.lblSsid.Text = "SSID";
            // 
            // txtSsid
            // 
            this.txtSsid.Location = new System.Drawing.Point(100, 21);
            this.txtSsid.Name = "txtSsid";
            this.txtSsid.Size = new System.Drawing.Size(190, 21);
            this.txtSsid.TabIndex = 1;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(10, 51);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(53, 12);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "비밀번호";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(100, 48);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(190, 21);
            this.txtPassword.TabIndex = 3;
            // 
            // btnWifiWrite
            // 
            this.btnWifiWrite.Location = new System.Drawing.Point(215, 76);
            this.btnWifiWrite.Name = "btnWifiWrite";
            this.btnWifiWrite.Size = new System.Drawing.Size(75, 23);
            this.btnWifiWrite.TabIndex = 4;
            this.btnWifiWrite.Text = "쓰기(&I)";
            this.btnWifiWrite.UseVisualStyleBackColor = true;
            this.btnWifiWrite.Click += new System.EventHandler(this.btnWifiWrite_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 305);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.cbPort);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.grpIP);
            this.Controls.Add(this.grpWifi);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = global::AT388ConfigUtil.Properties.Resources.AT388ConfigUtil;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = CAPTION;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.grpIP.ResumeLayout(false);
            this.grpIP.PerformLayout();
            this.grpWifi.ResumeLayout(false);
            this.grpWifi.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.ComboBox cbPort;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.GroupBox grpIP;
        private System.Windows.Forms.Label lblAddr;
        private System.Windows.Forms.TextBox txtAddr;
        private System.Windows.Forms.Label lblMask;
        private System.Windows.Forms.TextBox txtMask;
        private System.Windows.Forms.Label lblGateway;
        private System.Windows.Forms.TextBox txtGateway;
        private System.Windows.Forms.Button btnIPRead;
        private System.Windows.Forms.Button btnIPWrite;
        private System.Windows.Forms.GroupBox grpWifi;
        private System.Windows.Forms.Label lblSsid;
        private System.Windows.Forms.TextBox txtSsid;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnWifiWrite;

        #endregion
    }
}
