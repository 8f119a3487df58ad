namespace EvdaRio {

    partial class MainFrame {

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip mnuPopup;
        private System.Windows.Forms.ToolStripMenuItem mnuConnect;
        private System.Windows.Forms.ToolStripMenuItem mnuOption;
        private System.Windows.Forms.ToolStripMenuItem mnuShowLog;
        private System.Windows.Forms.ToolStripMenuItem mnuAbout;
        private System.Windows.Forms.ToolStripMenuItem mnuExit;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripSeparator mnuSep1;
            System.Windows.Forms.ToolStripSeparator mnuSep2;
            System.Windows.Forms.ToolStripSeparator mnuSep3;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrame));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.mnuPopup = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuConnect = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuOption = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuShowLog = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            mnuSep1 = new System.Windows.Forms.ToolStripSeparator();
            mnuSep2 = new System.Windows.Forms.ToolStripSeparator();
            mnuSep3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPopup.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuSep1
            // 
            mnuSep1.Name = "mnuSep1";
            mnuSep1.Size = new System.Drawing.Size(228, 6);
            // 
            // mnuSep2
            // 
            mnuSep2.Name = "mnuSep2";
            mnuSep2.Size = new System.Drawing.Size(228, 6);
            // 
            // mnuSep3
            // 
            mnuSep3.Name = "mnuSep3";
            mnuSep3.Size = new System.Drawing.Size(228, 6);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.mnuPopup;
            this.notifyIcon.Text = "ScanPro Agent";
            this.notifyIcon.Visible = true;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // mnuPopup
            // 
            this.mnuPopup.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuConnect,
            mnuSep1,
            this.mnuOption,
            this.mnuShowLog,
            mnuSep2,
            this.mnuAbout,
            mnuSep3,
            this.mnuExit});
            this.mnuPopup.Name = "mnuPopup";
            this.mnuPopup.Size = new System.Drawing.Size(232, 132);
            // 
            // mnuConnect
            // 
            this.mnuConnect.Name = "mnuConnect";
            this.mnuConnect.Size = new System.Drawing.Size(231, 22);
            this.mnuConnect.Text = "연결(&C)";
            this.mnuConnect.Click += new System.EventHandler(this.mnuConnect_Click);
            // 
            // mnuOption
            // 
            this.mnuOption.Name = "mnuOption";
            this.mnuOption.Size = new System.Drawing.Size(231, 22);
            this.mnuOption.Text = "설정(&O)";
            this.mnuOption.Click += new System.EventHandler(this.mnuOption_Click);
            // 
            // mnuShowLog
            // 
            this.mnuShowLog.Name = "mnuShowLog";
            this.mnuShowLog.Size = new System.Drawing.Size(231, 22);
            this.mnuShowLog.Text = "로그 보기(&L)";
            this.mnuShowLog.Click += new System.EventHandler(this.mnuShowLog_Click);
            // 
            // mnuAbout
            // 
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Size = new System.Drawing.Size(231, 22);
            this.mnuAbout.Text = "ScanPro Agent에 대하여...(&A)";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new System.Drawing.Size(231, 22);
            this.mnuExit.Text = "종료(&X)";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // MainFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainFrame";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "ScanPro Agent";
            this.TransparencyKey = System.Drawing.Color.FromArgb(224, 224, 224);
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.MainFrame_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFrame_FormClosing);
            this.mnuPopup.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
