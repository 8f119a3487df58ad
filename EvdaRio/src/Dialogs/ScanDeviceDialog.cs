/*
 * A device search dialog that runs a ScanManager discovery and lists each reported device in a
 * virtual-mode ListView. The caller reads the chosen device's name, address, port and MAC from the
 * properties after the dialog returns OK. Load sizes the columns, creates the manager and enables
 * the controls. The button toggles between starting and stopping discovery. Discovery events are
 * moved onto the UI thread, duplicates are dropped, and each new device is appended. Double-click
 * or Enter copies the selected device and closes the dialog, and FormClosing closes the manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvdaRioLib;
using EvdaRioLib.Diagnostics;

namespace EvdaRio.Dialogs
{
    /// <summary>
    /// ScanPro 장치 검색 윈도우
    /// </summary>
    public class ScanDeviceDialog : Form
    {
        private const string TAG = "ScanDeviceDialog";
        private const int INFO = 2;

        //////////////////////        Members        //////////////////////

        ScanManager m_Manager;
        /// <summary>
        /// Backing store for the virtual list: its index is the ListView row index, and it is only
        /// ever appended to, so existing rows keep their positions.
        /// </summary>
        List<ScanDeviceItem> m_lstItems;

        /// <summary>
        /// Prebuilt rows for the range the ListView last asked to cache. m_nFirstItem is the list
        /// index of m_Cache[0]. Because m_lstItems only grows at the end, cached rows stay valid
        /// when devices are added.
        /// </summary>
        ListViewItem[] m_Cache;
        int m_nFirstItem;

        /// <summary>
        /// Kept as a field so the same delegate instance serves both to subscribe and to re-invoke
        /// the handler on the UI thread.
        /// </summary>
        EventHandler<ScanManager.ScanDeviceEventArgs> m_fnScanDevice;
        string m_strName;
        string m_strAddr;
        int m_nPort;
        string m_strMac;

        IContainer components = null;
        ListView lstDevices;
        Button btnAction;
        ColumnHeader colName;
        ColumnHeader colMac;
        ColumnHeader colAddr;

        //////////////////////        Constructors        //////////////////////

        public ScanDeviceDialog()
        {
            InitializeComponent();
            m_Manager = new ScanManager();
            m_fnScanDevice = ScanManager_ScanDevice;
            m_Manager.ScanDevice += m_fnScanDevice;
            m_lstItems = new List<ScanDeviceItem>();
            m_Cache = null;
            // With a null cache, -1 ensures the first row lookups fall through to building rows
            // directly.
            m_nFirstItem = -1;
            m_strName = string.Empty;
            m_strAddr = string.Empty;
            m_nPort = 0;
            m_strMac = string.Empty;

            ATrace.WriteLine(TAG, INFO, "INFO. $ScanDeviceDialog()");
        }

        //////////////////////        Properties        //////////////////////

        /// <summary>
        /// 선택된 장치의 이름
        /// </summary>
        public string DeviceName { get { return m_strName; } }

        /// <summary>
        /// 선택된 장치의 Address
        /// </summary>
        public string Address { get { return m_strAddr; } }

        /// <summary>
        /// 선택된 장치의 Port
        /// </summary>
        public int Port { get { return m_nPort; } }

        /// <summary>
        /// 선택된 장치의 MAC
        /// </summary>
        public string Mac { get { return m_strMac; } }

        //////////////////////        Event Handlers        //////////////////////

        private void ScanDeviceDialog_Load(object sender, EventArgs e)
        {
            // Splits the width left after reserving 15 pixels in a 40/30/30 ratio. For example, a
            // client width of 415 gives an area of 400, so the columns are 160, 120 and 120.
            double area = lstDevices.ClientSize.Width - 15.0;
            colName.Width = (int)Math.Round(area * 0.4);
            colMac.Width = (int)Math.Round(area * 0.3);
            colAddr.Width = (int)Math.Round(area * 0.3);

            // The list and button start disabled in the designer and are enabled only after the
            // manager is created. On failure the dialog closes without enabling them.
            if (!m_Manager.Create())
            {
                MessageBox.Show("장치 검색 기능을 초기화 하는데 실패하였습니다.", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ATrace.ErrorLine(TAG, "ERROR. ScanDeviceDialog_Load() - Failed to create scan device manager");
                this.Close();
                return;
            }

            lstDevices.Enabled = btnAction.Enabled = true;
            btnAction.Text = "검색(&S)";

            ATrace.WriteLine(TAG, INFO, "INFO. ScanDeviceDialog_Load()");
        }
        /// <summary>
        /// Closes the manager on every close path, whether by selection, by the window frame, or by
        /// a failed Load.
        /// </summary>
        private void ScanDeviceDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_Manager.Close();

            ATrace.WriteLine(TAG, INFO, "INFO. ScanDeviceDialog_FormClosing()");
        }

        private void btnAction_Click(object sender, EventArgs e)
        {
            // Both labels keep the &S mnemonic, so Alt+S toggles discovery in either state.
            if (m_Manager.IsDiscover)
            {
                m_Manager.Stop();
                btnAction.Text = "검색(&S)";
            }
            else
            {
                m_Manager.Start();
                btnAction.Text = "중지(&S)";
            }

            ATrace.WriteLine(TAG, INFO, "INFO. btnAction_Click()");
        }

        private void lstDevices_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // A hit requires first <= index < first + length. For example, with first 10 and
            // length 5, indexes 10 through 14 come from the cache. Anything else is built on
            // demand from m_lstItems.
            if ((m_Cache != null) && (e.ItemIndex >= m_nFirstItem) && (e.ItemIndex < (m_nFirstItem + m_Cache.Length)))
            {
                e.Item = m_Cache[e.ItemIndex - m_nFirstItem];
            }
            else
            {
                e.Item = new ListViewItem(new string[] { m_lstItems[e.ItemIndex].Name, m_lstItems[e.ItemIndex].Mac, m_lstItems[e.ItemIndex].Address });
            }
        }

        private void lstDevices_CacheVirtualItems(object sender, CacheVirtualItemsEventArgs e)
        {
            // Skips rebuilding when the requested range already lies within the current cache.
            if ((m_Cache != null) && (e.StartIndex >= m_nFirstItem) && (e.EndIndex <= (m_nFirstItem + m_Cache.Length)))
            {
                return;
            }

            m_nFirstItem = e.StartIndex;
            // EndIndex is inclusive, so a request for 3 through 7 builds 5 rows.
            int length = e.EndIndex - e.StartIndex + 1;
            m_Cache = new ListViewItem[length];

            for (int i = 0; i < length; i++)
            {
                m_Cache[i] = new ListViewItem(new string[] { m_lstItems[e.StartIndex + i].Name, m_lstItems[e.StartIndex + i].Mac, m_lstItems[e.StartIndex + i].Address });
            }
        }

        private void lstDevices_DoubleClick(object sender, EventArgs e)
        {
            // MultiSelect is off, so only the first selected index matters. The fields are set
            // before DialogResult so the properties are ready when the caller regains control.
            if (lstDevices.SelectedIndices.Count > 0)
            {
                int index = lstDevices.SelectedIndices[0];
                SetSelectDevItem(m_lstItems[index]);
                this.DialogResult = DialogResult.OK;
                this.Close();
                ATrace.WriteLine(TAG, INFO, "INFO. lstDevices_DoubleClick()");
            }
        }

        private void lstDevices_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter arrives as a carriage return character. It gives the same result as a
            // double-click.
            if (e.KeyChar == (char)Keys.Enter)
            {
                if (lstDevices.SelectedIndices.Count > 0)
                {
                    int index = lstDevices.SelectedIndices[0];
                    SetSelectDevItem(m_lstItems[index]);
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                    ATrace.WriteLine(TAG, INFO, "INFO. lstDevices_KeyPress()");
                }
            }
        }

        private void ScanManager_ScanDevice(object sender, ScanManager.ScanDeviceEventArgs e)
        {
            // Events raised off the UI thread are re-sent through Invoke, which blocks the caller
            // until this handler has run again on the UI thread. Only that pass touches the list.
            if (this.InvokeRequired)
            {
                this.Invoke(m_fnScanDevice, new object[] { sender, e });
            }
            else
            {
                ScanDeviceItem item = new ScanDeviceItem(e.Name, e.Address, e.Port, e.Mac);

                // Contains uses ScanDeviceItem.Equals, so a device reported again with identical
                // name, address, port and MAC is ignored. A change in any one field adds a new
                // row. Raising VirtualListSize makes the ListView request the new row.
                if (!m_lstItems.Contains(item))
                {
                    m_lstItems.Add(item);
                    lstDevices.VirtualListSize = m_lstItems.Count;
                }
            }
        }

        //////////////////////        Methods        //////////////////////

        private void SetSelectDevItem(ScanDeviceItem item)
        {
            // Stores the selection in the fields behind DeviceName, Address, Port and Mac.
            m_strName = item.Name;
            m_strAddr = item.Address;
            m_nPort = item.Port;
            m_strMac = item.Mac;
            ATrace.WriteLine(TAG, INFO, "INFO. SetSelectDevItem([{0}])", item.ToString());
        }

        //////////////////////        핵심부        //////////////////////

        protected override void Dispose(bool disposing)
        {
            // Disposes designer-created components when they exist, then lets the base form
            // release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstDevices = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colMac = new System.Windows.Forms.ColumnHeader();
            this.colAddr = new System.Windows.Forms.ColumnHeader();
            this.btnAction = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstDevices
            // 
            this.lstDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colMac,
            this.colAddr});
            this.lstDevices.Enabled = false;
            this.lstDevices.FullRowSelect = true;
            this.lstDevices.GridLines = true;
            this.lstDevices.Location = new System.Drawing.Point(12, 12);
            this.lstDevices.MultiSelect = false;
            this.lstDevices.Name = "lstDevices";
            this.lstDevices.Size = new System.Drawing.Size(420, 168);
            this.lstDevices.TabIndex = 0;
            this.lstDevices.UseCompatibleStateImageBehavior = false;
            this.lstDevices.View = System.Windows.Forms.View.Details;
            this.lstDevices.VirtualMode = true;
            this.lstDevices.DoubleClick += new System.EventHandler(this.lstDevices_DoubleClick);
            this.lstDevices.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.lstDevices_RetrieveVirtualItem);
            this.lstDevices.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lstDevices_KeyPress);
            this.lstDevices.CacheVirtualItems += new System.Windows.Forms.CacheVirtualItemsEventHandler(this.lstDevices_CacheVirtualItems);
            // 
            // colName
            // 
            this.colName.Text = "장비 이름";
            // 
            // colMac
            // 
            this.colMac.Text = "MAC주소";
            // 
            // colAddr
            // 
            this.colAddr.Text = "IP주소";
            // 
            // btnAction
            // 
            this.btnAction.Enabled = false;
            this.btnAction.Location = new System.Drawing.Point(185, 186);
            this.btnAction.Name = "btnAction";
            this.btnAction.Size = new System.Drawing.Size(75, 23);
            this.btnAction.TabIndex = 1;
            this.btnAction.Text = "검색(&S)";
            this.btnAction.UseVisualStyleBackColor = true;
            this.btnAction.Click += new System.EventHandler(this.btnAction_Click);
            // 
            // ScanDeviceDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(444, 221);
            this.Controls.Add(this.btnAction);
            this.Controls.Add(this.lstDevices);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScanDeviceDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ScanPro 네트워크 검색";
            this.Load += new System.EventHandler(this.ScanDeviceDialog_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScanDeviceDialog_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        //////////////////////        내부 클래스        //////////////////////

        public class ScanDeviceItem
        {
            /// <summary>
            /// Holds one discovered device. Instances are immutable after construction.
            /// </summary>
            private string m_strName;
            private string m_strAddr;
            private int m_nPort;
            private string m_strMac;

            public ScanDeviceItem()
            {
                // The parameterless form yields empty strings and port 0.
                m_strName = string.Empty;
                m_strAddr = string.Empty;
                m_nPort = 0;
                m_strMac = string.Empty;
            }

            public ScanDeviceItem(string name, string addr, int port, string mac)
            {
                m_strName = name;
                m_strAddr = addr;
                m_strMac = mac;
                m_nPort = port;
            }


            public string Name { get { return m_strName; } }
            public string Address { get { return m_strAddr; } }
            public int Port { get { return m_nPort; } }
            public string Mac { get { return m_strMac; } }

            public override bool Equals(object obj)
            {
                ScanDeviceItem item = (ScanDeviceItem)obj;
                // Equality is field-by-field over all four values. This is the rule the dialog
                // uses to drop duplicate discovery reports.
                return ((m_strName == item.Name) && (m_strAddr == item.Address) && (m_nPort == item.Port) && (m_strMac == item.Mac));
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override string ToString()
            {
                // Produces text such as "[name], [addr], 80, [mac]" for trace output.
                return string.Format("[{0}], [{1}], {2}, [{3}]", m_strName, m_strAddr, m_nPort, m_strMac);
            }
        }
    }
}
