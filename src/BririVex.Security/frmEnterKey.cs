/*
 * Dialog where the user types a licence machine key. OpenKey stores the typed key in the shared
 * Core settings and then runs the same key check that CheckLicenceKey and CheckRegisterKey use.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace BririVex.Security
{
    public class frmEnterKey : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtKey;
        private System.Windows.Forms.Button btnOK;

        public frmEnterKey(DateTime CurrentDate)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only when a key comes back and it is neither blocked nor expired; a null
        /// key counts as invalid.
        /// </summary>
        public bool CheckLicenceKey(bool ShowMessage)
        {
            ntSecurity.Key LicenceKey = Core.clsCheckKey.getKey();
            if (LicenceKey != null && !LicenceKey.IsBlocked && !LicenceKey.IsExpired)
                return true;
            if (ShowMessage)
                MessageBox.Show("Not valid Key", "Key Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        public bool CheckRegisterKey(bool ShowMessage, ref string SqlServerInstance)
        {
            // Reports the data source even when the key check fails, e.g. "Data
            // Source=localhost;..." yields "localhost".
            SqlServerInstance = new SqlConnectionStringBuilder(Core.clsSettings.ConnectionString).DataSource;
            return CheckLicenceKey(ShowMessage);
        }

        public bool OpenKey(bool ShowMessage)
        {
            txtKey.Text = Core.clsSettings.licenseMachineKey;
            // The box is pre-filled with the saved key; any result but OK returns false without
            // saving or checking.
            if (ShowDialog() != DialogResult.OK)
                return false;
            Core.clsSettings.licenseMachineKey = txtKey.Text;
            // The key is saved before it is checked, so a rejected key still persists in the
            // settings file.
            Core.clsSettings.SaveXml();
            return CheckLicenceKey(ShowMessage);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtKey
            // 
            this.txtKey.Location = new System.Drawing.Point(12, 12);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(776, 20);
            this.txtKey.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(713, 415);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            // 
            // frmEnterKey
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.txtKey);
            this.Controls.Add(this.btnOK);
            this.Name = "frmEnterKey";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
