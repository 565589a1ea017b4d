using System;
using System.Windows.Forms;

namespace alveTro.NetSvc
{
    /// <summary>
    /// Runs Config.Activate or Config.Release for every installed browser.
    /// </summary>
    public class frmSetup : Form
    {
        //Controls used in Form
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkSafeMode;
        private System.Windows.Forms.Button cmdActivate;
        private System.Windows.Forms.Button cmdRelease;
        private System.Windows.Forms.Label lblStatus;

        //Constructor function
        public frmSetup()
        {
            InitializeComponent();
        }

        //Actions for Activate button
        private void cmdActivate_Click(object sender, EventArgs e)
        {
            RunAction(new Config.Activate().All, "Browsers pointed at NetSvc");
        }

        //Actions for Release button
        private void cmdRelease_Click(object sender, EventArgs e)
        {
            RunAction(new Config.Release().All, "NetSvc taken out of the browsers");
        }

        //Runs Activate.All or Release.All in the chosen mode and says what was done
        private void RunAction(Action<bool> all, string done)
        {
            try
            {
                all(chkSafeMode.Checked);
                lblStatus.Text = done + (chkSafeMode.Checked ? " (safe mode: running browsers skipped)." : " (unsafe mode: running browsers closed).");
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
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
            this.label1 = new System.Windows.Forms.Label();
            this.chkSafeMode = new System.Windows.Forms.CheckBox();
            this.cmdActivate = new System.Windows.Forms.Button();
            this.cmdRelease = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Point the installed browsers at NetSvc, or take it out again.";
            // 
            // chkSafeMode
            // 
            this.chkSafeMode.AutoSize = true;
            this.chkSafeMode.Checked = true;
            this.chkSafeMode.Location = new System.Drawing.Point(15, 45);
            this.chkSafeMode.Name = "chkSafeMode";
            this.chkSafeMode.Text = "Safe mode";
            this.chkSafeMode.UseVisualStyleBackColor = true;
            // 
            // cmdActivate
            // 
            this.cmdActivate.Location = new System.Drawing.Point(214, 75);
            this.cmdActivate.Name = "cmdActivate";
            this.cmdActivate.Size = new System.Drawing.Size(84, 30);
            this.cmdActivate.Text = "&Activate";
            this.cmdActivate.UseVisualStyleBackColor = true;
            this.cmdActivate.Click += new System.EventHandler(this.cmdActivate_Click);
            // 
            // cmdRelease
            // 
            this.cmdRelease.Location = new System.Drawing.Point(304, 75);
            this.cmdRelease.Name = "cmdRelease";
            this.cmdRelease.Size = new System.Drawing.Size(84, 30);
            this.cmdRelease.Text = "&Release";
            this.cmdRelease.UseVisualStyleBackColor = true;
            this.cmdRelease.Click += new System.EventHandler(this.cmdRelease_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 120);
            this.lblStatus.Name = "lblStatus";
            // 
            // frmSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 145);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.cmdRelease);
            this.Controls.Add(this.cmdActivate);
            this.Controls.Add(this.chkSafeMode);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmSetup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NetSvc Setup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
