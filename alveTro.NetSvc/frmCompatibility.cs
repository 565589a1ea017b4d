using System;
using System.Windows.Forms;

namespace alveTro.NetSvc
{
    /// <summary>
    /// Lists the installed browsers' versions and this library's version.
    /// </summary>
    public class frmCompatibility : Form
    {
        //Controls used in Form
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox lstVersions;
        private System.Windows.Forms.Button cmdClose;

        //Constructor function
        public frmCompatibility()
        {
            InitializeComponent();
        }

        //On Form.Load event
        private void frmCompatibility_Load(object sender, EventArgs e)
        {
            Config.BrowserVersion bv = new Config.BrowserVersion();
            bv.Firefox();
            bv.InternetExplorer();
            bv.Opera();

            lstVersions.Items.Add("Firefox: " + bv.VersionFirefox.Replace("-1", "<non-existant>"));
            lstVersions.Items.Add("Internet Explorer: " + bv.VersionInternetExplorer.Replace("-1", "<non-existant>"));
            lstVersions.Items.Add("Opera: " + bv.VersionOpera.Replace("-1", "<non-existant>"));
            lstVersions.Items.Add("alveTro.NetSvc: " + new Compatibility().Version);
        }

        //Actions for Close button
        private void cmdClose_Click(object sender, EventArgs e)
        {
            this.Close();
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
            this.lstVersions = new System.Windows.Forms.ListBox();
            this.cmdClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstVersions
            // 
            this.lstVersions.Location = new System.Drawing.Point(12, 12);
            this.lstVersions.Name = "lstVersions";
            this.lstVersions.Size = new System.Drawing.Size(290, 69);
            // 
            // cmdClose
            // 
            this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdClose.Location = new System.Drawing.Point(218, 90);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(84, 30);
            this.cmdClose.Text = "&Close";
            this.cmdClose.UseVisualStyleBackColor = true;
            this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
            // 
            // frmCompatibility
            // 
            this.AcceptButton = this.cmdClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdClose;
            this.ClientSize = new System.Drawing.Size(314, 132);
            this.Controls.Add(this.cmdClose);
            this.Controls.Add(this.lstVersions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmCompatibility";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Compatibility";
            this.Load += new System.EventHandler(this.frmCompatibility_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
