using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CCUS;
using Microsoft.Win32;
using Xunit;

namespace alveTro.Tests
{
    /// <summary>
    /// Runs frmMain in this process, as CCUS.exe builds it, on a script written into the program
    /// folder (this test's own output folder) and items made for it alone.
    /// </summary>
    public class CCUSTests : IDisposable
    {
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string temp, product, key, installedFile, desktopLink, menuFolder, shippedScript;
        readonly string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ccScript.isc");
        readonly string programName;

        public CCUSTests()
        {
            temp = Path.Combine(Path.GetTempPath(), "ccus-" + id);
            product = "Product " + id;
            key = @"SOFTWARE\CCUS Tests\" + id;
            Environment.SetEnvironmentVariable("userprofile", Path.Combine(temp, "profile"));
            Environment.SetEnvironmentVariable("programdata", Path.Combine(temp, "programdata"));

            installedFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ccus-" + id, "app.dll");
            desktopLink = Path.Combine(temp, "profile", "Desktop", "App.lnk");
            menuFolder = Path.Combine(temp, "programdata", "Microsoft", "Windows", "Start Menu", "Programs", "CCUS Tests", product);
            foreach (string file in new[] { installedFile, desktopLink, Path.Combine(menuFolder, "Help.lnk"), Path.Combine(menuFolder, "Uninstall.lnk") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "");
            }

            Registry.LocalMachine.CreateSubKey(key).SetValue("InstallPath", temp);
            Registry.CurrentUser.CreateSubKey(key).SetValue("Settings", "1");
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CCIS").SetValue(product, "1");
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CCIS\Location").SetValue(product, temp);
            // The plug-in's uninstall takes the NetSvc proxy out of an installed Internet Explorer.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer").SetValue("Version", "8.0");
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings").SetValue("ProxyServer", "127.0.0.1:8080");

            // The program to end runs on its own, not as a child of this process, as it would for the
            // uninstaller; a child that is killed is reported as exited before it leaves the process list.
            programName = "ccs" + id;
            File.Copy("/bin/sleep", Path.Combine(temp, programName));
            Process.Start("sh", "-c \"" + Path.Combine(temp, programName) + " 60 >/dev/null 2>&1 &\"").WaitForExit();
            while (Process.GetProcessesByName(programName).Length == 0)
                Thread.Sleep(10);

            shippedScript = File.ReadAllText(script);
            File.WriteAllLines(script, new[]
            {
                "company#CCUS Tests", "product#" + product, "file#x::ccus-" + id + "\\app.dll",
                "hklm#" + key + "::InstallPath", "hkcu#" + key + "::Settings",
                "short#App::%desktop%", "short#Help::%programdata%", "kill#" + programName
            });
        }

        public void Dispose()
        {
            File.WriteAllText(script, shippedScript);
            foreach (Process program in Process.GetProcessesByName(programName)) program.Kill();
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer").DeleteValue("Version", false);
            Directory.Delete(Path.GetDirectoryName(installedFile), true);
            Directory.Delete(temp, true);
        }

        // Clicks Uninstall and waits for the worker to finish; returns the status line.
        static string Uninstall(frmMain form)
        {
            Forms.Find<Button>(form, "cmdInstall").PerformClick();
            Button close = Forms.Find<Button>(form, "cmdClose");
            Stopwatch waited = Stopwatch.StartNew();
            while (!close.Enabled && waited.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.Equal(100, Forms.Find<ProgressBar>(form, "pbProgress").Value);
            return Forms.Find<Label>(form, "lblStatus").Text;
        }

        [Fact]
        public void Window_OpensWithItsIconAndOptions_AndCloseClosesIt()
        {
            Forms.Run(() =>
            {
                frmMain form = new frmMain();
                form.Show();
                Assert.NotNull(form.Icon);
                Assert.True(Forms.Find<RadioButton>(form, "optAll").Checked);
                Assert.False(Forms.Find<RadioButton>(form, "optUser").Checked);
                Assert.True(Forms.Find<Button>(form, "cmdInstall").Enabled);

                Forms.Find<Button>(form, "cmdClose").PerformClick();
                Assert.True(form.IsDisposed);
            });
        }

        [Fact]
        public void UninstallForAllUsers_RemovesEverythingTheScriptNames()
        {
            Forms.Run(() =>
            {
                using (frmMain form = new frmMain())
                {
                    form.Show();
                    Assert.Equal("Uninstall Complete! Thank you for using " + product + ".", Uninstall(form));
                }
            });

            // Nothing here reaps orphans, so the ended program stays listed as a zombie.
            Assert.All(Process.GetProcessesByName(programName), p => Assert.Contains(") Z ", File.ReadAllText("/proc/" + p.Id + "/stat")));
            Assert.False(File.Exists(installedFile));
            Assert.Null(Registry.LocalMachine.CreateSubKey(key).GetValue("InstallPath"));
            Assert.Null(Registry.CurrentUser.CreateSubKey(key).GetValue("Settings"));
            Assert.Null(Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CCIS").GetValue(product));
            Assert.Null(Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CCIS\Location").GetValue(product));
            Assert.Null(Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings").GetValue("ProxyServer"));
            Assert.False(File.Exists(desktopLink));
            Assert.False(Directory.Exists(menuFolder));
            Assert.True(Directory.Exists(Path.GetDirectoryName(menuFolder)));
        }

        [Fact]
        public void UninstallForThisUserOnly_KeepsFilesAndMachineValues()
        {
            Forms.Run(() =>
            {
                using (frmMain form = new frmMain())
                {
                    form.Show();
                    Forms.Find<RadioButton>(form, "optUser").PerformClick();
                    Uninstall(form);
                }
            });

            Assert.True(File.Exists(installedFile));
            Assert.Equal(temp, Registry.LocalMachine.CreateSubKey(key).GetValue("InstallPath"));
            Assert.Null(Registry.CurrentUser.CreateSubKey(key).GetValue("Settings"));
            Assert.Null(Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CCIS").GetValue(product));
            Assert.Null(Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CCIS\Location").GetValue(product));
            Assert.False(File.Exists(desktopLink));
            Assert.False(Directory.Exists(menuFolder));
        }

        [Fact]
        public void Uninstall_WhenAStepThrows_ReportsTheFailure()
        {
            // Without a product line the worker throws when it removes the CCIS values.
            File.WriteAllLines(script, new[] { "company#CCUS Tests", "hkcu#" + key + "::Settings" });
            string status = null;
            Forms.Run(() =>
            {
                using (frmMain form = new frmMain())
                {
                    form.Show();
                    status = Uninstall(form);
                }
            });

            Assert.StartsWith("Uninstall failed: ", status);
        }
    }
}
