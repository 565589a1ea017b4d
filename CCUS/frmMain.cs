/*
 * Runs an uninstall driven by a script file. Clicking Uninstall calls the plugin's Uninstall hook,
 * parses ccScript.isc into lists of files, shortcuts, registry values and process names held in
 * the form's fields, ends the listed processes, then starts a BackgroundWorker. The worker reads
 * those lists: when all users is chosen it ends processes, deletes files and removes HKLM values,
 * and in both modes it removes shortcuts, HKCU values and the product's values under
 * SOFTWARE\CCIS, posting status and progress to the form through Invoke. The completion handler
 * reports the outcome, re-enables Close and calls the plugin's Finish hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using CCUS.Extensibility;

namespace CCUS
{
    public class frmMain : Form
    {
        //Variables used in Form
        private List<string> lstFiles = new List<string>();
        /// <summary>
        /// Each shortcut entry is stored as a full path pattern that may still hold the
        /// %programdata% or %desktop% placeholder, replaced only in UninstallShortcuts.
        /// </summary>
        private List<string> lstShortcuts = new List<string>();
        /// <summary>
        /// Registry key paths relative to HKEY_CURRENT_USER; the value name at the same index is in
        /// lstHKCUKey, so both lists must stay the same length.
        /// </summary>
        private List<string> lstHKCU = new List<string>();
        private List<string> lstHKCUKey = new List<string>();
        /// <summary>
        /// Registry key paths relative to HKEY_LOCAL_MACHINE, paired by index with the value names
        /// in lstHKLMKey.
        /// </summary>
        private List<string> lstHKLM = new List<string>();
        private List<string> lstHKLMKey = new List<string>();
        /// <summary>
        /// Process names held in lower case, without folder or extension, matched against
        /// Process.ProcessName.
        /// </summary>
        private List<string> lstKill = new List<string>();
        private string varProduct;
        private string varCompany;
        /// <summary>
        /// A relative name, so it resolves against the current directory that frmMain_Load sets to
        /// the program folder.
        /// </summary>
        private string varScript = "ccScript.isc";
        /// <summary>
        /// Folder that file entries from the script are joined to before deletion.
        /// </summary>
        private string varInstallPath = AppDomain.CurrentDomain.BaseDirectory;

        //Controls used in Form
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button cmdInstall;
        private System.Windows.Forms.Button cmdClose;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton optAll;
        private System.Windows.Forms.RadioButton optUser;
        private System.ComponentModel.BackgroundWorker bgWorker;
        private System.Windows.Forms.ProgressBar pbProgress;
        private System.Windows.Forms.Label lblStatus;

        //Constructor function
        public frmMain()
        {
            InitializeComponent();
        }

        //On Form.Load event
        private void frmMain_Load(object sender, EventArgs e)
        {
            try
            {
                // Makes the relative script name in varScript resolve to the program's own folder,
                // whatever folder the program was started from.
                System.Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
            catch { }

            // Any failure while creating or starting the plugin is ignored, so the form still
            // loads.
            try
            {
                Plugin p = new Plugin();
                p.Init();
            }
            catch { }

        }

        //Actions for Install button
        private void cmdInstall_Click(object sender, EventArgs e)
        {
            //Do preliminary tasks
            try
            {
                // The plugin hook runs before the script is read, and its errors are ignored.
                Plugin p = new Plugin();
                p.Uninstall();
            }
            catch { }
            // The script must be loaded first, since KillFiles and the worker read only the lists
            // it fills.
            LoadScript();
            KillFiles();

            // Returns at once; the removal itself runs on the worker thread.
            Uninstall();
        }

        //Actions for Close button
        private void cmdClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        //Reads our installation script into variables.
        private void LoadScript()
        {
            string[] varItems;
            // The using statement closes the script file when reading ends, also on an error.
            using (System.IO.StreamReader S = new StreamReader(varScript))
            while (!S.EndOfStream)
            {
                // Splits the line on every "#" (count -1 means no limit), so "product#My App"
                // gives ["product", "My App"] and the first part selects the entry type.
                varItems = Microsoft.VisualBasic.Strings.Split(S.ReadLine().Trim(), "#", -1, Microsoft.VisualBasic.CompareMethod.Text);
                // Keywords match in any case, and lines with an unknown keyword are skipped.
                switch (varItems[0].ToLower().Trim())
                {
                    case "company":
                        if (varItems[1] != null)
                            varCompany = varItems[1].Trim();
                        break;
                    case "product":
                        if (varItems[1] != null)
                            varProduct = varItems[1].Trim();
                        break;
                    case "file":
                        if (varItems[1] != null)
                        {
                            // Only the part after "::" is stored, so "x::app.exe" adds "app.exe"
                            // to the file list.
                            string[] spFile = Microsoft.VisualBasic.Strings.Split(varItems[1], "::", -1, Microsoft.VisualBasic.CompareMethod.Text);

                            lstFiles.Add(spFile[1]);
                        }
                        break;
                    case "hkcu":
                        if (varItems[1] != null)
                        {
                            string[] spRegC = Microsoft.VisualBasic.Strings.Split(varItems[1], "::", -1, Microsoft.VisualBasic.CompareMethod.Text);
                            
                            // The part before "::" is the key path and the part after is the value
                            // name to remove.
                            lstHKCU.Add(spRegC[0]);
                            lstHKCUKey.Add(spRegC[1]);
                        }
                        break;
                    case "hklm":
                        if (varItems[1] != null)
                        {
                            string[] spRegL = Microsoft.VisualBasic.Strings.Split(varItems[1], "::", -1, Microsoft.VisualBasic.CompareMethod.Text);
                            
                            lstHKLM.Add(spRegL[0]);
                            lstHKLMKey.Add(spRegL[1]);
                        }
                        break;
                    case "short":
                        if (varItems[1] != null)
                        {
                            string[] spShortcut = Microsoft.VisualBasic.Strings.Split(varItems[1], "::", -1, Microsoft.VisualBasic.CompareMethod.Text);
                            
                            // The two parts are swapped into a path: "Readme::%desktop%" becomes
                            // "%desktop%\Readme.lnk".
                            lstShortcuts.Add(spShortcut[1] + "\\" + spShortcut[0] + ".lnk");
                        }
                        break;
                    case "kill":
                        if (varItems[1] != null)
                        {
                            // Lower-cased here so KillFiles can compare it with a lower-cased
                            // process name.
                            lstKill.Add(varItems[1].Trim().ToLower());
                        }
                        break;
                }
            }
        }

        private void Uninstall()
        {
            // Buttons are disabled right after starting, so the worker cannot be started a second
            // time while it runs.
            bgWorker.RunWorkerAsync();
            cmdClose.Enabled = false;
            cmdInstall.Enabled = false;
        }

        //Function to kill applications
        private void KillFiles()
        {
            // Every running process is checked once for each name, so n names cost n scans of the
            // process list.
            foreach (string L in lstKill)
            {
                foreach (System.Diagnostics.Process Proc in System.Diagnostics.Process.GetProcesses())
                {
                    // A process that has exited or may not be ended by this user is skipped.
                    try
                    {
                        if (Proc.ProcessName.Trim().ToLower() == L.Trim().ToLower())
                            Proc.Kill();
                    }
                    catch { }
                }
            }
        }

        //Function to remove installation files
        private void UninstallFiles()
        {
            foreach (string L in lstFiles)
            {
                // The check is case-sensitive, so an entry written as "APP.EXE" ends no process
                // here.
                if (L.Contains(".exe"))
                {
                    foreach (System.Diagnostics.Process Proc in System.Diagnostics.Process.GetProcesses())
                    {
                        // The process name is the entry minus ".exe", so "app.exe" matches the
                        // process "app". ProcessName holds no folder, so this matches only entries
                        // without a folder part. A process that has exited or may not be ended is skipped.
                        try
                        {
                            if (Proc.ProcessName.Trim().ToLower() == L.Replace(".exe","").Trim().ToLower())
                                Proc.Kill();
                        }
                        catch { }
                    }    
                }
            }
            
            // Deletion runs only after all kills, so a running executable no longer holds its file
            // open; a file that cannot be deleted is skipped.
            foreach (string L in lstFiles)
            {
                try
                {
                    System.IO.File.Delete(varInstallPath + "\\" + L);
                }
                catch { }
            }
        }

        //Function to remove local machine registry keys from our list
        private void UninstallHKLM()
        {
           // Only the named value is removed; the key itself stays, and CreateSubKey creates it
           // first if it is missing. With throwOnMissingValue false a missing value is no error,
           // but other registry errors end the worker and show up in e.Error.
           for(int i=0;i<lstHKLM.Count;i++)
           {
               Microsoft.Win32.RegistryKey RegLM = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(lstHKLM[i]);
               RegLM.DeleteValue(lstHKLMKey[i], false);
               RegLM.Close();
           }
        }

        //Function to remove current user registry keys from our list
        private void UninstallHKCU()
        {

            // Same pairing as the HKLM loop: lstHKCU[a] is the key path and lstHKCUKey[a] the
            // value to delete.
            for (int a = 0; a < lstHKCU.Count; a++)
            {
                Microsoft.Win32.RegistryKey RegCU = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(lstHKCU[a]);
                RegCU.DeleteValue(lstHKCUKey[a], false);
                RegCU.Close();
            }
        }

        //Function to remove our Shortcuts
        private void UninstallShortcuts()
        {
            string varMenu = null;
            string varDesktop = System.Environment.GetEnvironmentVariable("userprofile") + "\\Desktop";

            // When the ProgramData variable is not set, the per-user Start Menu under the profile
            // folder is used instead of the shared one.
            if (System.Environment.GetEnvironmentVariable("programdata") == null)
            {
                // The company folder and then the product folder are created, so the later deletes
                // find an existing folder; CreateDirectory makes no change when a folder already
                // exists.
                System.IO.Directory.CreateDirectory(System.Environment.GetEnvironmentVariable("userprofile") + "\\Start Menu\\Programs\\" + varCompany);
                System.IO.Directory.CreateDirectory(System.Environment.GetEnvironmentVariable("userprofile") + "\\Start Menu\\Programs\\" + varCompany + "\\" + varProduct);

                varMenu = System.Environment.GetEnvironmentVariable("userprofile") + "\\Start Menu\\Programs\\" + varCompany + "\\" + varProduct;
            }
            else
            {
                System.IO.Directory.CreateDirectory(System.Environment.GetEnvironmentVariable("programdata") + "\\Microsoft\\Windows\\Start Menu\\Programs\\" + varCompany);
                System.IO.Directory.CreateDirectory(System.Environment.GetEnvironmentVariable("programdata") + "\\Microsoft\\Windows\\Start Menu\\Programs\\" + varCompany + "\\" + varProduct);

                varMenu = System.Environment.GetEnvironmentVariable("programdata") + "\\Microsoft\\Windows\\Start Menu\\Programs\\" + varCompany + "\\" + varProduct;
            }
            
            foreach (string L in lstShortcuts)
            {
                try
                {
                    // For example "%programdata%\Readme.lnk" becomes varMenu + "\Readme.lnk"; a
                    // missing file is no error for File.Delete, and other failures are shown and
                    // the loop goes on.
                    System.IO.File.Delete(L.Replace("%programdata%", varMenu).Replace("%desktop%", varDesktop));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK,MessageBoxIcon.Error);
                }
            }

            try
            {
                // The uninstall shortcut is not in the script list, so it is removed by its fixed
                // name.
                System.IO.File.Delete(varMenu + "\\Uninstall.lnk");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            try
            {
                // Recursive delete of the product folder removes any leftover contents; the
                // company folder above it stays.
                System.IO.Directory.Delete(varMenu,true);
            }
            catch { }
        }

        /// <summary>
        /// These delegates let the worker pass status text and progress to the UI thread through
        /// Invoke, since controls may only be changed there.
        /// </summary>
        private delegate void OnStatusUpdate(string Status);
        private delegate void OnProgressUpdate(int Progress);

        //DoWork Event of our backgroundworker
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only the "for all users" choice, which is checked by default, runs the machine-wide
            // steps; this-user-only skips to shortcuts, so progress jumps from 0 to 75.
            if (optUser.Checked == false)
            {
                // Invoke blocks until the label is updated, so each status shows before its step
                // starts.
                this.Invoke(new OnStatusUpdate(this.StatusUpdate), new object[] { "Killing applications..." });

                KillFiles();

                this.Invoke(new OnStatusUpdate(this.StatusUpdate), new object[] { "Removing files..." });

                UninstallFiles();

                this.Invoke(new OnProgressUpdate(this.ProgressUpdate), new object[] { 25 });

                this.Invoke(new OnStatusUpdate(this.StatusUpdate), new object[] { "Removing local machine registry entries..." });

                UninstallHKLM();

                this.Invoke(new OnProgressUpdate(this.ProgressUpdate), new object[] { 50 });
            }

            this.Invoke(new OnStatusUpdate(this.StatusUpdate), new object[] { "Removing shortcuts..." });

            UninstallShortcuts();

            this.Invoke(new OnProgressUpdate(this.ProgressUpdate), new object[] { 75 });

            this.Invoke(new OnStatusUpdate(this.StatusUpdate), new object[] { "Removing current user registry entries..." });

            UninstallHKCU();

            this.Invoke(new OnProgressUpdate(this.ProgressUpdate), new object[] { 100 });

            //Removing our HKCU Registry Value
            Microsoft.Win32.RegistryKey RegCCIS = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CCIS");
            // The product name from the script is the value name under SOFTWARE\CCIS and under its
            // Location subkey.
            RegCCIS.DeleteValue(varProduct.ToString(), false);

            RegCCIS.Close();

            //Removing our HKCU Location Value
            Microsoft.Win32.RegistryKey RegLocation = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CCIS\Location");
            RegLocation.DeleteValue(varProduct.ToString(), false);

            RegLocation.Close();

        }

        //Function to update status text
        private void StatusUpdate(string Status)
        {
            lblStatus.Text = Status;
        }

        //Function to update progress
        private void ProgressUpdate(int Progress)
        {
            // Values are capped at 100, the bar's default Maximum; the worker passes only 25, 50,
            // 75 and 100.
            if (Progress > 100)
                Progress = 100;

            pbProgress.Value = Progress;
        }

        //Actions to take when backgroundworker is done
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted runs on the UI thread, so the status can be set directly without
            // Invoke. A step that threw ends the worker early, and its error is shown instead.
            if (e.Error != null)
                StatusUpdate("Uninstall failed: " + e.Error.Message);
            else
                StatusUpdate("Uninstall Complete! Thank you for using " + varProduct + ".");
            // Only Close is re-enabled; Uninstall stays disabled, so the uninstall runs at most
            // once per form.
            cmdClose.Enabled = true;

            //Cleanup
            try
            {
                // The plugin's Finish hook runs last, after the outcome is shown, and its errors
                // are ignored.
                Plugin p = new Plugin();
                p.Finish();
            }
            catch { }

        }

        /// <summary>
        /// Disposes the designer's component container, if one was created, before the base form's
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Close is both AcceptButton and CancelButton, so Enter and Escape both
        /// close the form, and optAll starts checked, so the default run includes the machine-wide
        /// steps.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.cmdInstall = new System.Windows.Forms.Button();
            this.cmdClose = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.optAll = new System.Windows.Forms.RadioButton();
            this.optUser = new System.Windows.Forms.RadioButton();
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cmdInstall
            // 
            this.cmdInstall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdInstall.Location = new System.Drawing.Point(304, 184);
            this.cmdInstall.Name = "cmdInstall";
            this.cmdInstall.Size = new System.Drawing.Size(84, 30);
            this.cmdInstall.TabIndex = 13;
            this.cmdInstall.Text = "&Uninstall";
            this.cmdInstall.UseVisualStyleBackColor = true;
            this.cmdInstall.Click += new System.EventHandler(this.cmdInstall_Click);
            // 
            // cmdClose
            // 
            this.cmdClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdClose.Location = new System.Drawing.Point(394, 184);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(84, 30);
            this.cmdClose.TabIndex = 12;
            this.cmdClose.Text = "&Close";
            this.cmdClose.UseVisualStyleBackColor = true;
            this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(59, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(243, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Are you sure you want to uninstall this software?";
            // 
            // optAll
            // 
            this.optAll.AutoSize = true;
            this.optAll.Checked = true;
            this.optAll.Location = new System.Drawing.Point(62, 50);
            this.optAll.Name = "optAll";
            this.optAll.Size = new System.Drawing.Size(128, 17);
            this.optAll.TabIndex = 15;
            this.optAll.TabStop = true;
            this.optAll.Text = "Uninstall for all users.";
            this.optAll.UseVisualStyleBackColor = true;
            // 
            // optUser
            // 
            this.optUser.AutoSize = true;
            this.optUser.Location = new System.Drawing.Point(62, 74);
            this.optUser.Name = "optUser";
            this.optUser.Size = new System.Drawing.Size(153, 17);
            this.optUser.TabIndex = 16;
            this.optUser.Text = "Uninstall for this user only.";
            this.optUser.UseVisualStyleBackColor = true;
            // 
            // bgWorker
            // 
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            // 
            // pbProgress
            // 
            this.pbProgress.Location = new System.Drawing.Point(12, 155);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(466, 23);
            this.pbProgress.TabIndex = 17;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(13, 136);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 13);
            this.lblStatus.TabIndex = 18;
            // 
            // frmMain
            // 
            this.AcceptButton = this.cmdClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdClose;
            this.ClientSize = new System.Drawing.Size(489, 226);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.optUser);
            this.Controls.Add(this.optAll);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmdInstall);
            this.Controls.Add(this.cmdClose);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Uninstaller";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
