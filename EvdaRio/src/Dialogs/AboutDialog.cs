/*
 * A fixed dialog that shows a product name and the version of the running assembly. The OK button
 * is both the accept button and the cancel button, so Enter, Esc and a click all close it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using EvdaRioLib.Util;
using EvdaRioLib.Diagnostics;

namespace EvdaRio.Dialogs
{
    /// <summary>
    /// Shows the product name and the version of the running program.
    /// </summary>
    public class AboutDialog : Form
    {
        private const string TAG = "AboutDialog";
        private const int INFO = 2;

        public AboutDialog()
        {
            InitializeComponent();

            // This has to come after InitializeComponent, which creates lblVersion.
            lblVersion.Text = string.Format("버전 {0}", AssemUtil.GetVersion(Assembly.GetExecutingAssembly()));

            ATrace.WriteLine(TAG, INFO, "INFO. $AboutDialog()");
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Button btnOK;

        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(24, 20);
            this.lblName.Name = "lblName";
            this.lblName.TabIndex = 0;
            this.lblName.Text = "ScanPro Agent";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(24, 44);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(98, 76);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "확인";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // AboutDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(270, 111);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ScanPro Agent에 대하여";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
