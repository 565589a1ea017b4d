using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using alveTro.NetSvc;
using Microsoft.Win32;
using Xunit;

namespace alveTro.Tests
{
    /// <summary>
    /// Runs the built CLRLink.exe under Mono with HOME pointed at a temporary folder, so the user's
    /// registry and application-data folder are its own; browser versions live in the machine registry.
    /// </summary>
    public class CLRLinkTests : IDisposable
    {
        const string FirefoxKey = @"SOFTWARE\Mozilla\Mozilla Firefox", InternetExplorerKey = @"SOFTWARE\Microsoft\Internet Explorer", OperaKey = @"SOFTWARE\Opera Software";
        readonly string home = Path.Combine(Path.GetTempPath(), "clrlink-" + Guid.NewGuid().ToString("N"));
        readonly string userJs, operaIni;

        public CLRLinkTests()
        {
            userJs = Path.Combine(home, ".config", "Mozilla", "Firefox", "Profiles", "test.default", "user.js");
            operaIni = Path.Combine(home, ".config", "Opera", "Opera", "operaprefs.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(userJs));
            Directory.CreateDirectory(Path.GetDirectoryName(operaIni));
            File.WriteAllText(userJs, "user_pref(\"browser.startup.homepage\", \"about:blank\");\n");
            File.WriteAllText(operaIni, "[User Prefs]\nHome URL=about:blank\n");
            NoBrowsers();
        }

        public void Dispose()
        {
            NoBrowsers();
            Directory.Delete(home, true);
        }

        static void NoBrowsers()
        {
            Installed(FirefoxKey, "CurrentVersion", null);
            Installed(InternetExplorerKey, "Version", null);
            Installed(OperaKey, "Version", null);
        }

        // Sets a browser's version in the machine registry, or removes it when version is null.
        static void Installed(string key, string name, string version)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(key))
            {
                if (version == null) rk.DeleteValue(name, false);
                else rk.SetValue(name, version);
                rk.Flush();
            }
        }

        string CLRLink(string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CLRLink.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        string InternetSettings()
        {
            string values = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion", "internet settings", "values.xml");
            return File.Exists(values) ? File.ReadAllText(values) : "";
        }

        [Fact]
        public void Compatibility_PrintsTheBannerAndEachBrowserVersion()
        {
            Installed(FirefoxKey, "CurrentVersion", "3.6.8 (en-US)");
            Installed(InternetExplorerKey, "Version", "8.0.6001.18702");

            string output = CLRLink("/Compatibility");

            Assert.Contains("Loaded Module(s): 'alveTro.NetSvc.dll' Version: '1.0.0.0'", output);
            Assert.Contains("> FIREFOX_ 3.6.8 (en-US)", output);
            Assert.Contains("> IEXPLORE 8.0.6001.18702", output);
            Assert.Contains("> OPERA___ <non-existant>", output);
        }

        [Fact]
        public void ActivateThenRelease_SetsAndRemovesTheProxyKeepingTheUsersSettings()
        {
            Installed(FirefoxKey, "CurrentVersion", "3.6.8");
            Installed(InternetExplorerKey, "Version", "8.0");
            Installed(OperaKey, "Version", "10.10");

            Assert.Contains("#EXEC: alveTro.NetSvc.Config.Activate(bool SafeMode = true)", CLRLink("/activate"));
            Assert.Contains("user_pref(\"network.proxy.http\", \"127.0.0.1\");", File.ReadAllText(userJs));
            Assert.Contains("[Proxy]\nUse HTTP=1\nHTTP server=127.0.0.1:8080", File.ReadAllText(operaIni).Replace("\r", ""));
            Assert.Contains("127.0.0.1:8080", InternetSettings());

            Assert.Contains("#EXEC: alveTro.NetSvc.Config.Release(bool SafeMode = true)", CLRLink("/release"));
            Assert.Equal("user_pref(\"browser.startup.homepage\", \"about:blank\");", File.ReadAllText(userJs).Trim());
            Assert.Equal("[User Prefs]\nHome URL=about:blank\n[Proxy]", File.ReadAllText(operaIni).Replace("\r", "").Trim());
            Assert.DoesNotContain("127.0.0.1:8080", InternetSettings());
        }

        [Fact]
        public void Activate_SafeModeSkipsARunningBrowser_UnsafeModeClosesItFirst()
        {
            Installed(FirefoxKey, "CurrentVersion", "3.6.8");
            string firefox = Path.Combine(home, "firefox");
            File.Copy("/bin/sleep", firefox);
            using (Process browser = Process.Start(firefox, "60"))
            {
                try
                {
                    CLRLink("/activate");
                    Assert.False(browser.HasExited);
                    Assert.DoesNotContain("network.proxy", File.ReadAllText(userJs));

                    Assert.Contains("SafeMode = false", CLRLink("/ACTIVATE-UNSAFE"));
                    Assert.True(browser.WaitForExit(5000));
                    Assert.Contains("network.proxy", File.ReadAllText(userJs));
                }
                finally
                {
                    if (!browser.HasExited) browser.Kill();
                }
            }
        }

        [Fact]
        public void NoOrUnknownSwitch_PrintsTheUsage()
        {
            Assert.Contains("Usage: CLRLink /[void/function name]", CLRLink(""));
            Assert.Contains("Missing or invalid command argument.", CLRLink("/nothing"));
        }

        [Fact]
        public void Forms_ListTheVersionsAndRunTheActionsThroughTheirButtons()
        {
            Installed(OperaKey, "Version", "10.10");
            Forms.Run(() =>
            {
                using (frmCompatibility compatibility = new frmCompatibility())
                {
                    compatibility.Show();
                    Assert.Equal(new[] { "Firefox: <non-existant>", "Internet Explorer: <non-existant>", "Opera: 10.10", "alveTro.NetSvc: 1.0.0.0" },
                        Forms.Find<ListBox>(compatibility, "lstVersions").Items.Cast<string>());
                    Forms.Find<Button>(compatibility, "cmdClose").PerformClick();
                    Assert.False(compatibility.Visible);
                }

                using (frmSetup setup = new frmSetup())
                {
                    setup.Show();
                    Forms.Find<Button>(setup, "cmdActivate").PerformClick();
                    Assert.Equal("Browsers pointed at NetSvc (safe mode: running browsers skipped).", Forms.Find<Label>(setup, "lblStatus").Text);
                    Forms.Find<CheckBox>(setup, "chkSafeMode").Checked = false;
                    Forms.Find<Button>(setup, "cmdRelease").PerformClick();
                    Assert.Equal("NetSvc taken out of the browsers (unsafe mode: running browsers closed).", Forms.Find<Label>(setup, "lblStatus").Text);
                }
            });
        }
    }
}
